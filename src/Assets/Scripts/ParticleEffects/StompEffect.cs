/*
 * Moves a stomp particle effect forward each frame at a speed scaled by the animal's speed stat.
 * The object is destroyed once the system's playback time reaches its duration.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class StompEffect : MonoBehaviour
    {
        public float SpeedMultiplicator = 2.5f;

        private ParticleSystem _particleSystem;

        private void Start()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            // The fixed yaw sets the travel direction, because movement follows transform.forward.
            transform.localEulerAngles = new Vector3(0, 240, 0);
        }

        private void Update()
        {
            if (Game.Data.World != null)
            {
                transform.position += transform.forward * Time.deltaTime * SpeedMultiplicator * Game.Data.World.Animal.Stats[(int)AnimalSystem.Speed];
            }

            if (_particleSystem.time >= _particleSystem.main.duration)
            {
                Destroy(gameObject);
            }
        }
    }
}
