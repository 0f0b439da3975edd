using System;
using UnityEngine;

/// <summary>
/// An effect played with a frame of a worker animation, such as a step sound or a puff of dust.
/// </summary>
[Serializable]
public class WorkerEffect
{
    public SoundEffectSetting SoundEffect;
    public GameObject ParticlePrefab;
    public Vector3 Offset;
}
