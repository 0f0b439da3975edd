using System;
using UnityEngine;

/// <summary>
/// Anything that can be selected or hovered: an occupant or a worker. Packed into a colour for
/// picking (r, g: the id, b: the type).
/// </summary>
[Serializable]
public struct EntityID : IEquatable<EntityID>
{
    public static readonly EntityID None = default;

    public ushort ID;
    public EntityType Type;

    public EntityID(ushort id, EntityType type)
    {
        ID = id;
        Type = type;
    }

    public static EntityID FromColor(Color color)
    {
        var r = (ushort) Mathf.RoundToInt(color.r * 255f);
        var g = (ushort) Mathf.RoundToInt(color.g * 255f);
        var b = (byte) Mathf.RoundToInt(color.b * 255f);
        var id = (ushort) (r | (g << 8));
        if (id == 0 || b == 0 || b > (byte) EntityType.Worker)
            return None;
        return new EntityID(id, (EntityType) b);
    }

    public Color32 ToColor()
    {
        return new Color32((byte) ID, (byte) (ID >> 8), (byte) Type, 255);
    }

    public static bool operator ==(EntityID a, EntityID b) => a.ID == b.ID && a.Type == b.Type;
    public static bool operator !=(EntityID a, EntityID b) => !(a == b);

    public bool Equals(EntityID other) => this == other;
    public override bool Equals(object obj) => obj is EntityID other && this == other;
    public override int GetHashCode() => ID | ((int) Type << 16);
    public override string ToString() => $"{Type}:{ID}";
}
