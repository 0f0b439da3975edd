using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>Input lines and screen readers the new-game, time and camera tests share.</summary>
    internal static class Play
    {
        public const string Panel = "StartScreen/StartGamePanel/GameModePanel/";
        public const string TopBar = "UIRoot/TopBarDisplay/";

        public static string Mode(int index) => $"click {Panel}DifficultyModesParent/ModeButtonPrefab(Clone)[{index}]/Button";

        /// <summary>From the start screen to a running main scene: the first mode, the tutorial off, the intro skipped.</summary>
        public static readonly string[] NewGame =
        {
            "wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/StartGameButton", "wait 1",
            Mode(0), "click " + Panel + "TutorialToggle", "wait 1", "click " + Panel + "StartButton", "wait 1",
            "click StartScreen/StartGamePanel/VideoCanvas/SkipButton", "wait 45",
        };

        public static string[] Then(params string[] lines) => NewGame.Concat(lines).ToArray();

        /// <summary>Every screen listing of a run, in order.</summary>
        public static List<string> Screens(string output) =>
            output.Split("[screen]").Skip(1).Select(s => s.Substring(0, s.IndexOf("[/screen]"))).ToList();

        /// <summary>The text of the object whose path ends with pathEnd, or null when it is not on screen.</summary>
        public static string Text(string screen, string pathEnd) =>
            screen.Split('\n').Where(l => l.StartsWith("text ") && l.Contains(pathEnd + ": "))
                .Select(l => l.Substring(l.IndexOf(pathEnd + ": ") + pathEnd.Length + 2)).FirstOrDefault();

        public static string Camera(string screen) => screen.Split('\n').First(l => l.StartsWith("camera "));
    }

    public class NewGameTests
    {
        [Fact]
        public void NewGameStartsTheChosenModeWithItsOptionsAndNameAndLeavingItSavesUnderThatName()
        {
            using var run = new PlayerRun();
            string output = run.Run("wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/StartGameButton", "wait 1",
                "type \\b\\b\\b\\b\\b\\b\\b\\b\\b\\b\\bQuarry", Play.Mode(1), "click " + Play.Panel + "TutorialToggle", "wait 1", "screen",
                "click " + Play.Panel + "StartButton", "wait 1", "screen",
                "click StartScreen/StartGamePanel/VideoCanvas/SkipButton", "wait 2", "screen", "wait 45", "screen",
                "key Escape", "wait 2", "click UIRoot/PauseMenu/ExitToMainMenuButton", "wait 5", "screen");
            List<string> screens = Play.Screens(output);

            // The form: the modes from data/, the chosen one and the tutorial toggle marked, the typed name.
            Assert.Equal("Normal", Play.Text(screens[0], "ModeButtonPrefab(Clone)[0]/NameLabel"));
            Assert.Equal("Relaxed", Play.Text(screens[0], "ModeButtonPrefab(Clone)[1]/NameLabel"));
            Assert.Equal("on", Play.Text(screens[0], "ModeButtonPrefab(Clone)[1]/Button/ToggledImage"));
            Assert.Null(Play.Text(screens[0], "ModeButtonPrefab(Clone)[0]/Button/ToggledImage"));
            Assert.Null(Play.Text(screens[0], "TutorialToggle/ToggledImage"));
            Assert.Equal("Quarry", Play.Text(screens[0], "NameInputField"));
            // The intro, then the main scene behind its loading screen, which hides once the world runs.
            Assert.Contains("StartGamePanel/VideoCanvas/SkipButton", screens[1]);
            Assert.NotNull(Play.Text(screens[2], "LoadingScreenCanvas/LoadScreen/TipLabel"));
            Assert.Null(Play.Text(screens[3], "LoadScreen/TipLabel"));
            Assert.StartsWith("Day 0", Play.Text(screens[3], Play.TopBar + "TimeLabel"));
            // Without the tutorial no tutorial objectives are shown.
            Assert.DoesNotContain("TutorialPrefab", screens[3]);
            // Leaving saves the game under its name; the start screen then offers Resume and Load, and no
            // second welcome screen in the same session.
            Assert.True(File.Exists(Path.Combine(run.PersistentDataPath, "Saves", "Quarry (Autosave).onbu")));
            Assert.Contains("button StartScreen/ResumeButton", screens[4]);
            Assert.Contains("button StartScreen/LoadGameButton", screens[4]);
            Assert.DoesNotContain("DemoWelcomeScreen", screens[4]);
            Assert.DoesNotContain("[exception]", output);
        }

        [Fact]
        public void ABlankOrWhitespaceSaveNameCannotBeStarted()
        {
            using var run = new PlayerRun();
            string output = run.Run("wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/StartGameButton", "wait 1",
                "type \\b\\b\\b\\b\\b\\b\\b\\b\\b\\b\\b", Play.Mode(0), "wait 1", "screen",
                "click " + Play.Panel + "NameInputField", "type   ", "wait 1", "screen",
                "type x", "wait 1", "screen");
            List<string> screens = Play.Screens(output);

            Assert.DoesNotContain(Play.Panel + "StartButton", screens[0]);
            Assert.DoesNotContain(Play.Panel + "StartButton", screens[1]);
            Assert.Contains("button " + Play.Panel + "StartButton", screens[2]);
        }

        /// <summary>
        /// The difficulty options count only without the tutorial: a game started with "no saves" and
        /// the tutorial on again still lets the pause menu save.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void NoSavesHoldsOnlyWithoutTheTutorial(bool tutorialOnAgain, bool canSave)
        {
            const string difficulty = "StartScreen/StartGamePanel/DifficultyPanel/";
            var lines = new List<string>
            {
                "wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/StartGameButton", "wait 1",
                Play.Mode(0), "click " + Play.Panel + "TutorialToggle", "wait 1", "click " + Play.Panel + "DifficultyButton", "wait 1",
                "click " + difficulty + "NoSavesToggle", "click " + difficulty + "DifficultyBackButton", "wait 1",
            };
            if (tutorialOnAgain)
                lines.AddRange(new[] { "click " + Play.Panel + "TutorialToggle", "wait 1", "screen" });
            lines.AddRange(new[] { "click " + Play.Panel + "StartButton", "wait 1", "click StartScreen/StartGamePanel/VideoCanvas/SkipButton", "wait 45" });
            // The tutorial's start slides come first and hold the game until stepped through.
            for (int i = 0; tutorialOnAgain && i < 5; i++)
                lines.AddRange(new[] { "click UIRoot/TutorialDisplay/ContinueButton", "wait 1" });
            lines.AddRange(new[] { "key Escape", "wait 2", "screen" });

            using var run = new PlayerRun();
            string output = run.Run(lines.ToArray());

            if (tutorialOnAgain)
                Assert.DoesNotContain(Play.Panel + "DifficultyButton", Play.Screens(output)[0]);
            Assert.Contains("button UIRoot/PauseMenu/ResumeButton", PlayerRun.LastScreen(output));
            Assert.Equal(canSave, PlayerRun.LastScreen(output).Contains("button UIRoot/PauseMenu/SaveGameButton"));
        }
    }
}
