using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
    public class TimeTests
    {
        private const string Time = Play.TopBar + "TimeLabel";
        private const string Speed = Play.TopBar + "TimeScaleLabel";

        [Fact]
        public void PauseKeyAndTopBarButtonsStopAndSpeedTimeAndADayPassesWithItsNotice()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "key Alpha3", "wait 1", "click " + Play.TopBar + "PlayButton", "wait 1", "screen", "wait 300", "screen",
                "click " + Play.TopBar + "PlayButton", "wait 300", "screen",
                "key Space", "wait 1", "screen", "wait 300", "screen", "key Space",
                "click " + Play.TopBar + "ResetSpeedButton", "wait 1", "screen",
                "click " + Play.TopBar + "FasterButton", "wait 1", "screen",
                "click " + Play.TopBar + "FasterButton", "waitsec 62", "screen"));
            List<string> screens = Play.Screens(output);

            // Paused at 4x by the top bar's button: 10 seconds go by and the clock stands still; the
            // button runs it on. The pause key stops it the same way.
            Assert.Equal("4x", Play.Text(screens[0], Speed));
            Assert.Equal(Play.Text(screens[0], Time), Play.Text(screens[1], Time));
            Assert.NotEqual(Play.Text(screens[1], Time), Play.Text(screens[2], Time));
            Assert.Equal(Play.Text(screens[3], Time), Play.Text(screens[4], Time));
            // Reset goes back to 1x, Faster doubles up to 4x.
            Assert.Equal("1x", Play.Text(screens[5], Speed));
            Assert.Equal("2x", Play.Text(screens[6], Speed));
            Assert.Equal("4x", Play.Text(screens[7], Speed));
            // A day is Settings.SecondsPerDay (240) seconds of game time: at 4x it has passed within a minute.
            Assert.StartsWith("Day 0", Play.Text(screens[6], Time));
            Assert.StartsWith("Day 1", Play.Text(screens[7], Time));
            Assert.Contains("/TextLabel: Day 1 begins.", screens[7]);
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>
        /// A pause the player made wins over the pause menu's own: closing the menu unpauses only when
        /// the menu paused the game itself.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClosingThePauseMenuKeepsAPauseThePlayerMade(bool pausedByPlayer)
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "key Alpha3", "wait 1", pausedByPlayer ? "key Space" : "wait 1", "wait 1", "screen",
                "key Escape", "wait 300", "screen",
                "click UIRoot/PauseMenu/ResumeButton", "wait 300", "screen"));
            List<string> screens = Play.Screens(output);

            Assert.Contains("button UIRoot/PauseMenu/ResumeButton", screens[1]);
            // The menu stops the clock while open either way.
            if (pausedByPlayer)
                Assert.Equal(Play.Text(screens[0], Time), Play.Text(screens[1], Time));
            Assert.Equal(pausedByPlayer, Play.Text(screens[1], Time) == Play.Text(screens[2], Time));
        }
    }
}
