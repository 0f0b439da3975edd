/*
 * Serializable plant configuration: flag helpers for plant functions and filter types, and one
 * settings struct per plant function (life cycle, collecting, reproduction, mining).
 * OccupantSettings.ValidatePlant calls the top-level structs' Validate when their flag is set,
 * while growth and lifespan are checked through the life cycle struct. Each Validate returns false
 * at the first problem and writes the reason into message.
 */
using System;
using System.Linq;
using Assets.Scripts;
using UnityEngine;
using Sirenix.OdinInspector;
using Utilities;

public static class PlantFunctionExtension
{
    /// <summary>
    /// True only when every bit of comparison is set in target. With target Collectable|Infectable,
    /// asking for Collectable is true, but asking for Collectable|LifeCycle is false. A zero
    /// comparison always returns true.
    /// </summary>
    public static bool Has(this PlantFunction target, PlantFunction comparison)
    {
        return (target & comparison) == comparison;
    }
}

public static class PlantFilterTypeExtension
{
    /// <summary>
    /// Same all-bits test for filter types.
    /// </summary>
    public static bool Has(this PlantFilterType target, PlantFilterType comparison)
    {
        return (target & comparison) == comparison;
    }
}

[Serializable]
public struct PlantLifeCycleSettings
{
    /// <summary>
    /// Odin's ShowIf hides the Growth, Lifespan and temperature fields in the inspector while their
    /// toggle is off; the data stays serialized.
    /// </summary>
    public bool                         HasGrowth;
    [ShowIf(nameof(HasGrowth))]
    [InlineTitle]
    public PlantGrowthSettings          Growth;
                                        
    [Space]                             
    public bool                         HasLifespan;
    [ShowIf(nameof(HasLifespan))]          
    [InlineTitle]
    public PlantLifespanSettings        Lifespan;

    [Space]
    public bool                         TemperatureDependent;

    [EnumArray(typeof(TemperatureType)), ShowIf(nameof(TemperatureDependent))]
    public PlantConditionType[]         PlantConditionAtTemperature;


    /// <summary>
    /// At least one of growth and lifespan is required, and having both is allowed only when the
    /// plant is temperature dependent; after that, each enabled part validates itself, growth
    /// first.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if(!HasGrowth && 
            !HasLifespan)
        {
            message = "Must have Growth, Lifespan or both";
            return false;
        }

        if(HasGrowth &&
            HasLifespan &&
            !TemperatureDependent)
        {
            message = "Can't have both grow and lifespan if it doesn't depend on temperature";
            return false;
        }

        if (HasGrowth &&
            !Growth.Validate(occupantSettings, ref message))
            return false;

        if (HasLifespan &&
            !Lifespan.Validate(occupantSettings, ref message))
            return false;


        return true;
    }
}

[Serializable]
public struct PlantGrowthSettings
{
    /// <summary>
    /// How often will this occupant be updated
    /// </summary>
    public WorkUpdateType          UpdateType;
    /// <summary>
    /// How long will this occupant grow untill it will grow into the next occupant
    /// </summary>
    public Range                   GrowthDuration;

    public Range                   SizeChange;

    public bool GrowIntoSpecificVariants;
    [ShowIf(nameof(GrowIntoSpecificVariants))]
    public VariantMapping[]        VariantMappings;

    public OccupantSettings        NextOccupant;

    public bool                    PlayParticleEffect;
    [ShowIf(nameof(PlayParticleEffect))]
    public GameObject              EffectPrefab;
    [ShowIf(nameof(PlayParticleEffect))]
    public float                   EffectDuration;



    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        // A missing NextOccupant passes; a set one must match Size exactly, so a 2x2 plant can't
        // grow into a 1x1 one.
        if (NextOccupant != null &&
            NextOccupant.Size != occupantSettings.Size)
        {
            message = "Growth->NextOccupant must have the same size";
            return false;
        }

        return true;
    }
}

[Serializable]
public struct PlantLifespanSettings
{
    public RangeInt                Lifespan;

    public bool                    PlayParticleEffectOnDecay;
    [ShowIf(nameof(PlayParticleEffectOnDecay))]
    public GameObject              EffectPrefab;
    [ShowIf(nameof(PlayParticleEffectOnDecay))]
    public float                   EffectDuration;

    /// <summary>
    /// Accepts every lifespan setting.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {


        return true;
    }
}

