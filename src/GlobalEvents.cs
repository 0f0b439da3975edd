using System.Collections.Generic;
using System.IO;

/// <summary>
/// The events running in a world (started by GlobalEventSystem, removed when finished).
/// </summary>
public class GlobalEvents
{
    public List<GlobalEventData> ActiveEvents = new List<GlobalEventData>();

    public void Save(BinaryWriter writer)
    {
        writer.Write(ActiveEvents.Count);
        foreach (var data in ActiveEvents)
            data.Save(writer);
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        ActiveEvents = new List<GlobalEventData>();
        var count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
            ActiveEvents.Add(GlobalEventData.Load(reader, version, indexLookup));
    }
}
