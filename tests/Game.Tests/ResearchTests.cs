/*
 * Two tests play the game through PlayerRun with input scripts and read the screen dumps, which
 * are indexed in the order of their "screen" lines; one test runs in process through Village and
 * checks the research popup directly.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class ResearchTests
    {
        [Fact]
        public void ALibraryAsksForResearchWhichItsScientistAdvancesUntilTheFarmCanBeBuilt()
        {
            // Path prefixes for the building menu and for the popup's research choice entries.
            const string Menu = "UIRoot/BuildingDisplay/";
            const string Choice = "UIRoot/ResearchPopup/ResearchChoiceParent/ItemPrefab(Clone)/";
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "click " + Menu + "MainButton", "wait 2",
                "click " + Menu + "CategoryButtonContainer/FoodCategoryButton/Button", "wait 2", "screen",
                "click " + Menu + "CategoryButtonContainer/DefaultCategoryButton/Button", "wait 2",
                // The library, placed on free ground left of the storage; the workers build it.
                "click " + Menu + "BuildingButtonContainer/BuildingButtonPrefab(Clone)[3]/BuildButton", "wait 2",
                "mouse 700 400", "wait 2", "mouseclick 0", "wait 2", "key Alpha3", "waitsec 40", "screen",
                "click UIRoot/ResearchPopup/CommitButton", "waitsec 8",
                "click UIRoot/TopBarDisplay/ResearchButton", "wait 2", "screen",
                "click " + Menu + "TechTreeButton", "wait 2", "click UIRoot/ResearchWindow/BackButton", "wait 2",
                "waitsec 30", "screen", "click UIRoot/ResearchPopup/CancelButton", "click " + Menu + "MainButton", "wait 2",
                "click " + Menu + "CategoryButtonContainer/FoodCategoryButton/Button", "wait 2", "screen",
                "click " + Menu + "TechTreeButton", "wait 2", "screen"));

            var screens = Play.Screens(output);
            // screens[0] is the food category before any research, so the farm is not yet
            // buildable.
            Assert.DoesNotContain("BuildingName: Farm", screens[0]);
            // The popup offers the one research that is ready and affordable.
            Assert.Contains(Choice + "NameLabel: Farming", screens[1]);
            // Cooking is not offered yet, because it needs Farming.
            Assert.DoesNotContain("NameLabel: Cooking", screens[1]);
            // The trailing \n requires the label to end right after "Farming".
            Assert.Matches(@"ResearchDetails/CurrentResearch: Farming\n", screens[2]);
            Assert.Contains("ResearchDetails/CurrentScientists: 1", screens[2]);
            // [1-9][0-9]% accepts 10% to 99%: under way but not finished after the 8 seconds since
            // Commit.
            Assert.Matches(@"ResearchDetails/Percentage: [1-9][0-9]%", screens[2]);
            // Done: the next research is offered and the farm is in the building menu.
            Assert.Contains(Choice + "NameLabel: Cooking", screens[3]);
            // screens[4] is the food category again, once Farming is done.
            Assert.Contains("BuildingName: Farm", screens[4]);
            // The tech tree shows no progress bar while nothing is researched.
            Assert.Contains("/Farming/StateLabel: Researched", screens[5]);
            // The tech tree is dumped after Cooking's popup was cancelled, so nothing is in
            // progress.
            Assert.DoesNotContain("ResearchProgressBar", screens[5]);
        }

        [Fact]
        public void TheTechTreeListsItsCategoriesAndTiersAndQueuesALockedResearch()
        {
            const string Window = "UIRoot/ResearchWindow/";
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "click UIRoot/BuildingDisplay/TechTreeButton", "wait 2", "screen",
                "click " + Window + "CategoryParent/CategoryButtonPrefab(Clone)[1]/Button", "wait 2",
                "click " + Window + "ResearchParent/TierContainerPrefab(Clone)[1]/Cooking/Button", "wait 2", "screen",
                "click " + Window + "CategoryParent/CategoryButtonPrefab(Clone)[0]/Button", "wait 2",
                "click " + Window + "ResearchParent/TierContainerPrefab(Clone)[0]/Farming/Button", "wait 2", "screen",
                "click " + Window + "CategoryParent/CategoryButtonPrefab(Clone)[2]/Button", "wait 2", "screen"));

            // screens[0] is the tree as opened, [1] after pressing Cooking in tier 1, [2] after
            // pressing Farming in tier 0, and [3] the third category.
            var screens = Play.Screens(output);
            Assert.Contains(Window + "CategoryParent/CategoryButtonPrefab(Clone)[0]/Label: Village", screens[0]);
            Assert.Contains(Window + "CategoryParent/CategoryButtonPrefab(Clone)[2]/Label: Onbu", screens[0]);
            Assert.Contains(Window + "ResearchParent/TierContainerPrefab(Clone)[0]/Farming/StateLabel: Available", screens[0]);
            // No library is built in this run.
            Assert.Contains(Window + "StatusText: No research building", screens[0]);
            // Cooking needs Farming: pressing it queues it and nothing starts until Farming is chosen.
            Assert.Contains(Window + "ResearchParent/TierContainerPrefab(Clone)[1]/Cooking/StateLabel: Queued", screens[1]);
            // Queueing Cooking alone starts nothing, so there is no progress bar.
            Assert.DoesNotContain("ResearchProgressBar", screens[1]);
            Assert.Contains(Window + "ResearchParent/TierContainerPrefab(Clone)[0]/Farming/StateLabel: In progress 0%", screens[2]);
            Assert.Contains(Window + "ResearchProgressSection/ResearchProgressBar/Title: Farming", screens[2]);
            // The creature's category holds the monuments' research, after Cooking.
            Assert.Contains(Window + "ResearchParent/TierContainerPrefab(Clone)[2]/Monument/StateLabel: Locked", screens[3]);
            // Clicking through the categories and tiers must not print an exception.
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>The popup offers only research the knowledge held can pay for; with none it closes by itself.</summary>
        [Theory]
        [InlineData(0, true)]
        [InlineData(5, false)]
        public void TheResearchPopupOffersOnlyWhatTheKnowledgeCanPay(int cost, bool offered)
        {
            World world = Village.Start();
            // The setting object is changed in place, so the popup reads the new cost from it.
            Array.Find(Village.Settings.ResearchSettings, r => r.name == "Farming").KnowledgeCost = cost;
            // With 4 knowledge, a cost of 0 can be paid and Farming is offered; a cost of 5
            // cannot.
            world.Research.KnowledgeAmount = 4;
            UISystem.ShowResearchPopup(world, true);
            Village.Step(2);

            Assert.Equal(offered, EngineHost.ScreenListing().Contains("UIRoot/ResearchPopup/ResearchChoiceParent/ItemPrefab(Clone)/NameLabel: Farming"));
            // When nothing is offered, the Commit button is also gone, because the popup has
            // closed.
            Assert.Equal(offered, EngineHost.ScreenListing().Contains("button UIRoot/ResearchPopup/CommitButton"));
        }
}
}
