using System.IO;

/// <summary>
/// One section of the world map grid (WorldMap.MapSections) with the biome it belongs to and the
/// event placed in it. IndexX/IndexY are saved as single bytes.
/// </summary>
public class MapSection
{
    public byte IndexX;
    public byte IndexY;
    public int Seed;
    /// <summary>PersistentGUID of the section's biome (biomes are not listed in Settings).</summary>
    public string BiomeGuid;
    public BiomeSetting Biome;
    /// <summary>Index into Game.Settings.BiomeEventSettings, -1 for none.</summary>
    public short EventIndex = -1;
    public bool Visited;

    public BiomeEventSetting Event => EventIndex >= 0 && EventIndex < Game.Settings.BiomeEventSettings.Length ? Game.Settings.BiomeEventSettings[EventIndex] : null;

    public void Save(BinaryWriter writer)
    {
        writer.Write(IndexX);
        writer.Write(IndexY);
        writer.Write(Seed);
        writer.Write(Biome != null && Biome.PersistentGUID != null ? Biome.PersistentGUID : BiomeGuid ?? string.Empty);
        writer.Write(EventIndex);
        writer.Write(Visited);
    }

    public static MapSection Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        var section = new MapSection
        {
            IndexX = reader.ReadByte(),
            IndexY = reader.ReadByte(),
            Seed = reader.ReadInt32(),
            BiomeGuid = reader.ReadString(),
        };
        var eventIndex = reader.ReadInt16();
        section.EventIndex = eventIndex < 0 ? (short) -1 : indexLookup.BiomeEventSettings.GetNewIndex(eventIndex);
        section.Visited = reader.ReadBoolean();
        return section;
    }
}
