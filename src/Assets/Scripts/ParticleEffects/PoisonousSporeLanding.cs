/*
 * Moves every live particle of a spore particle system each frame along a line from the spore
 * system's position to this object's position. A Perlin-noise wiggle is added that fades as the
 * particle reaches the end of its life. Particles are read into a reusable buffer, moved, and
 * written back in LateUpdate.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class PoisonousSporeLanding : MonoBehaviour
    {
        public ParticleSystem SingleSporeParticleSystem;

        public float WiggleSpeed = 4.0f;

        public float WiggleSize = 0.2f;

        public float OctaveSize = 3.0f;

        public float OctaveAmplitude = 0.33f;

        public float OctaveOffsetSpeed = 0.2f;

        public int WiggleFallOff = 4;

        private ParticleSystem.Particle[] _particles;

        private float _timer;

        private float _offset;

        private void OnEnable()
        {
            if (_particles == null)
            {
                // The buffer is sized to the system's maximum particle count and is allocated only
                // on the first enable.
                _particles = new ParticleSystem.Particle[SingleSporeParticleSystem.main.maxParticles];
            }
        }

        private void LateUpdate()
        {
            _timer += Time.deltaTime * WiggleSpeed;

            _offset += Time.deltaTime * OctaveOffsetSpeed;

            int liveParticles = SingleSporeParticleSystem.GetParticles(_particles);

            for (int i = 0; i < liveParticles; i++)
            {
                // percent runs from 1 at birth to 0 at death, so the particle travels from the
                // spore system toward this transform.
                float percent = _particles[i].remainingLifetime / _particles[i].startLifetime;

                // Each axis adds a base noise sample to a faster octave scaled by OctaveSize.
                // Distinct second coordinates keep the axes independent, and subtracting 0.5
                // centres the noise on zero. The noise depends only on time, so all particles
                // share one wiggle in a frame.
                Vector3 x = Vector3.right * (Mathf.PerlinNoise(_timer, 0.0f) - 0.5f + (Mathf.PerlinNoise((_timer + _offset) * OctaveSize, 500.0f) - 0.5f) * OctaveAmplitude);
                Vector3 z = Vector3.forward * (Mathf.PerlinNoise(_timer, 1000.0f) - 0.5f + (Mathf.PerlinNoise((_timer + _offset) * OctaveSize, 1500.0f) - 0.5f) * OctaveAmplitude);
                // Vertical wiggle is damped to 20% of the horizontal amount.
                Vector3 y = 0.2f * Vector3.up * (Mathf.PerlinNoise(_timer, 2000.0f) - 0.5f + (Mathf.PerlinNoise((_timer + _offset) * OctaveSize, 2500.0f) - 0.5f) * OctaveAmplitude);

                // All axes are scaled by size and falloff; with falloff 4 the factor
                // is 1 at birth and 0 at landing.
                Vector3 wiggle = (x + z + y) * WiggleSize * (1.0f - Mathf.Pow(1 - percent, WiggleFallOff));

                // Halfway through its life (percent 0.5) with falloff 4, the wiggle factor is 1 -
                // 0.5^4 = 0.9375, so the wiggle stays nearly full until late in flight.
                _particles[i].position = Vector3.Lerp(transform.position, SingleSporeParticleSystem.transform.position, percent) + wiggle;
            }

            SingleSporeParticleSystem.SetParticles(_particles, liveParticles);
        }
    }
}
