/*
 * Each frame, maps the camera zoom through an editor-set curve and writes the result to the
 * renderer material's transparency multiplier.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class ChangeParticleAlphaWithZoom : MonoBehaviour
    {
        private Renderer _renderer;

        public AnimationCurve AlphaOverZoom;

        public void Awake()
        {
            _renderer = GetComponent<Renderer>();
        }

        private void Update()
        {
            if (_renderer == null)
            {
                return;
            }

            float value = AlphaOverZoom.Evaluate(Game.Data.World.CameraMovement.Zoom);
            // Reading Renderer.material gives this renderer its own material instance, so other
            // renderers are not affected.
            _renderer.material.SetFloat("_TransparencyMultiplicator", value);
        }
    }
}
