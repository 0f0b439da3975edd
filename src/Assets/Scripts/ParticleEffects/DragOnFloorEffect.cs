/*
 * Drives paired smoke and debris particle systems for a dragging effect. Each frame the smoke's
 * start color follows the current biome's stomp particle color, and callers can flip or stop
 * emission on both systems together.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class DragOnFloorEffect : MonoBehaviour
    {
        public ParticleSystem ParticleSystemSmoke;

        public ParticleSystem ParticleSystemDebris;

        private ParticleSystem.MainModule _main;

        private void Start()
        {
            // MainModule is a struct handle to the live system, so later writes through this
            // cached copy still change the smoke system.
            _main = ParticleSystemSmoke.main;
        }

        private void Update()
        {
            if (Game.Data.World != null)
            {
                _main.startColor = BiomeSystem.GetCurrentBiome(Game.Data.World).BiomeTile.StompParticleColor;
            }
        }

        public void ToggleParticleSystems()
        {
            ParticleSystem.EmissionModule emission;

            emission = ParticleSystemSmoke.emission;
            // Each system is flipped on its own, so if one was on and the other off, they stay
            // opposite after the call.
            emission.enabled = !emission.enabled;

            emission = ParticleSystemDebris.emission;
            emission.enabled = !emission.enabled;
        }

        public void TurnEmissionOff()
        {
            ParticleSystem.EmissionModule emission;

            emission = ParticleSystemSmoke.emission;
            emission.enabled = false;

            emission = ParticleSystemDebris.emission;
            emission.enabled = false;
        }
    }
}
