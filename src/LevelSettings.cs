/*
 * Level definition asset holding ground and spawn generators, a start position, starting
 * resources, occupants and workers, and optional start events; Validate checks only the start
 * event list.
 */
using System.Linq;
using UnityEngine;

public class LevelSettings : ScriptableObject
{
    public GroundLevelGenerator          GroundGen;
    public Texture2D                     GroundBlocked;
    public SpawnLevelGenerator           SpawnGen;
    public GridPosition                  StartPosition;

    public System.Collections.Generic.List<StartResource> StartResources;
    public System.Collections.Generic.List<StartOccupant> StartOccupants;

    public WorkerSetting        StartWorker;
    public int                  StartWorkerCount;
    public Gradient             StartWorkerSkinColors;

    public bool                 HasStartEvent;
    public BiomeEventSetting[]  PossibleStartEvents;

    public bool Validate(ref string message)
    {
        if (!HasStartEvent)
            return true;

        // With start events enabled, the array must exist, be non-empty and contain no null
        // entries; otherwise message names the field and false is returned.
        if(PossibleStartEvents == null || 
           PossibleStartEvents.Length == 0 ||
           PossibleStartEvents.Any(m => m == null))
        {
            message = $"{nameof(PossibleStartEvents)} required";
            return false;
        }

        return true;
    }
}
