/// <summary>
/// One grid cell. Lives in World.Fields (native, column-major). All ids are None (0) when empty.
/// </summary>
public struct Field
{
    /// <summary>Index into Game.Settings.Fields.</summary>
    public byte Type;
    /// <summary>Part of the walkable/buildable ground (false outside the creature's back).</summary>
    public bool Enabled;
    /// <summary>Enabled but not buildable.</summary>
    public bool Blocked;
    /// <summary>Set when the ground look has to be refreshed.</summary>
    public bool Dirty;
    public FieldOccupantID OccupantID;
    public FieldOccupantID ConstructionSiteID;
    public FieldOccupantID PlotID;
    /// <summary>Walking speed factor on the cell (1 normal, roads more).</summary>
    public float MovementSpeed;
    /// <summary>Number of poison sources covering the cell.</summary>
    public byte PoisonCount;
    /// <summary>Sum of the climate control changes covering the cell.</summary>
    public sbyte TemperatureChange;
}
