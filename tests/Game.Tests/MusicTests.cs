using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class MusicTests
    {
        private static AudioSource[] Sources(string root) =>
            GameObject.Find(root).GetComponentsInChildren<AudioSource>(true).Where(s => s != null).ToArray();

        private static AudioSource Music(string clip) => Sources("MusicPlayer").Single(s => s.clip.name == clip);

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

            // After the 8 s intro the loops play (on the loop flag) and the intro is faded out.
            Village.Step(210);
            Assert.False(Music("MeadowIntro").isPlaying);
            Assert.True(Music("MeadowLoop").isPlaying && Music("MeadowLoop").loop);
            Assert.Equal(1f, Music("MeadowLoopStrings").volume, 2);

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
            Assert.Equal(new[] { "MarshFrogs", "MarshLoop" }, Sources("MusicPlayer").Select(s => s.clip.name).OrderBy(n => n));
            Assert.Equal(1f, Music("MarshLoop").volume, 2);
        }

        /// <summary>
        /// A button plays the button sound through the sound effect sources; pausing the game turns
        /// the effects' mixer volume down and running it again restores the set volume.
        /// </summary>
        [Fact]
        public void AButtonPlaysItsSoundAndPausingSilencesTheEffects()
        {
            Village.Start();
            Village.Click("UIRoot/BuildingDisplay/HarvestToolButton");
            Assert.Contains(Sources("AudioSystem"), s => s.clip.name == "DefaultButton" && s.isPlaying);

            GameSettings.Instance.MainMixer.GetFloat("SFXVolume", out float running);
            EngineHost.TapKey(KeyCode.Space);
            Village.Step(2);
            GameSettings.Instance.MainMixer.GetFloat("SFXVolume", out float paused);
            EngineHost.TapKey(KeyCode.Space);
            Village.Step(2);
            GameSettings.Instance.MainMixer.GetFloat("SFXVolume", out float again);

            Assert.Equal(-80f, paused);
            Assert.True(running > -80f);
            Assert.Equal(running, again);
        }
    }
}
