/*
 * Drives a scripted player run through the settings panels and reads the screen listings it
 * prints. One test rebinds a key in the in-game pause menu and checks that the game reacts to it.
 * The other rebinds keys on the start screen, checks the bindings written to controls.json, then
 * runs again on the same player data to confirm they were kept before restoring the defaults.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class RebindingTests
    {
        private const string Panel = "StartScreen/SettingsPanel/";
        private const string Rows = Panel + "ControlSettingsPanel/BindingsParent/";

        /// <summary>
        /// Command prefix shared by both runs of the persistence test, so each run opens the same
        /// controls page.
        /// </summary>
        private static readonly string[] OpenControls = { "wait 3", "click StartScreen/SettingsButton", "click " + Panel + "ControlsButton", "wait 1" };

        [Fact]
        public void AKeyReboundInThePauseMenuTriggersItsActionInTheGame()
        {
            const string Settings = "UIRoot/PauseMenu/SettingsPanel/";
            using var run = new PlayerRun();
            string output = run.Run(Play.Then("click " + Play.TopBar + "SettingsButton", "wait 1", "click UIRoot/PauseMenu/SettingsButton",
                "click " + Settings + "ControlsButton", "click " + Settings + "ControlSettingsPanel/BindingsParent/MoreSpeed/OverrideButtonPrimary",
                "wait 1", "key K", "wait 2", "screen", "click " + Settings + "ApplyButton", "click UIRoot/PauseMenu/ResumeButton", "wait 2",
                "key Alpha2", "wait 2", "screen", "key K", "wait 2", "screen"));

            var screens = Play.Screens(output);
            // The first screen is taken after K was pressed while the primary slot's override
            // button waited for a key.
            Assert.Equal("K", Play.Text(screens[0], "BindingsParent/MoreSpeed/PrimaryBinding"));
            // Alpha2 alone yields 1x; pressing the rebound K then yields 2x, which proves the new
            // binding reaches the game.
            Assert.Equal("1x", Play.Text(screens[1], "TimeScaleLabel"));
            Assert.Equal("2x", Play.Text(screens[2], "TimeScaleLabel"));
        }

        [Fact]
        public void ANewKeyIsKeptInControlsJsonAcrossARestartAndResetRestoresTheDefault()
        {
            using var run = new PlayerRun();
            string controls = Path.Combine(run.PersistentDataPath, "controls.json");
            string output = run.Run(Concat(OpenControls, "screen", "click " + Rows + "Pause/OverrideButtonPrimary", "wait 1", "key K", "wait 2",
                "click " + Rows + "Reset/OverrideButtonSecondary", "wait 1", "key L", "wait 2", "screen",
                "click " + Panel + "ApplyButton", "wait 1"));
            // Searching the whole output matches the first screen, taken before any rebinding.
            Assert.Contains(Rows + "Pause/PrimaryBinding: Space", output);
            Assert.Contains(Rows + "Pause/PrimaryBinding: K", PlayerRun.LastScreen(output));
            // Reset has no second key, so its empty slot takes one into the map of its first.
            Assert.Contains(Rows + "Reset/SecondaryBinding: L", PlayerRun.LastScreen(output));
            Assert.Contains("\"actionId\":4,\"elementIdentifierId\":107", File.ReadAllText(controls));

            // A second Run on the same PlayerRun reuses its persistent data path, so the first
            // screen shows the key loaded from controls.json.
            output = run.Run(Concat(OpenControls, "screen", "click " + Panel + "DefaultButton", "click " + Panel + "ConfirmationDialog/YesButton",
                "wait 1", "screen", "click " + Panel + "ApplyButton", "wait 1"));
            Assert.Contains(Rows + "Pause/PrimaryBinding: K", output);
            Assert.Contains(Rows + "Pause/PrimaryBinding: Space", PlayerRun.LastScreen(output));
            Assert.Contains("\"actionId\":4,\"elementIdentifierId\":32", File.ReadAllText(controls));
        }

        /// <summary>
        /// Joins the arrays in order, e.g. the 4 OpenControls commands followed by 12 more give 16.
        /// </summary>
        private static string[] Concat(string[] first, params string[] rest)
        {
            string[] all = new string[first.Length + rest.Length];
            first.CopyTo(all, 0);
            rest.CopyTo(all, first.Length);
            return all;
        }
    }
}
