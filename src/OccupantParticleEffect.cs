using UnityEngine;

/// <summary>
/// Particle effect spawned on an occupant while its sprite state asks for it (smoke over a
/// workshop, sparks...). Position is the offset from the occupant's cell in world units.
/// </summary>
public class OccupantParticleEffect : MonoBehaviour
{
    public ParticleSystem System;
    /// <summary>
    /// Seconds the pool waits after despawning so running particles can fade out.
    /// </summary>
    public float DestroyDelay = 1f;

    public void Init(Vector2 position, FieldOccupant occupant)
    {
        var origin = occupant.Position.ToWorldPosition;
        transform.position = new Vector3(origin.x + position.x, origin.y, origin.z + position.y);
        System.Play(true);
    }
}
