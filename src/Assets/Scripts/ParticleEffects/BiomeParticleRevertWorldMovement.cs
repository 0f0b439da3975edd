/*
 * Each frame, while a world exists, sets this object's world position and rotation to its parent's
 * local position and rotation.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class BiomeParticleRevertWorldMovement : MonoBehaviour
    {
        public void Update()
        {
            if (Game.Data.World == null)
            {
                return;
            }

            transform.position = transform.parent.localPosition;
            transform.rotation = transform.parent.localRotation;
        }
    }
}
