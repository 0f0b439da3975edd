using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class StartScreenTests
    {
        [Fact]
        public void StartScreenShowsItsButtonsAndVersionAndHidesResumeWithoutSaves()
        {
            using var run = new PlayerRun();
            string screen = PlayerRun.LastScreen(run.Run("wait 3", "screen"));

            Assert.Contains("button StartScreen/StartGameButton", screen);
            Assert.Contains("button StartScreen/QuitGameButton", screen);
            Assert.Contains("text StartScreen/VersionLabel: Version", screen);
            Assert.DoesNotContain("StartScreen/ResumeButton", screen);
            Assert.DoesNotContain("StartScreen/LoadGameButton", screen);
        }
    }
}
