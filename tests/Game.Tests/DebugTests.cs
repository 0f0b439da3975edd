using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
    public class DebugTests
    {
        private const string Time = Play.TopBar + "TimeLabel";

        [Fact]
        public void TheConsoleRunsTheCodesCommandsAndHoldsBackThePauseKeyWhileOpen()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "key Alpha3", "key BackQuote", "type process-jobs\\n",
                "key Space", "wait 2", "screen", "wait 120", "screen",
                "key BackQuote", "type process-jobs\\n", "key Space", "wait 2", "screen", "wait 120", "screen"));
            List<string> screens = Play.Screens(output);

            // "process-jobs" reads the job system's current job index.
            Assert.Single(Regex.Matches(output, @"\n\[log\] 0\r?\n"));
            // While the console is open the pause key types instead of pausing; closed, it pauses.
            Assert.NotEqual(Play.Text(screens[0], Time), Play.Text(screens[1], Time));
            Assert.Equal(Play.Text(screens[2], Time), Play.Text(screens[3], Time));
        }
    }
}
