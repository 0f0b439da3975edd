using System;
using UnityEngine;

/// <summary>
/// Objects placed on a biome's tile, Count of them within Radius around the tile's centre.
/// </summary>
[Serializable]
public class GameObjectSpawnSettings
{
    public GameObject Prefab;
    public RangeInt Count;
    public float Radius = 1f;
    public Range Scale;
}
