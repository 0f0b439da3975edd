/*
 * Runs status effects: each update removes every active effect whose cancellation rule has been
 * met, and the other methods add, reset, remove and query effects. An effect records the world
 * time, distance travelled and biome event at its start, and ShouldBeCancelled compares these with
 * the current world. Effects are looked up by their setting, and AddStatusEffect adds at most one
 * effect per setting. The query methods fold the active effects into a stat efficiency multiplier,
 * a summed heartbeat trend change and a force-obey flag.
 */
using System.Collections.Generic;
using UnityEngine;

public static class StatusEffectSystem
{
    public static void Init(World world)
    {
    }

    public static void Update(World world)
    {
        // Effects are collected first and removed after the loop, so ActiveEffects is not changed
        // while it is being enumerated.
        List<StatusEffect> canceledStatusEffects = new List<StatusEffect>();

        foreach (StatusEffect statusEffect in world.StatusEffects.ActiveEffects)
        {
            if (ShouldBeCancelled(world, statusEffect))
            {
                canceledStatusEffects.Add(statusEffect);
            }
        }

        foreach (var canceled in canceledStatusEffects)
        {
            world.StatusEffects.RemoveStatusEffect(canceled);
        }
    }

    /// <summary>
    /// Checks the enabled rules in a fixed order and returns at the first one that holds. Only the
    /// time rule has a side effect, which is scheduling its follow-up event.
    /// </summary>
    private static bool ShouldBeCancelled(World world, StatusEffect statusEffect)
    {
        StatusEffectSetting setting = statusEffect.Setting;

        // time based cancellation
        if (setting.Time.Enabled)
        {
            // Duration in world seconds. For example, 2 days at 600 seconds per day gives 1200,
            // compared with the time elapsed since StartTime.
            float time = setting.Time.TimeInDays ? setting.Time.Days * Game.Settings.SecondsPerDay : setting.Time.Seconds;
            if (world.Time.Time - statusEffect.StartTime > time)
            {
                if (setting.Time.TriggerEventAfter)
                {
                    GlobalEventSystem.ScheduleEvent(world, setting.Time.Event);
                }
                return true;
            }
        }

        // Distance based cancellation
        if (setting.Distance.Enabled && world.WorldMap.DistanceTravelled - statusEffect.StartDistance > setting.Distance.TravelDistance)
        {
            // The effect ends once the distance travelled since its start exceeds TravelDistance.
            return true;
        }

        // Cancelled by animal stat
        if (setting.CanceledByAnimalStats.Enabled)
        {
            // A single valid condition is enough to cancel.
            foreach (var condition in setting.CanceledByAnimalStats.Conditions)
            {
                if (condition.IsValid(world))
                {
                    return true;
                }
            }
        }

        // Cancelled by effect
        if (setting.CanceledByEffects.Enabled)
        {
            foreach (var statusEffectSetting in setting.CanceledByEffects.Effects)
            {
                if (world.StatusEffects.GetStatusEffect(statusEffectSetting) != null) // if a status effect is contained, cancel this status effect
                {
                    return true;
                }    
            }
        }

        // cancelled by movement
        if (setting.CanceledByMovement.Enabled && setting.CanceledByMovement.MovementStates.Contains(world.Animal.MovementState))
        {
            return true;
        }

        // cancelled by leaving event
        if (setting.CanceledByExitEvent.Enabled && (WorldMapSystem.IsOnbuInsideEvent(world, world.WorldMap.CurrentTile) is false || world.BiomeTrack.CurrentBiomeEvent.ID != statusEffect.StartEvent))
        {
            // Cancels when the current tile is no longer inside an event, or when the current
            // biome event differs from the one recorded at the start.
            return true;
        }

        return false;
    }

    public static void AddStatusEffect(World world, StatusEffectSetting effectSetting)
    {
        if (world.StatusEffects.GetStatusEffect(effectSetting) != null) // we do not add a status effect which is already contained
        {
            return;
        }

        // These start values are the reference points for the time, distance and exit-event rules
        // in ShouldBeCancelled.
        StatusEffect statusEffect = new StatusEffect
        {
            Amount = 1,
            StartTime = world.Time.Time,
            Setting = effectSetting,
            StartDistance = world.WorldMap.DistanceTravelled,
            StartEvent = BiomeSystem.GetCurrentBiomeEventId(world)
        };

        world.StatusEffects.AddStatusEffect(statusEffect);
    }

    public static void RemoveStatusEffect(World world, StatusEffectSetting effectSetting)
    {
        StatusEffect statusEffect = world.StatusEffects.GetStatusEffect(effectSetting);

        if (statusEffect != null)
        {
            world.StatusEffects.RemoveStatusEffect(statusEffect);
        }
    }

    /// <summary>
    /// Multiplies every matching change across all active effects. Two effects with 0.5 and 0.8
    /// give 0.4, and no match gives 1.
    /// </summary>
    public static float GetEfficiencyModifier(World world, short animalStat)
    {
        float efficiency = 1f;

        foreach (StatusEffect statusEffect in world.StatusEffects.ActiveEffects)
        {
            if (statusEffect.Setting.ChangeAnimalStatEfficiency.Enabled)
            {
                foreach (AnimalStatEfficiencyChange effectChange in statusEffect.Setting.ChangeAnimalStatEfficiency.EfficiencyChanges)
                {
                    
                    if (effectChange.Status.ID == animalStat)
                    {
                        efficiency *= effectChange.EfficiencyMultiplier;
                    }
                }
            }
        }

        return efficiency;
    }

    /// <summary>
    /// Adds up the deltas of all effects that change the trend; with none, the result is 0.
    /// </summary>
    public static float GetHeartbeatTrendChange(World world)
    {
        float heartbeatTrendChange = 0;
        foreach (StatusEffect statusEffect in world.StatusEffects.ActiveEffects)
        {
            if (statusEffect.Setting.ChangeHeartbeatTrend.Enabled)
            {
                heartbeatTrendChange += statusEffect.Setting.ChangeHeartbeatTrend.HeartbeatTrendTargetDelta;   
            }
        }

        return heartbeatTrendChange;
    }

    public static bool GetForceObey(World world)
    {
        foreach (StatusEffect statusEffect in world.StatusEffects.ActiveEffects)
        {
            if (statusEffect.Setting.AnimalBehaviourChange.Enabled && statusEffect.Setting.AnimalBehaviourChange.ForceObey)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Needs an active effect for this setting, since the result is used without a null check.
    /// Restarts its time, distance and event reference points, so cancellation is measured from
    /// now.
    /// </summary>
    internal static void AdaptStatusEffect(World world, StatusEffectSetting effectSetting)
    {
        StatusEffect statusEffect = world.StatusEffects.GetStatusEffect(effectSetting);

        // Resetting all variables but the amount on the status effect
        statusEffect.StartTime = world.Time.Time;
        statusEffect.Setting = effectSetting;
        statusEffect.StartDistance = world.WorldMap.DistanceTravelled;
        statusEffect.StartEvent = BiomeSystem.GetCurrentBiomeEventId(world);

    }

    public static bool HasStatusEffect(World world, StatusEffectSetting effectSetting)
    {
        return world.StatusEffects.GetStatusEffect(effectSetting) != null;
    }
}
