/*
 * Byte enum of occupant kinds with None at 0, an enum of Onbu body locations, and a struct holding
 * a plant duration.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

public enum OccupantType : byte
{
    None,
    Plant,
    Building,
    ResourceStack,
    Parasite
}

[Serializable]
public enum OnbuBodypartLocation
{
    NoseTip,
    Head,
    Tail
}

[Serializable]
public struct PlantPlantableSettings
{
    public float PlantDuration;
}
