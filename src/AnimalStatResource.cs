using System;
using System.Collections.Generic;

/// <summary>
/// A supply of one creature stat that a biome event offers, e.g. food to graze on; the creature
/// takes ConsumationPerSecond while it is inside the event, until AvailableResource is used up.
/// </summary>
[Serializable]
public class AnimalStatResource
{
    public AnimalStatSetting Status;
    public float AvailableResource = 1f;
    public float ConsumationPerSecond = 0.01f;
    /// <summary>
    /// Up to this stat value the creature uses the supply by itself.
    /// </summary>
    public float MaxAutoConsumation = 0.5f;
}

/// <summary>
/// The stat supplies of a biome event, offered while the creature is in one of ConditionStates
/// (any state when the list is empty). EventOnConsumation runs once NeededConsumationForTrigger of
/// the supply is used.
/// </summary>
[Serializable]
public struct AnimalStatResources
{
    public bool Enabled;
    public List<AnimalMovementState> ConditionStates;
    public AnimalStatResource[] StatResources;
    public float NeededConsumationForTrigger;
    public GlobalEventSetting EventOnConsumation;
}
