/*
 * Drives the player through the settings panel with scripted clicks, keys and waits, then checks
 * two results: the Settings.ini it writes into the run's persistent data folder, and the screen
 * listings it prints on each "screen" command. Paths into the panel are built from the Panel
 * prefix and its tab prefixes. Where a test needs a restart, it reuses one run object, so the
 * second Run reads the file that the first one wrote. The theory writes a Settings.ini before the
 * first start and checks which values come back after the player reads and validates it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Hierarchy prefixes for the start screen's settings panel; each tab's controls sit under
        /// its own sub-panel.
        /// </summary>
        private const string Panel = "StartScreen/SettingsPanel/";
        private const string General = Panel + "GeneralSettingsPanel/";
        private const string Graphics = Panel + "GraphicSettingsPanel/";
        private const string Audio = Panel + "AudioSettingsPanel/";

        /// <summary>
        /// Reads the file straight from the run's persistent data folder, where the player both
        /// loads and saves it.
        /// </summary>
        private static string ReadSettings(PlayerRun run) => File.ReadAllText(Path.Combine(run.PersistentDataPath, "Settings.ini"));

        [Fact]
        public void ApplyWritesSettingsIniAndARestartShowsTheAppliedValues()
        {
            using var run = new PlayerRun();
            run.Run("wait 3", "click StartScreen/SettingsButton",
                "click " + General + "AutosaveIntervalChooser/RightButton",
                "click " + General + "LanguageChooser/RightButton",
                "click " + Panel + "GraphicsButton",
                "click " + Graphics + "FullscreenChooser/LeftButton",
                "click " + Graphics + "ResolutionChooser/LeftButton",
                "click " + Panel + "AudioButton", "click " + Audio + "MasterVolumeSlider/Slider", "key LeftArrow", "key LeftArrow",
                "click " + Panel + "ApplyButton", "wait 2");

            // Each assertion checks one value set by the clicks above, e.g. one RightButton click
            // on the autosave chooser gives AutoSaveInterval=3.
            string ini = ReadSettings(run);
            Assert.Contains("AutoSaveInterval=3", ini);
            // The pattern accepts the master volume written as either 0.8 or 0.79 after the two
            // LeftArrow presses on the slider.
            Assert.Matches(@"MasterVolume=0\.(8|79)", ini);
            Assert.Contains("LanguageCode=de", ini);
            Assert.Contains("ScreenMode=1", ini);
            Assert.Contains("ScreenWidth=1600", ini);

            // The same run object starts the player again, so these screens show what was read
            // back from the file written above.
            string restart = run.Run("wait 3", "click StartScreen/SettingsButton", "wait 2", "screen",
                "click " + Panel + "AudioButton", "wait 2", "screen",
                "click " + Panel + "GraphicsButton", "wait 2", "screen",
                // The general tab's defaults are written when applied.
                "click " + Panel + "GeneralButton", "click " + Panel + "DefaultButton", "wait 1", "click " + Panel + "ConfirmationDialog/YesButton",
                "wait 1", "click " + Panel + "ApplyButton", "wait 2");
            // These are matched against the whole output because the general and audio tabs appear
            // in earlier screen listings; the graphics values are checked in the last one.
            Assert.Contains(General + "AutosaveIntervalChooser/ValueLabel: High", restart);
            Assert.Contains(General + "LanguageChooser/ValueLabel: Deutsch", restart);
            // The chooser's value label reads in German because LanguageCode=de was applied in the
            // first run.
            Assert.Contains(General + "EdgeScrollChooser/ValueLabel: Nein", restart);
            Assert.Contains(Audio + "MasterVolumeSlider/ProgressText: 80%", restart);
            Assert.Contains(Graphics + "FullscreenChooser/ValueLabel: Full Screen Window", PlayerRun.LastScreen(restart));
            Assert.Contains(Graphics + "ResolutionChooser/ValueLabel: 1600 x 900", PlayerRun.LastScreen(restart));
            // After the general tab is reset to defaults and applied, the file holds the default
            // interval 2 again.
            Assert.Contains("AutoSaveInterval=2", ReadSettings(run));
        }

        [Fact]
        public void ThePauseMenuSettingsApplyToTheRunningGame()
        {
            // This prefix belongs to the in-game pause menu, not to the start screen panel used by
            // the other tests.
            const string Pause = "UIRoot/PauseMenu/";
            using var run = new PlayerRun();
            // A new game with the tutorial (the toggle left on), past its three start slides.
            string[] lines = Play.NewGame.Where(l => !l.EndsWith("TutorialToggle")).Concat(new[]
            {
                "click UIRoot/TutorialDisplay/ContinueButton", "click UIRoot/TutorialDisplay/ContinueButton", "click UIRoot/TutorialDisplay/ContinueButton", "wait 5",
                "click " + Play.TopBar + "SettingsButton", "wait 1", "click " + Pause + "SettingsButton", "wait 1", "screen",
                "click " + Pause + "SettingsPanel/GeneralSettingsPanel/AutosaveIntervalChooser/RightButton",
                "click " + Pause + "SettingsPanel/GeneralSettingsPanel/TutorialChooser/LeftButton",
                "click " + Pause + "SettingsPanel/ApplyButton", "wait 1", "click " + Pause + "SettingsButton", "wait 1", "screen",
            }).ToArray();
            // screens[0] is the general tab before the change, and screens[1] is the tab after
            // Apply and reopening.
            var screens = Play.Screens(run.Run(lines));

            // The tab shows the world's tutorial state and applies the change to the world.
            Assert.Equal("Yes", Play.Text(screens[0], "GeneralSettingsPanel/TutorialChooser/ValueLabel"));
            // The tutorial toggle was left on in the new game, so the chooser first reads Yes;
            // LeftButton and Apply turn it to No.
            Assert.Equal("No", Play.Text(screens[1], "GeneralSettingsPanel/TutorialChooser/ValueLabel"));
            Assert.Equal("High", Play.Text(screens[1], "GeneralSettingsPanel/AutosaveIntervalChooser/ValueLabel"));
            // Applying from the pause menu also writes the file.
            Assert.Contains("AutoSaveInterval=3", ReadSettings(run));
        }

        [Fact]
        public void BackWithUnappliedChangesAsksAndNoRevertsThemWhileDefaultsResetTheTab()
        {
            using var run = new PlayerRun();
            // The first "screen" captures the confirmation dialog; the second captures the
            // graphics tab after its defaults are restored.
            string output = run.Run("wait 3", "click StartScreen/SettingsButton",
                "click " + General + "AutosaveIntervalChooser/RightButton",
                "click " + Panel + "BackButton", "wait 1", "screen",
                "click " + Panel + "ConfirmationDialog/NoButton", "wait 1",
                "click StartScreen/SettingsButton", "click " + Panel + "GraphicsButton",
                "click " + Graphics + "FullscreenChooser/LeftButton",
                "click " + Panel + "DefaultButton", "click " + Panel + "ConfirmationDialog/YesButton", "wait 1", "screen");

            Assert.Contains(Panel + "ConfirmationDialog/TitleLabel: You have unsaved changes.", output);
            // Because No was chosen, the unapplied autosave change is dropped and the file keeps
            // the default 2.
            Assert.Contains("AutoSaveInterval=2", ReadSettings(run));
            // FullscreenChooser/LeftButton gave Full Screen Window in the first test; after
            // Default the tab shows Windowed again.
            Assert.Contains(Graphics + "FullscreenChooser/ValueLabel: Windowed", PlayerRun.LastScreen(output));
        }

        /// <summary>
        /// Each case pairs a file's text with lines that must appear in the file the player writes
        /// back.
        /// </summary>
        public static IEnumerable<object[]> FilesReadAtStart => new[]
        {
            // Out-of-range values are repaired as ValidateSettings says.
            new object[]
            {
                "[General]\nScrollSensitivity=4\nScrollDir=7\n[Display]\nScreenMode=9\nAntiAliasingMode=-2\nTextureQuality=5\nTargetFPS=1000\nScreenWidth=0\n[Audio]\nMasterVolume=2\nMusicVolume=-1",
                new[] { "ScrollSensitivity=1", "ScrollDir=0", "ScreenMode=3", "AntiAliasingMode=1", "TextureQuality=2", "TargetFPS=240", "ScreenWidth=1920", "MasterVolume=1", "MusicVolume=0" }
            },
            // A value that does not decode ends the reading: what came before it stays, the rest are defaults.
            new object[]
            {
                "[General]\nScrollSensitivity=0.25\nLanguageCode=enc:%%%\n[Autosave]\nAutoSaveInterval=4",
                new[] { "ScrollSensitivity=0.25", "LanguageCode=en", "AutoSaveInterval=2" }
            },
        };

        /// <summary>
        /// Runs once for each case in FilesReadAtStart.
        /// </summary>
        [Theory]
        [MemberData(nameof(FilesReadAtStart))]
        public void SettingsIniIsReadAtStartAndWrittenBackValidated(string file, string[] expectedLines)
        {
            using var run = new PlayerRun();
            // The file must be in place before the first Run, which starts the player and makes it
            // read the file.
            File.WriteAllText(Path.Combine(run.PersistentDataPath, "Settings.ini"), file);
            run.Run("wait 2");

            string ini = ReadSettings(run);
            // The appended newline marks the end of each value, so a prefix such as
            // "MasterVolume=1" would not pass on a longer number.
            foreach (string line in expectedLines)
                Assert.Contains(line + "\n", ini);
        }
    }
}
