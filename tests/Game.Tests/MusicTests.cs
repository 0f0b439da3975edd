using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class MusicTests
    {
        private static AudioSource[] Music() =>
            Object.FindObjectOfType<MusicPlayer>().GetComponentsInChildren<AudioSource>(true).Where(s => s != null).ToArray();

        private static AudioSource Music(string clip) => Music().Single(s => s.clip.name == clip);

        [Fact]
        public void TheBiomeMusicPlaysItsIntroThenItsLoopsAndFadesOverToTheNextBiome()
        {
            World world = Village.Start();

            // The intro and the environment loop fade in; the loop layers wait for the intro's end.
            Village.Step(60);
            Assert.True(Music("MeadowIntro").isPlaying);
            Assert.Equal(1f, Music("MeadowIntro").volume, 2);
            Assert.Equal(0.8f, Music("MeadowWind").volume, 2);
            Assert.False(Music("MeadowLoop").isPlaying);

            // After the 8 s intro the loops play (on the loop flag) at their layers' volumes and the
            // intro is faded out.
            Village.Step(210);
            Assert.False(Music("MeadowIntro").isPlaying);
            Assert.True(Music("MeadowLoop").isPlaying && Music("MeadowLoop").loop);
            Assert.Equal(0.6f, Music("MeadowLoopStrings").volume, 2);

            BiomeSetting meadow = world.BiomeTrack.CurrentBiome;
            for (int i = 0; i < 200 && world.BiomeTrack.CurrentBiome == meadow; i++)
            {
                world.WorldMap.DistanceTravelled += 100f;
                Village.Step(2);
            }
            Assert.Equal("Marsh", world.BiomeTrack.CurrentBiome.name);

            // The next biome's music and loop fade in over the 2 s cross-fade while the old ones
            // fade out and are removed a second after.
            Village.Step(30);
            Assert.InRange(Music("MeadowLoop").volume, 0.01f, 0.99f);
            Assert.InRange(Music("MarshLoop").volume, 0.01f, 0.99f);
            Village.Step(90);
            Assert.Equal(new[] { "MarshFrogs", "MarshLoop" }, Music().Select(s => s.clip.name).OrderBy(n => n));
            Assert.Equal(1f, Music("MarshLoop").volume, 2);
        }

        /// <summary>A button plays the button sound through the sound effect sources.</summary>
        [Fact]
        public void AButtonPlaysItsSound()
        {
            Village.Start();
            Village.Click("UIRoot/BuildingDisplay/HarvestToolButton");
            Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip != null && s.clip.name == "DefaultButton" && s.isPlaying);
        }
    }
}
