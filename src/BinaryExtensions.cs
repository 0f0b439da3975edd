using System.IO;
using UnityEngine;

/// <summary>
/// Save-file reads and writes of engine values, grid positions and setting references. Each
/// Read matches the layout of its Write.
/// </summary>
public static class BinaryExtensions
{
    public static void Write(this BinaryWriter writer, GridPosition position)
    {
        writer.Write(position.X);
        writer.Write(position.Y);
    }

    public static GridPosition ReadGridPosition(this BinaryReader reader)
    {
        int x = reader.ReadInt32();
        int y = reader.ReadInt32();
        return new GridPosition(x, y);
    }

    public static void Write(this BinaryWriter writer, Color color)
    {
        writer.Write(color.r);
        writer.Write(color.g);
        writer.Write(color.b);
        writer.Write(color.a);
    }

    public static Color ReadColor(this BinaryReader reader)
    {
        float r = reader.ReadSingle();
        float g = reader.ReadSingle();
        float b = reader.ReadSingle();
        float a = reader.ReadSingle();
        return new Color(r, g, b, a);
    }

    public static void Write(this BinaryWriter writer, Vector2 vector)
    {
        writer.Write(vector.x);
        writer.Write(vector.y);
    }

    public static Vector2 ReadVector2(this BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        return new Vector2(x, y);
    }

    public static void Write(this BinaryWriter writer, Vector3 vector)
    {
        writer.Write(vector.x);
        writer.Write(vector.y);
        writer.Write(vector.z);
    }

    public static Vector3 ReadVector3(this BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public static void Write(this BinaryWriter writer, Quaternion rotation)
    {
        writer.Write(rotation.x);
        writer.Write(rotation.y);
        writer.Write(rotation.z);
        writer.Write(rotation.w);
    }

    public static Quaternion ReadQuaternion(this BinaryReader reader)
    {
        float x = reader.ReadSingle();
        float y = reader.ReadSingle();
        float z = reader.ReadSingle();
        float w = reader.ReadSingle();
        return new Quaternion(x, y, z, w);
    }

    /// <summary>
    /// Writes the setting's index in its Settings list (ID), or -1 for no setting. On load the
    /// index goes through the save's SettingsIndexLookup.
    /// </summary>
    public static void WriteSettingID(this BinaryWriter writer, ScriptableObjectGUID setting)
    {
        writer.Write(setting != null ? setting.ID : (short)-1);
    }

    /// <summary>
    /// Reads what WriteSettingID wrote; false when no setting was stored.
    /// </summary>
    public static bool ReadSettingID(this BinaryReader reader, out short settingIndex)
    {
        settingIndex = reader.ReadInt16();
        return settingIndex >= 0;
    }
}
