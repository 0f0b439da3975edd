/*
 * Plays a new game with the tutorial on by scripted clicks, keys, mouse moves and waits, and
 * checks six screen listings in order: the first two start slides, the camera tutorial in the side
 * display, the build tutorial after pausing and moving the camera, the objectives after a building
 * is placed, and the panel after its MaximizeButton is clicked. Slide text is read under Slides,
 * while objective entries are read under Objective, indexed [0] and [1].
 */
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        private const string Slides = "UIRoot/TutorialDisplay/";
        /// <summary>
        /// Path to the side display's tutorial panel; the odd spelling in the holder's name has to
        /// match the hierarchy as it stands.
        /// </summary>
        private const string Side = "UIRoot/SideInformationHolder/TutorialHolderTransfrom/TutorialPrefab(Clone)/MainPanel/";
        private const string Objective = Side + "ObjectiveHolder/ObjectivePrefab(Clone)";

        /// <summary>
        /// A new game with the tutorial on opens with the start slides; past the last one the side
        /// display shows the camera tutorial of data/. Pausing and moving the camera clear it and
        /// the build tutorial follows; placing a house marks its first objective done. Minimised,
        /// the panel shows only its button.
        /// </summary>
        [Fact]
        public void TheStartSlidesLeadToTheObjectivesWhichClearAsTheyAreDone()
        {
            using var run = new PlayerRun();
            // "key Space" pauses the game and holding D for 15 frames moves the camera, which
            // clears the camera objectives; the third building button ([2], counting from zero) is
            // then placed with three mouse clicks.
            string output = run.Run(
                "wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/StartGameButton", "wait 1",
                Play.Mode(0), "click " + Play.Panel + "StartButton", "wait 1",
                "click StartScreen/StartGamePanel/VideoCanvas/SkipButton", "wait 45", "screen",
                "click " + Slides + "ContinueButton", "wait 1", "screen",
                "click " + Slides + "ContinueButton", "click " + Slides + "ContinueButton", "wait 30", "screen",
                "key Space", "down D", "wait 15", "up D", "wait 100", "screen",
                "click " + Village.Menu + "MainButton", "wait 2",
                "click " + Village.Menu + "BuildingButtonContainer/BuildingButtonPrefab(Clone)[2]/BuildButton", "wait 2",
                "mouse 691 411", "wait 2", "mouseclick 0", "wait 2", "mouse 600 450", "wait 2", "mouseclick 0",
                "wait 2", "mouse 760 380", "wait 2", "mouseclick 0", "wait 5", "screen",
                "click " + Side + "MaximizeButton", "wait 2", "screen");
            // Index 0 and index 1 are the first two slides; index 2 is after the last slide; index
            // 3 is after pausing and moving; index 4 is after placing; index 5 is after the panel
            // button.
            var screens = Play.Screens(output);

            Assert.Equal("Welcome! Your village lives on the back of a giant creature.", Play.Text(screens[0], Slides + "StartText"));
            Assert.DoesNotContain(Side, screens[0]);
            Assert.StartsWith("Keep the creature fed", Play.Text(screens[1], Slides + "StartText"));
            Assert.DoesNotContain(Slides, screens[2]);
            Assert.Equal("Camera", Play.Text(screens[2], Side + "Title"));
            Assert.Equal("Move the camera", Play.Text(screens[2], Objective + "[0]/ObjectiveText"));
            Assert.Equal("Pause the game", Play.Text(screens[2], Objective + "[1]/ObjectiveText"));
            Assert.Equal("Build", Play.Text(screens[3], Side + "Title"));
            // Before anything is placed, the build objective counts 0 of 1.
            Assert.Equal("0 / 1", Play.Text(screens[3], Objective + "[0]/AmountText"));
            // Once the building is placed, the first objective no longer lists an amount, and the
            // next one is shown in second place.
            Assert.Null(Play.Text(screens[4], Objective + "[0]/AmountText"));
            Assert.Equal("Choose a research", Play.Text(screens[4], Objective + "[1]/ObjectiveText"));
            // After that click, nothing under MainPanel is listed, only the MinimizedPanel's
            // button.
            Assert.DoesNotContain(Side, screens[5]);
            Assert.Contains("TutorialPrefab(Clone)/MinimizedPanel/MinimizedButton", screens[5]);
            Assert.DoesNotContain("[exception]", output);
        }
    }
}
