/*
 * Drives a player run through a new game with the tutorial left on, unlike Play.NewGame, then
 * opens the glossary with G and reads its screen listings for the entries, a resource's sources
 * and users, a building's cost and the tutorial link's entry.
 */
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Has no collection attribute, so it stays outside the in-process collection and xUnit may run
    /// it beside those classes.
    /// </summary>
    public class GlossaryTests
    {
        private const string Glossary = "UIRoot/Glossary/";

        /// <summary>
        /// The glossary key opens the glossary on its start entry with the help entries, resources
        /// and buildings of data/; a resource shows where it comes from and what uses it, a building
        /// its cost; closed, it opens again on the entry that the tutorial's glossary link names.
        /// </summary>
        [Fact]
        public void TheGlossaryListsTheDataAndShowsAnEntrysSourcesUsersAndLinkedEntry()
        {
            using var run = new PlayerRun();
            // The three Continue clicks step past the tutorial's start slides, so its objective
            // panel with the glossary link is on screen by the final click.
            string output = run.Run(
                "wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/StartGameButton", "wait 1",
                Play.Mode(0), "click " + Play.Panel + "StartButton", "wait 1",
                "click StartScreen/StartGamePanel/VideoCanvas/SkipButton", "wait 45",
                "click UIRoot/TutorialDisplay/ContinueButton", "click UIRoot/TutorialDisplay/ContinueButton",
                "click UIRoot/TutorialDisplay/ContinueButton", "wait 30",
                "key G", "wait 5", "screen",
                "click " + Glossary + "EntryHolder/Wood/Button", "wait 2", "screen",
                "click " + Glossary + "EntryHolder/Woodcutter/Button", "wait 2", "screen",
                "click " + Glossary + "CloseButton", "wait 10",
                "click UIRoot/SideInformationHolder/TutorialHolderTransfrom/TutorialPrefab(Clone)/MainPanel/GlossaryButton", "wait 2", "screen");
            // Screens follow the order of the "screen" lines: the glossary's start, Wood,
            // Woodcutter, then the reopened glossary.
            var screens = Play.Screens(output);

            Assert.Equal("Creature", Play.Text(screens[0], Glossary + "EntryParent/TitleLabel"));
            Assert.Contains(Glossary + "EntryHolder/Trust/Label: Trust", screens[0]);
            Assert.Contains(Glossary + "EntryHolder/Meal/Label: Meal", screens[0]);
            Assert.Contains("Label: Building category: Raw Resources", screens[0]);
            Assert.Contains(Glossary + "EntryHolder/Quarry/Label: Quarry", screens[0]);
            Assert.DoesNotContain(Glossary + "ResourceParent", screens[0]);
            // The verbatim string holds a backslash and an n, not newlines; Play.Text splits on
            // real newlines, so the listing must write multi-line text that way.
            Assert.Equal(@"\nObtained from\n -------------- \nTree\nScavenging\n\nUsed by\n -------------- \nWorkshop\n\n",
                Play.Text(screens[1], Glossary + "ResourceParent/ResourceDetailsLabel"));
            Assert.DoesNotContain(Glossary + "EntryParent", screens[1]);
            Assert.Equal("Woodcutter", Play.Text(screens[2], Glossary + "BuildingParent/BuildingTitleLabel"));
            Assert.Equal("4", Play.Text(screens[2], Glossary + "BuildingParent/BuildingConstructionCostGrid/Wood/AmountLabel"));
            // Reopened through the tutorial's link, the glossary starts on "Village" instead of
            // its "Creature" start entry.
            Assert.Equal("Village", Play.Text(screens[3], Glossary + "EntryParent/TitleLabel"));
        }
    }
}
