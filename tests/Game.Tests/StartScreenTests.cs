using Xunit;

namespace Game.Tests
{
    public class StartScreenTests
    {
        [Fact]
        public void StartScreenShowsItsButtonsAndVersionHidesResumeWithoutSavesAndTheWelcomeScreenUntilOk()
        {
            using var run = new PlayerRun();
            string output = run.Run("wait 3", "screen", "click StartScreen/DemoWelcomeScreen/OkButton", "wait 1", "screen");
            string screen = Play.Screens(output)[0];

            Assert.Contains("button StartScreen/StartGameButton", screen);
            Assert.Contains("button StartScreen/QuitGameButton", screen);
            Assert.Contains("text StartScreen/VersionLabel: Version", screen);
            Assert.DoesNotContain("StartScreen/ResumeButton", screen);
            Assert.DoesNotContain("StartScreen/LoadGameButton", screen);
            // A first session start shows the welcome screen; OK closes it (and leaving a game for the
            // start screen does not bring it back, see NewGameTests).
            Assert.Contains("button StartScreen/DemoWelcomeScreen/OkButton", screen);
            Assert.Equal("Welcome", Play.Text(screen, "DemoWelcomeScreen/TitleLabel"));
            Assert.DoesNotContain("DemoWelcomeScreen", PlayerRun.LastScreen(output));
            Assert.Contains("button StartScreen/StartGameButton", PlayerRun.LastScreen(output));
        }
    }
}