[Serializable]
public struct PlantCollectableSettings
{
    public RandomResourceAmount[]   Resources;
    public float                    CollectDuration;

    public bool                     PlayParticleEffectOnCollect;
    [ShowIf(nameof(PlayParticleEffectOnCollect))]
    public GameObject               EffectPrefab;
    [ShowIf(nameof(PlayParticleEffectOnCollect))]
    public float                    EffectDuration;
    
    public bool                     TriggerEventOnCollect;
    [ShowIf(nameof(TriggerEventOnCollect))]
    public GlobalEventSetting       Event;

    public AnimationType            CollectAnimationType;
    public PlantCollectableNextOccupantSettings[]   
                                    NextOccupants;

    /// <summary>
    /// Each resource amount must report Valid(). Each next occupant must be set and match this
    /// occupant's size, and its Employers may not contain null when the employer condition is on.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        foreach (var item in Resources)
        {
            if(!item.Valid())
            {
                message = "Collectable->Resources not valid";
                return false;
            }
        }

        foreach (var nextOccupant in NextOccupants)
        {
            // An empty Employers array passes even with the condition on.
            if(nextOccupant.HasEmployerCondition &&
                nextOccupant.Employers.Length > 0)
            {
                if(nextOccupant.Employers.Any(e => e == null))
                {
                    message = "Collectable->NextOccupants->Employers can't contain null";
                    return false;
                }
            }

            if(nextOccupant.Occupant == null)
            {
                message = "Collectable->NextOccupants->Occupant can't be null";
                return false;
            }

            if(nextOccupant.Occupant.Size != occupantSettings.Size)
            {
                message = "Collectable->NextOccupant->Occupant must have the same size";
                return false;
            }
        }

        return true;
    }
}

[Serializable]
public struct PlantReproducibleSettings
{
    public int                  Radius;             // in radius what space should be scanned to find resources for reproducing
    public OccupantSettings[]   OffspringVarations; // take the clone of another OrganismType if the source one is missing

    public bool                 PlayParticleEffect;
    [ShowIf(nameof(PlayParticleEffect))]
    public GameObject           EffectPrefab;
    [ShowIf(nameof(PlayParticleEffect))]
    public float                EffectDuration;

    public bool                 AdaptiveReproductionDuration;
    public bool                 SameOccupant;       // the offspring will take the same fertile organism type as
                                                    // the org itself
    public PlantFilterType      FilterType;         // same type or alternative off spring

    public bool                 IsPoisonPlant;      // has effect on animals
    /// <summary>
    /// ReproductionDuration, Baseline, ReproductionSpeedDecrease and MaxReproductionSpeedIncrease
    /// are plain data here; this struct does no computation with them.
    /// </summary>
    public Range                ReproductionDuration;

    [Tooltip("The amount of plants at which the reproduction rate starts decreasing")]
    public int                  Baseline;
    [Tooltip("The higher this is, the more the reproduction speed decreases with the amount of applicable plants")]
    public float                ReproductionSpeedDecrease;
    [Tooltip("The higher this is, the faster the reproduction speed returns to its default state")]
    public int                  MaxReproductionSpeedIncrease;

    /// <summary>
    /// Offspring variations must be present and free of nulls. Radius is rejected only when exactly
    /// 0, and that case alone also sets type to Warning; the other failures leave type as the
    /// caller passed it.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message, ref InfoMessageType? type)
    {
        if(OffspringVarations == null ||
            OffspringVarations.Length == 0)
        {
            message = "OffspringVarations required";
            return false;
        }

        if(OffspringVarations.Any(o => o == null))
        {
            message = "OffspringVariations can't be null";
            return false;
        }

        if(Radius == 0)
        {
            message = "Radius should be bigger than 0";
            type = InfoMessageType.Warning;
            return false;
        }

        return true;
    }
}

[Serializable]
public struct PlantMiningSettings
{
    public ResourceSetting MiningResource;
    public int TotalAmount;

    public Vector2[] MiningPositions;

    public AnimationType MiningAnimationType;

    /// <summary>
    /// Requires a mining resource and a total amount of at least 1; MiningPositions and the
    /// animation type are not checked.
    /// </summary>
    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if(MiningResource == null)
        {
            message = "Mining->Must have minable resource";
            return false;
        }

        if(TotalAmount <= 0)
        {
            message = "Mining->Initial amount must be larger than 0";
            return false;
        }

        return true;
    }
}
