/*
 * Tracks one running global event: the settings entry it came from, its seed and start time, and
 * progress flags that other code sets as each enabled part of the event runs. HasFinished compares
 * those flags with the enabled sections of Config. Save writes only the type, ids, seed, time and
 * flags, and Load reads them back in the same order with version gates. PostLoad then looks Config
 * up again from Game.Settings by Type and SettingsId and regenerates Data from Seed, so neither
 * Config nor Data is stored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.HelperStructs;

[Serializable]
public class GlobalEventData
{
    /// <summary>
    /// Taken from world.Time.Time at creation; GetRuntime measures against it.
    /// </summary>
    public double StartTime;
    public int Seed;
    public EGlobalEventType Type;
    public int SettingsId;
    public EventConfiguration Config;
    public EventConfigurationData Data;
    /// <summary>
    /// HasFinished returns this flag once every section check passes, so an event never counts as
    /// finished before it is set, even with no sections enabled.
    /// </summary>
    public bool UpdatedOnce = false;
    public bool EarthQuakeTriggered = false;
    public bool WorkersSpawned = false;
    public bool NotificationShown = false;
    public bool PopupShown = false;
    public bool CameraMovementTriggered = false;
    public bool ResourceReceived = false;
    public bool ResourceRemoved = false;
    public bool OccupantsSpawned = false;
    public bool OccupantSpawnInitialized = false;
    public List<EventOccupantSpawnData> ReservedSpawns = new List<EventOccupantSpawnData>();
    public bool DecisionMade = false;
    public FieldOccupantID ScavengingBuildingId;

    /// <summary>
    /// Used by Load, which fills the fields and then calls PostLoad to rebuild Config and Data.
    /// </summary>
    public GlobalEventData()
    {
    }

    public GlobalEventData(World world, EGlobalEventType type, int settingsId, EventConfiguration config, int seed)
    {
        Type = type;
        SettingsId = settingsId;
        Config = config;
        StartTime = world.Time.Time;
        Seed = seed;
        // PostLoad calls GenerateData again with the saved seed instead of storing Data.
        Data = Config.GenerateData(seed);
    }

    public float GetRuntime(World world)
    {
        // World time since the event started, narrowed to float; for example, a start of 100.0 and
        // a current time of 112.5 gives 12.5.
        return (float)(world.Time.Time - StartTime);
    }

    public unsafe bool HasFinished(World world)
    {
        // Each enabled section keeps the event unfinished until its own flag is set.
        if (Config.EarthQuake.Enabled && !EarthQuakeTriggered)
            return false;
        if (Config.SpawnWorkers.Enabled && !WorkersSpawned)
            return false;
        if (Config.Decision.Enabled && !DecisionMade)
            return false;
        if (Config.ShowNotification.Enabled && !NotificationShown)
            return false;
        // The popup section needs both the popup and its camera movement to have happened.
        if (Config.ShowPopup.Enabled && (!PopupShown || !CameraMovementTriggered))
            return false;
        if (Config.ReceiveResources.Enabled && !ResourceReceived)
            return false;
        if (Config.LoseResources.Enabled && !ResourceRemoved)
            return false;
        if (Config.SpawnOccupants.Enabled && !OccupantsSpawned)
            return false;
        // A scavenging mission with a decision also stays unfinished while the building at
        // ScavengingBuildingId still carries this mission's settings id; if that occupant cannot
        // be found, this check does not block.
        if (Config.Decision.Enabled && Type == EGlobalEventType.ScavengingMission &&
            WorldUtil.GetFieldOccupant(world, ScavengingBuildingId, out var occupant) && occupant.Cold->ScavengingMissionId == SettingsId)
            return false;
        return UpdatedOnce;
    }

    public void Save(BinaryWriter writer)
    {
        // The write order differs from the field order, and Load must read in exactly this order;
        // Save always writes every field in the newest layout.
        writer.Write((byte) Type);
        writer.Write(Seed);
        writer.Write(StartTime);
        writer.Write(SettingsId);
        writer.Write(UpdatedOnce);
        writer.Write(EarthQuakeTriggered);
        writer.Write(WorkersSpawned);
        writer.Write(ResourceRemoved);
        writer.Write(OccupantsSpawned);
        writer.Write(OccupantSpawnInitialized);
        writer.Write(ReservedSpawns.Count);
        for (var i = 0; i < ReservedSpawns.Count; i++)
            ReservedSpawns[i].Save(writer);
        writer.Write(DecisionMade);
        // The building id is written as a ushort, and Load rebuilds it from a UInt16.
        writer.Write((ushort)ScavengingBuildingId);
        writer.Write(NotificationShown);
        writer.Write(ResourceReceived);
        writer.Write(PopupShown);
        writer.Write(CameraMovementTriggered);
    }

    public static GlobalEventData Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        var result = new GlobalEventData();
        result.Type = (EGlobalEventType) reader.ReadByte();
        result.Seed = reader.ReadInt32();
        double startTime = 0;
        // Saves before version 103 stored the start time as a float, and later ones as a double;
        // either way it ends up in the double field.
        if (version < 103)
            startTime = reader.ReadSingle();
        if (version >= 103)
            startTime = reader.ReadDouble();
        result.StartTime = startTime;
        result.SettingsId = reader.ReadInt32();
        result.UpdatedOnce = reader.ReadBoolean();
        result.EarthQuakeTriggered = reader.ReadBoolean();
        result.WorkersSpawned = reader.ReadBoolean();
        // These two flags exist only from version 88; older saves leave them false.
        if (version >= 88)
        {
            result.ResourceRemoved = reader.ReadBoolean();
            result.OccupantsSpawned = reader.ReadBoolean();
        }
        result.OccupantSpawnInitialized = reader.ReadBoolean();
        result.ReservedSpawns = new List<EventOccupantSpawnData>();
        var spawnCount = reader.ReadInt32();
        for (var i = 0; i < spawnCount; i++)
            result.ReservedSpawns.Add(EventOccupantSpawnData.Load(version, reader, indexLookup));
        result.DecisionMade = reader.ReadBoolean();
        result.ScavengingBuildingId = new FieldOccupantID(reader.ReadUInt16());
        result.NotificationShown = reader.ReadBoolean();
        result.ResourceReceived = reader.ReadBoolean();
        // PopupShown is read from version 95 and CameraMovementTriggered from version 109; older
        // saves keep them false.
        if (version >= 95)
            result.PopupShown = reader.ReadBoolean();
        if (version >= 109)
            result.CameraMovementTriggered = reader.ReadBoolean();
        // Must run last, because it needs Type, SettingsId and Seed to have been read.
        result.PostLoad();
        return result;
    }

    private void PostLoad()
    {
        // Each event type indexes a different settings list with SettingsId; decision outcomes
        // share the EventSettings list with plain global events.
        switch (Type)
        {
            case EGlobalEventType.BiomeEvent:
                var biomeSetting = Game.Settings.BiomeEventSettings[SettingsId];
                Config = biomeSetting.Event;
                break;
            case EGlobalEventType.GlobalEvent:
                var eventSetting = Game.Settings.EventSettings[SettingsId];
                Config = eventSetting.Configuration;
                break;
            case EGlobalEventType.AnimalMission:
                var animalMission = Game.Settings.AnimalMissions[SettingsId];
                Config = animalMission.Outcome;
                break;
            case EGlobalEventType.ScavengingMission:
                var scavengingMission = Game.Settings.ScavengingMissions[SettingsId];
                Config = scavengingMission.Outcome;
                break;
            case EGlobalEventType.ScavengingMissionDecisionOutcome:
                var outcomeSetting = Game.Settings.EventSettings[SettingsId];
                Config = outcomeSetting.Configuration;
                break;
        }
        // Regenerated from the saved seed, because Data is never written to the save.
        Data = Config.GenerateData(Seed);
    }
}

/// <summary>
/// One occupant spawn that an event has reserved, with its delay, position, seed and
/// particle-effect progress.
/// </summary>
[Serializable]
public class EventOccupantSpawnData
{
    public OccupantSettings Settings;
    public GridPosition SpawnPosition;
    public float SpawnDelay;
    public bool HasParticleEffect;
    public float ParticleEffectDuration;
    public bool ParticleEffectSpawned;
    public ushort Seed;
    /// <summary>
    /// Save does not write this reference or ParticleEffectSpawnedAfterLoad, so after Load they
    /// start as null and false.
    /// </summary>
    public GameObject ActiveParticleEffect;
    public bool ParticleEffectSpawnedAfterLoad;
    
    public EventOccupantSpawnData()
    {
    }

    public void Save(BinaryWriter writer)
    {
        // Load reads this back as a 16-bit value and maps it through the index lookup to the
        // settings object.
        writer.Write(Settings.ID);
        writer.Write(SpawnDelay);
        writer.Write(HasParticleEffect);
        writer.Write(ParticleEffectDuration);
        writer.Write(ParticleEffectSpawned);
        writer.Write(SpawnPosition);
        writer.Write(Seed);
    }

    public static EventOccupantSpawnData Load(uint version, BinaryReader reader, SettingsIndexLookup indexLookup)
    {
        // The reads follow the exact field order of Save; the version argument does not change the
        // layout here.
        return new EventOccupantSpawnData()
        {
            Settings = indexLookup.OccupantSettings.GetSetting(reader.ReadInt16()),
            SpawnDelay = reader.ReadSingle(),
            HasParticleEffect = reader.ReadBoolean(),
            ParticleEffectDuration = reader.ReadSingle(),
            ParticleEffectSpawned = reader.ReadBoolean(),
            SpawnPosition = reader.ReadGridPosition(),
            Seed = reader.ReadUInt16()
        };
    }
}
