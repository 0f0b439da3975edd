/*
 * Wraps a ushort occupant id in a value-compared struct that converts implicitly to the raw ushort
 * or to a type-tagged EntityID.
 */
using System;

/// <summary>
/// Id of a field occupant. 0 is None, so zeroed grid cells hold no occupant.
/// </summary>
[Serializable]
public struct FieldOccupantID : IEquatable<FieldOccupantID>
{
    public static readonly FieldOccupantID None = default;

    public ushort ID;

    public FieldOccupantID(ushort id)
    {
        ID = id;
    }

    /// <summary>
    /// Unlike the implicit EntityID conversion, this tags even id 0 as a FieldOccupant entity.
    /// </summary>
    public EntityID ToEntityID => new EntityID(ID, EntityType.FieldOccupant);

    public static implicit operator ushort(FieldOccupantID id) => id.ID;
    /// <summary>
    /// Id 0 becomes EntityID.None, not a FieldOccupant-tagged zero, so an empty cell's id reads as
    /// no entity at all.
    /// </summary>
    public static implicit operator EntityID(FieldOccupantID id) => id.ID == 0 ? EntityID.None : id.ToEntityID;
    public static bool operator ==(FieldOccupantID a, FieldOccupantID b) => a.ID == b.ID;
    public static bool operator !=(FieldOccupantID a, FieldOccupantID b) => a.ID != b.ID;

    public bool Equals(FieldOccupantID other) => ID == other.ID;
    public override bool Equals(object obj) => obj is FieldOccupantID other && other.ID == ID;
    public override int GetHashCode() => ID;
    public override string ToString() => ID.ToString();
}
