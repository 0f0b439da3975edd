using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Tutorial progress of a world (World.Tutorial): whether the player wants it, which tutorials
/// are shown (CurrentActiveTutorials, by tutorial ID) and which are done (TutorialClearStatus:
/// true completed; a failed tutorial is closed without being completed).
/// </summary>
public class TutorialState
{
    public bool TutorialEnabled;
    public bool TutorialDecided;
    public bool[] TutorialClearStatus = Array.Empty<bool>();
    public List<short> CurrentActiveTutorials = new List<short>();
    private bool[] _closed = Array.Empty<bool>();

    public void Init(World world, bool hasTutorial)
    {
        var count = Game.Settings.TutorialSettings.Length;
        TutorialClearStatus = new bool[count];
        _closed = new bool[count];
        CurrentActiveTutorials.Clear();
        // With a tutorial the start slides (TutorialDisplay) turn it on and decide it.
        TutorialEnabled = false;
        TutorialDecided = !hasTutorial;
    }

    /// <summary>
    /// True once for a tutorial that is neither shown nor done and whose requirements are all met;
    /// it then counts as shown.
    /// </summary>
    public bool ShowTutorial(World world, TutorialSetting setting)
    {
        var id = setting.ID;
        if (id < 0 || id >= TutorialClearStatus.Length || _closed[id] || CurrentActiveTutorials.Contains(id))
            return false;

        if (setting.Requirements != null)
        {
            foreach (var requirement in setting.Requirements)
            {
                if (requirement == null || !requirement.WasFulfilled(world))
                    return false;
            }
        }

        CurrentActiveTutorials.Add(id);
        return true;
    }

    /// <summary>
    /// True when every objective is met; the tutorial is then completed and closed.
    /// </summary>
    public bool IsTutorialCleared(World world, TutorialSetting setting)
    {
        var id = setting.ID;
        if (id < 0 || id >= TutorialClearStatus.Length)
            return false;
        if (TutorialClearStatus[id])
            return true;
        if (setting.Objectives != null)
        {
            foreach (var objective in setting.Objectives)
            {
                if (objective == null || !objective.WasFulfilled(world))
                    return false;
            }
        }

        TutorialClearStatus[id] = true;
        Close(id);
        return true;
    }

    /// <summary>
    /// True when an objective can no longer be met; the tutorial is then closed as failed.
    /// </summary>
    public bool IsTutorialFailed(World world, TutorialSetting setting)
    {
        var id = setting.ID;
        if (id < 0 || id >= TutorialClearStatus.Length || TutorialClearStatus[id])
            return false;
        if (setting.Objectives == null)
            return false;
        foreach (var objective in setting.Objectives)
        {
            if (objective != null && objective.WasFailed(world))
            {
                Close(id);
                return true;
            }
        }

        return false;
    }

    private void Close(short id)
    {
        _closed[id] = true;
        CurrentActiveTutorials.Remove(id);
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(TutorialEnabled);
        writer.Write(TutorialDecided);
        writer.Write(TutorialClearStatus.Length);
        for (int i = 0; i < TutorialClearStatus.Length; i++)
        {
            writer.Write(TutorialClearStatus[i]);
            writer.Write(_closed[i]);
        }
        writer.Write(CurrentActiveTutorials.Count);
        foreach (var id in CurrentActiveTutorials)
            writer.Write(id);
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        Init(null, false);
        TutorialEnabled = reader.ReadBoolean();
        TutorialDecided = reader.ReadBoolean();
        var count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            var cleared = reader.ReadBoolean();
            var closed = reader.ReadBoolean();
            var index = indexLookup.TutorialSettings.GetNewIndex(i);
            if (index < 0)
                continue;
            TutorialClearStatus[index] = cleared;
            _closed[index] = closed;
        }

        var active = reader.ReadInt32();
        for (int i = 0; i < active; i++)
        {
            var index = indexLookup.TutorialSettings.GetNewIndex(reader.ReadInt16());
            if (index >= 0)
                CurrentActiveTutorials.Add(index);
        }
    }
}
