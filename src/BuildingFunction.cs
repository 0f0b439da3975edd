using System;

/// <summary>
/// What a building does; a building can combine several functions.
/// </summary>
[Flags]
public enum BuildingFunction : uint
{
    None = 0,
    Housing = 1 << 0,
    Production = 1 << 1,
    Storage = 1 << 2,
    Collection = 1 << 3,
    Plantation = 1 << 4,
    Research = 1 << 5,
    Scavenging = 1 << 6,
    AnimalMissionGiver = 1 << 7,
    Service = 1 << 8,
    Scout = 1 << 9,
    Gathering = 1 << 10,
    Mining = 1 << 11,
    ClimateControl = 1 << 12,
    Infectable = 1 << 13,
    WorkerManagement = 1 << 14,
    Road = 1 << 15,
    HornTower = 1 << 16
}

public static class BuildingFunctionExtension
{
    /// <summary>True when every flag of function is set.</summary>
    public static bool Has(this BuildingFunction functions, BuildingFunction function)
    {
        return (functions & function) == function;
    }
}
