/*
 * Editor-configured data asset for construction sites: notification position, worker count,
 * construction positions, sprite sets and particle effects.
 */
using UnityEngine;

namespace Assets.Scripts.Settings
{
    public class ConstructionSettings : ScriptableObjectGUID
    {
        public Vector3 NotificationPosition;

        public byte ConstructionWorkerCount;

        public Vector2[] ConstructionPositions;

        public SpriteSet[] Sprites;

        public OccupantParticleEffectSetting[] ParticleEffects;
    }
}
