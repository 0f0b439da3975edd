/*
 * Wraps a resource index in a struct whose equality, hash and text all come from its single
 * ushort, and which converts implicitly to int for indexing.
 */
using System;

/// <summary>
/// Index of a resource in Game.Settings.Resources; also indexes World.ResourceSlots and
/// World.GlobalResources.
/// </summary>
[Serializable]
public struct ResourceID : IEquatable<ResourceID>
{
    public ushort ID;

    public ResourceID(int id)
    {
        // The cast keeps only the low 16 bits, so 70000 becomes 4464.
        ID = (ushort) id;
    }

    public ResourceSetting Setting => Game.Settings.Resources[ID];

    /// <summary>
    /// Lets a value index arrays without reading ID.
    /// </summary>
    public static implicit operator int(ResourceID id) => id.ID;
    public static bool operator ==(ResourceID a, ResourceID b) => a.ID == b.ID;
    public static bool operator !=(ResourceID a, ResourceID b) => a.ID != b.ID;

    public bool Equals(ResourceID other) => ID == other.ID;
    public override bool Equals(object obj) => obj is ResourceID other && other.ID == ID;
    public override int GetHashCode() => ID;
    public override string ToString() => ID.ToString();
}
