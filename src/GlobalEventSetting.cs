/*
 * Defines a global event's configuration and turns it into concrete random numbers. A
 * GlobalEventSetting asset wraps one EventConfiguration, whose effect blocks each carry an Enabled
 * flag. GenerateData draws amounts for the enabled blocks from a seeded generator into an
 * EventConfigurationData. GetLocalizationParameters on that data turns the amounts into named text
 * parameters. The remaining types define single effects; some have a Validate check, and
 * AnimalStatChangeSetting has its own Apply step.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "Global Event Setting", menuName = "Global Events/Global Event Setting")]
public class GlobalEventSetting : ScriptableObjectGUID
{
    public EventConfiguration Configuration;
}

#region DecidableEvent
[Serializable]
public class DecidableEvent
{
    public bool Enabled;
    public TranslationTerm Title;
    public TranslationTerm Question;
    public Sprite Image;
    public bool Postponable = true;
    public float DecisionDuration = 30f;
    public List<EventDecision> Answers;
}
#endregion

#region EventConfiguration
[Serializable]
public struct EventConfiguration
{
    public DecidableEvent Decision;
    public ShowPopup ShowPopup;
    public ShowNotification ShowNotification;
    public EarthQuakeEffect EarthQuake;
    public ApplyStatusEffects ApplyStatusEffects;
    public RemoveStatusEffects RemoveStatusEffects;
    public SpawnWorkersEffect SpawnWorkers;
    public SpawnOccupantsEffect SpawnOccupants;
    public ChangeResource ReceiveResources; 
    public ChangeKnowledge ReceiveKnowledge;
    public AffectWorker AffectWorkers;
    public ChangeResource LoseResources;
    public ChangeKnowledge LoseKnowledge;
    public TriggerEvents TriggerEvents;
    public AnimalStatChanges AnimalStatChange;

    /// <summary>
    /// A given seed gives the same amounts only while the draws keep this order: knowledge gained,
    /// knowledge lost, the three worker counts, worker effect, then each resource gained and each
    /// resource lost. Adding, removing or reordering a draw shifts every later value for that seed.
    /// Amounts for disabled blocks stay 0, and their resource lists stay null.
    /// </summary>
    public EventConfigurationData GenerateData(int seed)
    {
        var r = new System.Random(seed);
        EventConfigurationData data = new EventConfigurationData();
        // Copying the struct keeps the configuration with the data, but its class-typed fields,
        // such as Decision, still refer to the same objects.
        data.Settings = this;

        if (this.ReceiveKnowledge.Enabled)
        {
            data.ReceivedKnowledgeAmount = this.ReceiveKnowledge.KnowledgeAmount.Random(r);
        }

        if (this.LoseKnowledge.Enabled)
        {
            data.LostKnowledgeAmount = this.LoseKnowledge.KnowledgeAmount.Random(r);
        }

        if (this.SpawnWorkers.Enabled)
        {
            data.HealthyWorkerSpawnAmount = this.SpawnWorkers.HealthyCount.Random(r);
            data.HungryWorkerSpawnAmount = this.SpawnWorkers.HungryCount.Random(r);
            data.PoisonedWorkerSpawnAmount = this.SpawnWorkers.PoisonedCount.Random(r);
        }

        if (this.AffectWorkers.Enabled)
        {
            data.WorkerAffectAmount = this.AffectWorkers.Amount.Random(r);
        }

        if(this.ReceiveResources.Enabled)
        {
            data.AddedResourceAmounts = new List<int>();
            foreach (var resAmount in this.ReceiveResources.Resources)
            {
                // Amounts are stored in the same order as Resources, so index i matches
                // Resources[i]; GetLocalizationParameters relies on that pairing.
                data.AddedResourceAmounts.Add(resAmount.GetAmount(r));
            }
        }

        if(this.LoseResources.Enabled)
        {
            data.LostResourceAmounts = new List<int>();
            foreach (var resAmount in this.LoseResources.Resources)
            {
                data.LostResourceAmounts.Add(resAmount.GetAmount(r));
            }
        }

        return data;
    }
}

[Serializable]
public struct EventConfigurationData
{
    public EventConfiguration Settings;
    public List<int> AddedResourceAmounts;
    public List<int> LostResourceAmounts;
    public int HealthyWorkerSpawnAmount;
    public int HungryWorkerSpawnAmount;
    public int PoisonedWorkerSpawnAmount;
    public int WorkerAffectAmount;
    public int ReceivedKnowledgeAmount;
    public int LostKnowledgeAmount;

    /// <summary>
    /// Builds keys such as ReceivedResourceAmount_0 and ReceivedResourceName_0 for each resource
    /// index, plus fixed keys for knowledge and worker counts. Any resource block enabled in
    /// Settings needs its amount list filled, as GenerateData does.
    /// </summary>
    public Dictionary<string, string> GetLocalizationParameters()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        
        if (this.Settings.ReceiveResources.Enabled)
        {
            for (int i = 0; i < AddedResourceAmounts.Count; i++)
            {
                var res = AddedResourceAmounts[i];
                var name = this.Settings.ReceiveResources.Resources[i].GetName();
                param.Add("ReceivedResourceAmount_" + i, res.ToString());
                param.Add("ReceivedResourceName_" + i, name);
            }
        }

        if (this.Settings.LoseResources.Enabled)
        {
            for (int i = 0; i < LostResourceAmounts.Count; i++)
            {
                var res = LostResourceAmounts[i];
                var name = this.Settings.LoseResources.Resources[i].GetName();
                param.Add("LostResourceAmount_" + i, res.ToString());
                param.Add("LostResourceName_" + i, name);
            }
        }

        if (this.Settings.ReceiveKnowledge.Enabled)
        {
            param.Add("ReceivedKnowledgeAmount", this.ReceivedKnowledgeAmount.ToString());
        }

        if (this.Settings.LoseKnowledge.Enabled)
        {
            param.Add("LostKnowledgeAmount", this.LostKnowledgeAmount.ToString());
        }

        if (this.Settings.SpawnWorkers.Enabled)
        {
            param.Add("HealthyWorkerSpawnAmount", this.HealthyWorkerSpawnAmount.ToString());
            param.Add("HungryWorkerSpawnAmount", this.HungryWorkerSpawnAmount.ToString());
            param.Add("PoisonedWorkerSpawnAmount", this.PoisonedWorkerSpawnAmount.ToString());
            // The total is the sum of the three counts: 2 healthy, 1 hungry and 0 poisoned gives
            // 3.
            param.Add("TotalWorkerSpawnAmount", (this.HealthyWorkerSpawnAmount + this.HungryWorkerSpawnAmount + PoisonedWorkerSpawnAmount).ToString());
        }

        if (this.Settings.AffectWorkers.Enabled)
        {
            // The key uses the effect's enum name, giving WorkerAffect_ followed by that name.
            param.Add("WorkerAffect_" + this.Settings.AffectWorkers.Effect.ToString(), this.WorkerAffectAmount.ToString());
        }

        return param;
    }
}
#endregion

#region EffectDefinitions

[Serializable]
public class AnimalStatChangeSetting
{
    public AnimalStatSetting Stat;
    public float ValueChange;
    public bool HasLimits;
    public float MaxValue = 1f;
    public float MinValue;

    /// <summary>
    /// With HasLimits, a change that would leave the range is skipped entirely, not clamped. At a
    /// stat of 0.8 with MaxValue 1, a change of +0.3 would reach 1.1, so nothing happens, while
    /// +0.1 is applied. ClampStat runs after every applied change.
    /// </summary>
    public void Apply(World world)
    {
        if (HasLimits)
        {
            var animalValue = AnimalSystem.GetStat(world, Stat);
            if (animalValue + ValueChange > MaxValue)
            {
                return;
            }

            if(animalValue + ValueChange < MinValue)
            {
                return;
            }
        }

        AnimalSystem.ChangeStat(world, Stat, ValueChange);
        AnimalSystem.ClampStat(world, Stat);

        // Health losses are also recorded as a positive amount with the current time, so a change
        // of -0.2 records 0.2.
        if(Stat.ID == AnimalSystem.Health && ValueChange < 0)
        {
            world.Statistics.HealthDamageStat.Add(-ValueChange, world.Time.Time);
        }
    }
}

[System.Serializable]
public struct ChangeResource
{
    public bool Enabled;
    public List<RandomResourceAmount> Resources;

    /// <summary>
    /// When enabled, at least one resource is required; a disabled block always passes.
    /// </summary>
    public bool Validate(WorkerSetting worker, ref string message)
    {
        if (Enabled)
        {
            if(Resources == null || Resources.Count <= 0)
            {
                message = "Resources required";
                return false;
            }
        }

        return true;
    }
}

[System.Serializable]
public class SpawnOccupantsEffect
{
    public bool Enabled;
    public float Delay;
    public float Duration = 10f;
    public OccupantSpawnSetting[] Occupants;

    /// <summary>
    /// Checks the Occupants field: when enabled, it must be non-null and non-empty, and a disabled
    /// effect always passes.
    /// </summary>
    public bool Validate(OccupantSpawnSetting[] occupants, ref string message)
    {
        if (Enabled)
        {
            if (Occupants == null || Occupants.Length == 0)
            {
                message = "Occupants required";
                return false;
            }
        }

        return true;
    }
}
#endregion
