using System;
using UnityEngine;

/// <summary>
/// Scatters the natural occupants of a new level (trees, stones, bushes): Count of each entry on
/// free fields of its region.
/// </summary>
[CreateAssetMenu(fileName = "Spawn Level Generator", menuName = "Level/Spawn Level Generator")]
public class SpawnLevelGenerator : ScriptableObject
{
    [Serializable]
    public class SpawnEntry
    {
        public OccupantSettings Occupant;
        public int Count;
        public AnimalRegionType Region;
    }

    public SpawnEntry[] Spawns = new SpawnEntry[0];
}
