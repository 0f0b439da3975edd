using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class GameEndTests
    {
        private const string Panel = "UIRoot/GameEndPanel/";

        private static ResearchSetting MonumentResearch => Array.Find(Village.Settings.ResearchSettings, r => r.name == "Monument");

        /// <summary>
        /// With the "Monument" research of data/ done (set here; the research itself is the
        /// research job's) and its stone beyond the start stack's stored (mining it is the
        /// quarry's job), the creature's monument is placed and the workers build it; the end
        /// music plays and the end panel pages through the creature's ending, its Discord button
        /// opens the invite and Continue past the last slide closes it.
        /// </summary>
        [Fact]
        public void ACompletedMonumentShowsItsEndingsSlidesUntilContinuePassesTheLast()
        {
            World world = Village.Start();
            world.Research.ToggleResearch(MonumentResearch.ID, true);
            Village.Store(world, "Stone", 20);
            OccupantSettings monument = Village.Setting("OnbuMonument");
            Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, monument, Village.FreeSpot(world, monument, new GridPosition(26, 26))));
            EngineHost.TapKey(KeyCode.Alpha3);

            for (int i = 0; i < 3000 && EngineHost.FindByPath(Panel + "OnbuSlide1") == null; i++)
                Village.Step();
            string first = EngineHost.ScreenListing();
            bool endMusic = UnityEngine.Object.FindObjectOfType<MusicPlayer>().GetComponentsInChildren<AudioSource>().Any(s => s.clip.name == "EndTheme" && s.isPlaying);
            Village.Click(Panel + "ContinueButton");
            string second = EngineHost.ScreenListing();
            var console = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                Village.Click(Panel + "DiscordButton");
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Village.Click(Panel + "ContinueButton");
            Village.Step(20);

            Assert.Contains(Panel + "OnbuSlide1: The monument honours the creature that carried the village.", first);
            Assert.DoesNotContain(Panel + "OnbuSlide2", first);
            Assert.True(endMusic, "the end music is not playing");
            Assert.Contains(Panel + "OnbuSlide2: Its heart beats calm and strong", second);
            Assert.Contains("[app] open url https://discord.gg/", console.ToString());
            Assert.Null(EngineHost.FindByPath(Panel + "ContinueButton"));
            Assert.True(world.GameEndScreenShown);
        }

        /// <summary>When the creature dies its ending slide shows; continuing past it unlocks the monuments' research.</summary>
        [Fact]
        public void TheDeadCreaturesEndingUnlocksTheMonumentResearch()
        {
            World world = Village.Start();
            world.GameOver("test", true);
            Village.Step(5);
            string screen = EngineHost.ScreenListing();
            Assert.False(world.Research.IsUnlocked(MonumentResearch));

            Village.Click("UIRoot/DeadOnbuPanel/ContinueButton");
            Village.Step(20);

            Assert.Matches(@"text UIRoot/DeadOnbuPanel/Dead\w+Slide1: The creature's heart has stopped\.", screen);
            Assert.True(world.Research.IsUnlocked(MonumentResearch));
            Assert.Null(EngineHost.FindByPath("UIRoot/DeadOnbuPanel/ContinueButton"));
        }
    }
}
