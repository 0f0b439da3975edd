using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>Leaving a game for the start screen and quitting the program (job 8).</summary>
    public class QuitTests
    {
        [Fact]
        public void QuitOnTheStartScreenEndsTheProgram()
        {
            using var run = new PlayerRun();
            string output = run.Run("wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/QuitGameButton", "wait 1", "screen");

            // The input after Quit is no longer read.
            Assert.Contains("[app] quit", output);
            Assert.DoesNotContain("[screen]", output);
        }

        /// <summary>
        /// Each exit to the start screen autosaves the game first; Resume then goes on from that newest
        /// autosave. A save keeps at most three autosaves: past that the oldest one is written over.
        /// </summary>
        [Fact]
        public void LeavingAGameAutosavesItAndASaveKeepsAtMostThreeAutosaves()
        {
            string[] exit = { "key Escape", "wait 2", "click " + SaveLoadTests.Pause + "ExitToMainMenuButton", "wait 3" };
            string[] resumeAndExit = new[] { "click StartScreen/ResumeButton", "wait 20" }.Concat(exit).ToArray();
            using var run = new PlayerRun();
            string output = run.Run(Play.NewGame.Concat(SaveLoadTests.SaveAs("Camp")).Concat(new[] { "click " + SaveLoadTests.Pause + "ResumeButton", "wait 10" })
                .Concat(exit).Concat(new[] { "screen" })
                .Concat(Enumerable.Repeat(resumeAndExit, 4).SelectMany(l => l)).Concat(new[] { "screen" }).ToArray());

            string saves = Path.Combine(run.PersistentDataPath, "Saves");
            Assert.Contains("button StartScreen/ResumeButton", Play.Screens(output)[0]);
            Assert.Contains("button StartScreen/StartGameButton", PlayerRun.LastScreen(output));
            Assert.True(File.Exists(Path.Combine(saves, "Camp.onbu")));
            Assert.Equal(3, Directory.GetFiles(saves, "Camp (Autosave)*.onbu").Length);
            Assert.Equal(4, Directory.GetFiles(saves).Length);
            Assert.DoesNotContain("[exception]", output);
        }
    }
}
