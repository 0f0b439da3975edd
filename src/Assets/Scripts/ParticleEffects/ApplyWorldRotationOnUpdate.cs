/*
 * Each frame, copies the camera's current rotation onto this object, doing nothing while no world
 * is loaded.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class ApplyWorldRotationOnUpdate : MonoBehaviour
    {
        public void Update()
        {
            World world = Game.Data.World;

            if (world == null)
            {
                return;
            }

            transform.rotation = world.CameraMovement.CurrentRotation;
        }
    }
}
