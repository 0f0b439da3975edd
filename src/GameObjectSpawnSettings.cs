using System;
using UnityEngine;

/// <summary>
/// An object placed on a biome's tile.
/// </summary>
[Serializable]
public class GameObjectSpawnSettings
{
    public GameObject Prefab;
}
