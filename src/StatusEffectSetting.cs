/*
 * Serialized configuration asset for one status effect. It holds display text and icon, optional
 * changes to temperature, humidity, productivity, poison and animal values, a time or distance
 * duration, and the conditions that cancel the effect. Each nested group carries its own Enabled
 * flag next to its values. The only behaviour in the file is AmountCancelSetting.IsValid, which
 * compares an effect's Amount against a configured value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectSetting : ScriptableObjectGUID
{
    // General
    public TranslationTerm Name;
    public TranslationTerm Description;
    public Sprite Icon;

    // Simulation Values
    public ChangeTemperatureSetting ChangeTemperature;
    public ChangeHumiditySetting ChangeHumidity;
    public ChangeProductivtySetting ChangeProductivity;
    public PoisonChangeSetting ChangePoison;
    
    // Animal Values
    public AnimalStatChangeSetting ChangeAnimalStats;
    public AnimalStatEfficiencyChangeSetting ChangeAnimalStatEfficiency;
    public AnimalHeartbeatTrendTargetChangeSetting ChangeHeartbeatTrend;
    public AnimalBehaviourChangeSetting AnimalBehaviourChange;

    // Duration and End
    public TimeDurationSetting Time;
    public DistanceDurationSetting Distance;

    // Cancel
    public EffectsCancelSetting CanceledByEffects;
    public AnimalStatsCancelSetting CanceledByAnimalStats;
    public MovementCancelSetting CanceledByMovement;
    public CancelByEventExit CanceledByExitEvent;
    
    
    
    [Serializable]
    public struct ChangeTemperatureSetting
    {
        public bool Enabled;
        public bool Set;
        public TemperatureType FixedTemperature;
        /// <summary>
        /// Unity's Range attribute only limits Inspector editing to -4..4; values assigned from
        /// code are not clamped.
        /// </summary>
        [Range(-4, 4)] public int TemperatureChange;
    }
    
    [Serializable]
    public struct ChangeHumiditySetting
    {
        public bool Enabled;
        public bool Set;
        public HumidityType FixedHumidity;
        /// <summary>
        /// Same Inspector-only -4..4 limit as TemperatureChange.
        /// </summary>
        [Range(-4, 4)] public int HumidityChange;
    }
    
    [Serializable]
    public struct ChangeProductivtySetting
    {
        public bool Enabled;
        public float ProductivityChange;
    }
    
    /// <summary>
    /// Unlike the other groups this is a class, so assigning AnimalBehaviourChange to another
    /// variable shares one instance rather than copying the flags.
    /// </summary>
    [Serializable]
    public class AnimalBehaviourChangeSetting
    {
        public bool Enabled;
        public bool ForceObey;
    }
    
    // Poison
    

    [Serializable]
    public struct PoisonChangeSetting
    {
        public bool Enabled;
        public bool Set;
        public PoisonType FixedPoison;
        /// <summary>
        /// Same Inspector-only -4..4 limit as the temperature and humidity changes.
        /// </summary>
        [Range(-4, 4)] public int PoisonChange;
    }
    
    [Serializable]
    public struct AnimalStatChangeSetting
    {
        public bool Enabled;
        /// <summary>
        /// Copying this struct copies only the list reference, so both copies share and mutate the
        /// same StatChanges list.
        /// </summary>
        public List<AnimalStatChange> StatChanges;
    }
    
    [Serializable] 
    public struct AnimalStatEfficiencyChangeSetting
    {
        public bool Enabled;
        public List<AnimalStatEfficiencyChange> EfficiencyChanges;
    }
    
    [Serializable] 
    public struct AnimalHeartbeatTrendTargetChangeSetting
    {
        public bool Enabled;
        public float HeartbeatTrendTargetDelta;
    }
    
    [Serializable]
    public struct TimeDurationSetting
    {
        public bool Enabled;
        public bool TimeInDays;
        public float Seconds;
        /// <summary>
        /// Both Seconds and Days are stored side by side; TimeInDays is the flag kept next to them.
        /// </summary>
        public float Days;

        public bool TriggerEventAfter;
        public GlobalEventSetting Event;
    }
    
    [Serializable]
    public struct DistanceDurationSetting
    {
        public bool Enabled;
        public float TravelDistance;
    }
    
    [Serializable]
    public struct EffectsCancelSetting
    {
        public bool Enabled;
        /// <summary>
        /// Copies of this struct share the same Effects list instance.
        /// </summary>
        public List<StatusEffectSetting> Effects;
    }
    
    [Serializable]
    public struct AnimalStatsCancelSetting
    {
        public bool Enabled;
        public List<AnimalStatCondition> Conditions;
    }
    

    [Serializable]
    public struct MovementCancelSetting
    {
        public bool Enabled;
        public List<AnimalMovementState> MovementStates;
    }
    
    [Serializable]
    public struct AmountCancelSetting
    {
        public bool Enabled;
        
        public ENumberComparisonType ComparisonType;
        public int Value;

        /// <summary>
        /// IsValid does not read Enabled itself.
        /// </summary>
        public bool IsValid(StatusEffect effect)
        {
            // The effect's Amount is the left operand and Value the right, so with
            // EqualOrGreaterThan and Value 3 the call asks whether Amount is at least 3.
            return ConditionHelper.Compare(effect.Amount, ComparisonType, Value);
        }
    }
    
    [Serializable]
    public struct ParasiteSetting
    {
        public bool Enabled;
        public int StartAmount;
    }
    
    [Serializable] public struct CancelByEventExit { public bool Enabled; }
}
