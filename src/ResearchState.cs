using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Research of a world (World.Research): what is unlocked (by research ID), what is being
/// researched and queued, the knowledge to pay with, and which newly unlocked buildings the
/// player has not looked at yet. ResearchSystem advances and completes it.
/// </summary>
public class ResearchState
{
    public bool[] Unlocked = Array.Empty<bool>();
    public ResearchSetting CurrentResearch;
    /// <summary>The knowledge cost of CurrentResearch has been paid and work on it runs.</summary>
    public bool CurrentResearchStarted;
    /// <summary>Seconds of research done on CurrentResearch.</summary>
    public float ResearchProgress;
    /// <summary>Research per second, 1 is normal speed.</summary>
    public float ResearchSpeed = 1f;
    public List<ResearchSetting> FutureResearch = new List<ResearchSetting>();
    public int KnowledgeAmount;
    public bool ShouldShowPopup;

    /// <summary>Occupant settings IDs unlocked by research that the player has not hovered yet.</summary>
    private readonly HashSet<short> _notHovered = new HashSet<short>();

    public float ResearchPercentage => CurrentResearch != null && CurrentResearch.GetDuration() > 0f
        ? Mathf.Clamp01(ResearchProgress / CurrentResearch.GetDuration())
        : 0f;

    public void Init(World world)
    {
        Unlocked = new bool[Game.Settings.ResearchSettings.Length];
        CurrentResearch = null;
        CurrentResearchStarted = false;
        ResearchProgress = 0f;
        FutureResearch.Clear();
        KnowledgeAmount = 0;
        _notHovered.Clear();
    }

    public bool IsUnlocked(ResearchSetting research)
    {
        return research == null || (research.ID >= 0 && research.ID < Unlocked.Length && Unlocked[research.ID]);
    }

    /// <summary>
    /// A building or plant is available when no research unlocks it, or one that does is done.
    /// </summary>
    public bool IsUnlocked(OccupantSettings occupant)
    {
        bool lockedByResearch = false;
        foreach (var research in Game.Settings.ResearchSettings)
        {
            if (Array.IndexOf(research.UnlockedOccupants, occupant) < 0)
                continue;
            if (IsUnlocked(research))
                return true;
            lockedByResearch = true;
        }

        return !lockedByResearch;
    }

    public bool GetOccupantResearchSetting(OccupantSettings occupant, out ResearchSetting research)
    {
        research = Array.Find(Game.Settings.ResearchSettings, r => Array.IndexOf(r.UnlockedOccupants, occupant) >= 0);
        return research != null;
    }

    /// <summary>
    /// Not researched, not running, and every required research is done.
    /// </summary>
    public bool IsReadyToBeResearched(ResearchSetting research)
    {
        if (research == null || IsUnlocked(research) || research == CurrentResearch)
            return false;
        return !IsResearchRestricted(research);
    }

    /// <summary>
    /// Out of reach for now: some required research is not done yet.
    /// </summary>
    public bool IsResearchRestricted(ResearchSetting research)
    {
        foreach (var required in research.RequiredResearch)
        {
            if (!IsUnlocked(required))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Sets a research as done (or not); newly unlocked occupants count as not hovered yet.
    /// </summary>
    public void ToggleResearch(short id, bool unlocked)
    {
        if (id < 0 || id >= Unlocked.Length || Unlocked[id] == unlocked)
            return;
        Unlocked[id] = unlocked;
        foreach (var occupant in Game.Settings.ResearchSettings[id].UnlockedOccupants)
        {
            if (occupant == null)
                continue;
            if (unlocked)
                _notHovered.Add(occupant.ID);
            else
                _notHovered.Remove(occupant.ID);
        }
    }

    public bool IsHovered(OccupantSettings occupant)
    {
        return !_notHovered.Contains(occupant.ID);
    }

    public void SetHoveredStatus(OccupantSettings occupant, bool hovered)
    {
        if (hovered)
            _notHovered.Remove(occupant.ID);
        else
            _notHovered.Add(occupant.ID);
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(Unlocked.Length);
        foreach (var unlocked in Unlocked)
            writer.Write(unlocked);
        writer.Write(CurrentResearch != null ? CurrentResearch.ID : (short) -1);
        writer.Write(CurrentResearchStarted);
        writer.Write(ResearchProgress);
        writer.Write(ResearchSpeed);
        writer.Write(FutureResearch.Count);
        foreach (var research in FutureResearch)
            writer.Write(research.ID);
        writer.Write(KnowledgeAmount);
        writer.Write(ShouldShowPopup);
        writer.Write(_notHovered.Count);
        foreach (var id in _notHovered)
            writer.Write(id);
    }

    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        var settings = Game.Settings;
        Init(null);
        var count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            var unlocked = reader.ReadBoolean();
            var index = indexLookup.ResearchSettings.GetNewIndex(i);
            if (index >= 0)
                Unlocked[index] = unlocked;
        }

        CurrentResearch = indexLookup.ResearchSettings.GetSetting(reader.ReadInt16());
        CurrentResearchStarted = reader.ReadBoolean();
        ResearchProgress = reader.ReadSingle();
        ResearchSpeed = reader.ReadSingle();
        var futureCount = reader.ReadInt32();
        for (int i = 0; i < futureCount; i++)
        {
            var research = indexLookup.ResearchSettings.GetSetting(reader.ReadInt16());
            if (research != null)
                FutureResearch.Add(research);
        }

        KnowledgeAmount = reader.ReadInt32();
        ShouldShowPopup = reader.ReadBoolean();
        var notHovered = reader.ReadInt32();
        for (int i = 0; i < notHovered; i++)
        {
            var index = indexLookup.OccupantSettings.GetNewIndex(reader.ReadInt16());
            if (index >= 0)
                _notHovered.Add(settings.OccupantSettings[index].ID);
        }
    }
}
