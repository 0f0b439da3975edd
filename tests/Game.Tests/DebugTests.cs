using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class DebugTests
    {
        private const string Time = Play.TopBar + "TimeLabel";

        [Fact]
        public void TheConsoleRunsTheCodesCommandsAndHoldsBackThePauseKeyWhileOpen()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "key Alpha3", "key BackQuote", "type process-jobs\\n", "type process-jobs seven\\n", "type no-such\\n",
                "key Space", "wait 2", "screen", "wait 120", "screen",
                "key BackQuote", "type process-jobs\\n", "key Space", "wait 2", "screen", "wait 120", "screen"));
            List<string> screens = Play.Screens(output);

            // "process-jobs" reads the job system's current job index; a value it can't take and an
            // unknown command are reported.
            Assert.Single(Regex.Matches(output, @"\n\[log\] 0\r?\n"));
            Assert.Contains("[error] 'process-jobs': The input string 'seven' was not in a correct format.", output);
            Assert.Contains("[error] No command with the name 'no-such' was found", output);
            // While the console is open the pause key types instead of pausing; closed, it pauses.
            Assert.NotEqual(Play.Text(screens[0], Time), Play.Text(screens[1], Time));
            Assert.Equal(Play.Text(screens[2], Time), Play.Text(screens[3], Time));
        }

        /// <summary>
        /// The job debug panel, once turned on (nothing in the game's code turns it on), lists the
        /// open jobs, equal ones folded into one row, and puts the job system on manual steps.
        /// </summary>
        [Fact]
        public void TheJobDebugPanelListsTheOpenJobsFoldingEqualOnes()
        {
            Village.Start();
            DebugInfoUi panel = Object.FindObjectOfType<UIRoot>().DebugInfo;
            panel.gameObject.SetActive(true);
            try
            {
                Village.Step(30);

                // One row per run of jobs of one type and priority, counting the repeats.
                var expected = new List<string>();
                JobSystem.Job[] jobs = JobSystem.OpenJobs.ToArray();
                for (int i = 0; i < jobs.Length; i++)
                {
                    JobSystem.Job first = jobs[i];
                    int repeats = 0;
                    while (i + 1 < jobs.Length && jobs[i + 1].JobType == first.JobType && VoronoiLib.ParabolaMath.ApproxEqual(jobs[i + 1].TotalPriority, first.TotalPriority))
                    {
                        repeats++;
                        i++;
                    }
                    expected.Add(first.ToString() + (repeats > 0 ? " (" + repeats + ")" : ""));
                }
                string[] rows = EngineHost.ScreenListing().Split('\n').Where(l => l.StartsWith("text UIRoot/DebugInfo/ListParent/"))
                    .Select(l => l.Substring(l.IndexOf("Label: ") + 7).TrimEnd('\r')).ToArray();
                Assert.NotEmpty(rows);
                Assert.Equal(expected, rows);
                Assert.True(Village.Data.DebugData.ManualJobProcessing);
                Assert.Contains("button UIRoot/DebugInfo/ProcessJobsButton", EngineHost.ScreenListing());
            }
            finally
            {
                // The switch lives on in the game's runtime data; later games run their jobs themselves.
                panel.gameObject.SetActive(false);
                Village.Data.DebugData.ManualJobProcessing = false;
            }
        }
    }
}
