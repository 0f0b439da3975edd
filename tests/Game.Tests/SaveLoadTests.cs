/*
 * Plays save and load scripts through PlayerRun, built from Play.NewGame, SaveAs and literal lines
 * that Lines joins in order. The checks read screen dumps through Play.Text and list the Saves
 * folder under the run's PersistentDataPath. For the refusal cases, WriteHeaderOnly writes
 * deflate-compressed files that hold only a header, so they can be put in the folder before the
 * player starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>Saving from the pause menu and loading from the start screen and the pause menu (jobs 3 and 4).</summary>
    public class SaveLoadTests
    {
        /// <summary>
        /// Public because other tests build their pause-menu paths from it.
        /// </summary>
        public const string Pause = "UIRoot/PauseMenu/";
        private const string SavePanel = Pause + "SaveGamePanel/";
        private const string StartLoad = "StartScreen/LoadGamePanel/";

        /// <summary>Pause menu, Save, the "new save" entry and its name dialog with the given name typed over the offered one.</summary>
        public static string[] SaveAs(string name) => new[]
        {
            "key Escape", "wait 2", "click " + Pause + "SaveGameButton", "wait 1", "click " + SavePanel + "SaveButton", "wait 1",
            "type \\b\\b\\b\\b\\b\\b\\b\\b\\b\\b\\b" + name, "click " + SavePanel + "InputDialog/YesButton", "wait 2",
        };

        /// <summary>
        /// Joins the script parts into one input array, keeping their order.
        /// </summary>
        private static string[] Lines(params IEnumerable<string>[] parts) => parts.SelectMany(p => p).ToArray();

        /// <summary>What the HUD shows of the world: day and hour, heartbeat, workers, upkeep, biome and resources.</summary>
        private static List<string> WorldLines(string screen) =>
            screen.Split('\n').Where(l => (l.StartsWith("text UIRoot/TopBarDisplay/") || l.StartsWith("text UIRoot/ResourceDisplay/"))
                                          && !l.Contains("TimeScaleLabel")).ToList();

        [Fact]
        public void ANewSaveIsWrittenAndListedThenOverwrittenAfterAskingAndDeletedAfterAsking()
        {
            using var run = new PlayerRun();
            string item = SavePanel + "SaveFileList/SaveButtonPrefab(Clone)/";
            // The eleven \b sequences in SaveAs clear the offered name before the new one is
            // typed.
            string output = run.Run(Lines(Play.NewGame, SaveAs("Camp"), new[]
            {
                "click " + Pause + "SaveGameButton", "wait 1", "screen", "click " + SavePanel + "BackButton", "wait 1",
                // A day later the same entry is chosen and saved over.
                "click " + Pause + "ResumeButton", "wait 2", "key Alpha3", "waitsec 80", "key Escape", "wait 2",
                "click " + Pause + "SaveGameButton", "wait 1", "click " + item + "LoadButton", "wait 1",
                "click " + SavePanel + "SaveButton", "wait 1", "screen",
                "click " + SavePanel + "ConfirmationDialog/YesButton", "wait 2",
                "click " + Pause + "SaveGameButton", "wait 1", "screen",
                "click " + item + "LoadButton", "wait 1", "click " + SavePanel + "DeleteButton", "wait 1", "screen",
                "click " + SavePanel + "ConfirmationDialog/YesButton", "wait 2", "screen",
            }));
            List<string> screens = Play.Screens(output);

            // The name label carries a trailing space.
            Assert.Equal("Camp ", Play.Text(screens[0], item + "NameLabel"));
            // The save was made on day 0.
            Assert.Equal("Normal - Day 0", Play.Text(screens[0], item + "DetailsLabel"));
            // Choosing the existing entry and pressing Save asks before writing over it.
            Assert.Equal("Really overwrite this save?", Play.Text(screens[1], SavePanel + "ConfirmationDialog/TitleLabel"));
            Assert.Equal("Camp", Play.Text(screens[1], SavePanel + "ConfirmationDialog/DescriptionLabel"));
            // Still one entry, now with the later day.
            Assert.Single(screens[2].Split('\n'), l => l.Contains("/NameLabel: Camp"));
            // Alpha3 and 80 seconds moved the game to day 1; the same entry now shows that day.
            Assert.Equal("Normal - Day 1", Play.Text(screens[2], item + "DetailsLabel"));
            Assert.Equal("Really delete this save?", Play.Text(screens[3], SavePanel + "ConfirmationDialog/TitleLabel"));
            Assert.DoesNotContain("SaveButtonPrefab(Clone)", screens[4]);
            // Deleting the only save leaves the folder with no files.
            Assert.Empty(Directory.GetFiles(Path.Combine(run.PersistentDataPath, "Saves")));
            Assert.DoesNotContain("[exception]", output);
        }

        [Fact]
        public void LoadingASaveFromTheStartScreenOrThePauseMenuBringsBackItsWorldAndSavingItAgainKeepsIt()
        {
            using var run = new PlayerRun();
            // The first run saves Camp at day 1 and keeps its last screen. The second run uses the
            // same instance, so it finds Camp in the same folder.
            string saved = PlayerRun.LastScreen(run.Run(Lines(Play.NewGame, new[] { "key Alpha3", "waitsec 80" }, SaveAs("Camp"), new[] { "screen" })));
            // The loaded world is read off the HUD on its first frames, before it runs on.
            string output = run.Run(Lines(new[]
            {
                "wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/LoadGameButton", "wait 1",
                "click " + StartLoad + "SaveFileList/Camp/LoadButton", "wait 1", "click " + StartLoad + "LoadButton", "wait 2", "screen",
                "wait 20", "key Escape", "wait 2", "screen",
            }, SaveAs("Again").Skip(2), new[]
            {
                "click " + Pause + "LoadGameButton", "wait 1", "click " + Pause + "LoadGamePanel/SaveFileList/Again/LoadButton", "wait 1",
                "click " + Pause + "LoadGamePanel/LoadButton", "wait 2", "screen",
            }));
            List<string> screens = Play.Screens(output);

            // Confirms the save was made on day 1.
            Assert.StartsWith("Day 1", Play.Text(saved, "TopBarDisplay/TimeLabel"));
            // The HUD right after loading must equal the HUD at save time.
            Assert.Equal(WorldLines(saved), WorldLines(screens[0]));
            // SaveAs("Again").Skip(2) drops the Escape and wait lines, since the pause menu is
            // already open. screens[1] was dumped while paused just before that save, so reloading
            // "Again" must show the same HUD.
            Assert.Equal(WorldLines(screens[1]), WorldLines(screens[2]));
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>
        /// Saves from before LASTCOMPATIBLEVERSION or after VERSION are listed as incompatible and cannot be opened (and Resume
        /// does not offer them); a file that is no save at all is left out of the list; a save whose world
        /// cannot be read shows the error popup, which leads back to the start screen.
        /// </summary>
        [Fact]
        public void SavesThatDoNotFitAreRefusedWithoutACrash()
        {
            using var run = new PlayerRun();
            string folder = Directory.CreateDirectory(Path.Combine(run.PersistentDataPath, "Saves")).FullName;
            // The timestamps put Broken 3 hours back, Old 2 and Future 1, so the list's
            // newest-first order is Future, Old, Broken. Broken has the current version but too
            // little world to load.
            WriteHeaderOnly(folder, "Broken", SaveSystem.VERSION, DateTime.Now.AddHours(-3));
            WriteHeaderOnly(folder, "Old", SaveSystem.LASTCOMPATIBLEVERSION - 1, DateTime.Now.AddHours(-2));
            WriteHeaderOnly(folder, "Future", SaveSystem.VERSION + 1, DateTime.Now.AddHours(-1));
            // Plain text with the save extension, which the list must leave out.
            File.WriteAllText(Path.Combine(folder, "Junk" + SaveSystem.SaveFileExtension), "not a save");

            string output = run.Run("wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "screen",
                "click StartScreen/LoadGameButton", "wait 1", "screen",
                "click " + StartLoad + "SaveFileList/Future/LoadButton", "wait 1", "screen",
                "click " + StartLoad + "SaveFileList/Old/LoadButton", "wait 1", "screen",
                "click " + StartLoad + "SaveFileList/Broken/LoadButton", "wait 1", "click " + StartLoad + "LoadButton", "wait 30", "screen",
                "click UIRoot/ErrorPopup/CloseButton", "wait 5", "screen");
            List<string> screens = Play.Screens(output);

            // Even with save files present, the start screen offers no Resume.
            Assert.DoesNotContain("StartScreen/ResumeButton", screens[0]);
            Assert.Contains("button StartScreen/LoadGameButton", screens[0]);
            // Junk is missing from the names.
            Assert.Equal(new[] { "Future", "Old", "Broken" },
                screens[1].Split('\n').Where(l => l.StartsWith("text " + StartLoad) && l.Contains("/NameLabel: "))
                    .Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()));
            Assert.Equal("incompatible", Play.Text(screens[1], "SaveFileList/Future/IncompatibleMarker"));
            Assert.Equal("incompatible", Play.Text(screens[1], "SaveFileList/Old/IncompatibleMarker"));
            // Broken has a compatible version, so it has no marker.
            Assert.Null(Play.Text(screens[1], "SaveFileList/Broken/IncompatibleMarker"));
            // Selecting an incompatible entry brings up no Load button.
            Assert.DoesNotContain(StartLoad + "LoadButton", screens[2]);
            Assert.DoesNotContain(StartLoad + "LoadButton", screens[3]);
            // Loading Broken fails while its world is read, and the error popup appears instead of
            // a crash.
            Assert.Equal("Could not load the save.", Play.Text(screens[4], "UIRoot/ErrorPopup/Title"));
            // Closing the popup leads back to the start screen.
            Assert.Contains("button StartScreen/StartGameButton", screens[5]);
        }

        [Fact]
        public void AnAutosaveIsWrittenOnceTheIntervalFromTheSettingsHasPassed()
        {
            // Two presses of the chooser's right button select the interval the comment below
            // names.
            const string general = "StartScreen/SettingsPanel/GeneralSettingsPanel/";
            using var run = new PlayerRun();
            // "Very high": every 300 seconds of real time since the program started.
            string output = run.Run(Lines(new[]
            {
                "wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/SettingsButton",
                "click " + general + "AutosaveIntervalChooser/RightButton", "click " + general + "AutosaveIntervalChooser/RightButton",
                "click StartScreen/SettingsPanel/ApplyButton", "wait 2",
            }, Play.NewGame.Skip(2), new[]
            {
                "waitsec 270", "key Escape", "wait 2", "screen", "click " + Pause + "ResumeButton",
                "waitsec 40", "key Escape", "wait 2", "screen",
            }));
            // screens[0] is taken about 270 seconds in, before the 300 second interval; screens[1]
            // comes 40 seconds later, past it.
            List<string> screens = Play.Screens(output);

            // The pause menu offers Load only once a save file exists.
            Assert.DoesNotContain(Pause + "LoadGameButton", screens[0]);
            Assert.Contains("button " + Pause + "LoadGameButton", screens[1]);
            // Exactly one autosave file exists, named after the default village.
            Assert.Equal(new[] { "New Village (Autosave).onbu" },
                Directory.GetFiles(Path.Combine(run.PersistentDataPath, "Saves")).Select(Path.GetFileName));
        }

        /// <summary>A save file's header as SaveFileInformation writes it for that version, followed by too little world.</summary>
        private static void WriteHeaderOnly(string folder, string name, uint version, DateTime written)
        {
            // The player lists files by SaveSystem.SaveFileExtension, so these files share it.
            string path = Path.Combine(folder, name + SaveSystem.SaveFileExtension);
            // Disposing in reverse order flushes the writer, then ends the deflate stream, then
            // closes the file.
            using (var stream = File.Create(path))
            using (var deflate = new DeflateStream(stream, CompressionMode.Compress))
            using (var writer = new BinaryWriter(deflate))
            {
                // The header fields are written in this order; the ones from versions 111, 112 and
                // 114 on are written only for versions at or above those.
                writer.Write(version);
                writer.Write(name);
                if (version >= 111)
                    writer.Write(name + "-id");
                writer.Write(false);
                if (version >= 112)
                    writer.Write(1);
                for (int i = 0; i < (version >= 114 ? 4 : 3); i++)
                    writer.Write(false);
                // The stream ends after these, leaving no world to read.
                writer.Write(string.Empty);
                writer.Write((short)1);
            }
            // Set after the file is closed, so the write itself cannot overwrite the time.
            File.SetLastWriteTime(path, written);
        }
    }
}
