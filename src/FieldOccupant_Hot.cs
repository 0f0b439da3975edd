using UnityEngine;

/// <summary>
/// The often-read part of an occupant (render, filters). Lives in native memory next to its
/// FieldOccupant_Cold at the same index, so it holds no managed references: the settings are
/// kept as their index in Game.Settings.OccupantSettings.
/// </summary>
public struct FieldOccupant_Hot
{
    public FieldOccupantID ID;
    public GridPosition Position;
    public ushort SettingsId;
    public ushort SpriteDataIndex;
    public int Seed;
    public FieldOccupantState State;
    public OccupantType Type;
    public bool Disabled;
    public bool ShowOutline;
    public Color32 OutlineColor;
    public float Scale;
    public SpriteCondition SpriteState;
    public byte RoadIndex;
    public ushort Variant;

    public OccupantSettings Settings => Game.Settings.OccupantSettings[SettingsId];

    public bool HasFunction(BuildingFunction function)
    {
        return Type == OccupantType.Building && Settings.Building.HasFunction(function);
    }

    public bool HasFunction(PlantFunction function)
    {
        return Type == OccupantType.Plant && Settings.Plant.HasFunction(function);
    }
}
