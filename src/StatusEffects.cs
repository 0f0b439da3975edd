/*
 * Holds the list of status effects currently active and writes and reads it in a binary save
 * format. PreLoadInit must create the list before Load, AddStatusEffect or the lookups are used.
 * Load translates stored setting and event indices through a SettingsIndexLookup, then builds
 * StatusEffect objects against Game.Settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[Serializable]
public class StatusEffects
{
    public List<StatusEffect> ActiveEffects;
    
    public void Save(BinaryWriter writer)
    {
        writer.Write(ActiveEffects.Count);

        foreach (var effect in ActiveEffects)
        {
            writer.Write(effect.Setting.ID);
            writer.Write(effect.StartTime);
            writer.Write(effect.Amount);
            writer.Write(effect.StartDistance);
            writer.Write(effect.StartEvent);
        }
    }
    
    /// <summary>
    /// Every record is read in full even when its setting no longer maps to an index, which keeps
    /// the stream aligned; records whose mapped ID is negative are dropped.
    /// </summary>
    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        var count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            var ID = indexLookup.StatusEffectSettings.GetNewIndex(reader.ReadInt16());
            double startTime = 0f;
            // Saves before version 103 stored the start time as a float rather than a double.
            if (version < 103) // conversion to double 
                startTime = reader.ReadSingle();
            if (version >= 103)
                startTime = reader.ReadDouble();
            var amount = reader.ReadInt32();
            float startDist = reader.ReadSingle();
            var startEvent = indexLookup.BiomeEventSettings.GetNewIndex(reader.ReadInt16());
            if(ID>=0)
                ActiveEffects.Add(new StatusEffect()
                {
                    Setting = Game.Settings.StatusEffectSettings[ID], StartTime = startTime, Amount = amount, StartDistance = startDist, StartEvent = startEvent
                });
        }
    }
    
    public void PreLoadInit()
    {
        ActiveEffects = new List<StatusEffect>();
    }

    /// <summary>
    /// Returns the first active effect using this setting, or null when none is active.
    /// </summary>
    public StatusEffect GetStatusEffect(StatusEffectSetting effectSetting)
    {
        return ActiveEffects.FirstOrDefault(e => e.Setting == effectSetting);
    }
    
    /// <summary>
    /// Skips only this exact instance; a different object with the same setting is still added.
    /// </summary>
    public void AddStatusEffect(StatusEffect effect)
    {
        if(ActiveEffects.Any(i => ReferenceEquals(i, effect)))
            return;

        ActiveEffects.Add(effect);
    }
    
    /// <summary>
    /// A null effect is ignored.
    /// </summary>
    public void RemoveStatusEffect(StatusEffect effect)
    {
        if(effect!=null)
            ActiveEffects.Remove(effect);
    }
    
}

[Serializable]
public class StatusEffect
{
    public StatusEffectSetting Setting;
    public double StartTime;
    public float StartDistance;
    public short StartEvent;
    public int Amount;
}
