using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Settings;
using UnityEngine;

/// <summary>
/// How well a building stands an earthquake; also the index into the collapse probability table.
/// Indestructible weighs nothing when an epicenter is picked.
/// </summary>
public enum BuildingDurability : byte
{
    None,
    VeryLow,
    Low,
    Medium,
    High,
    VeryHigh,
    Indestructible
}

/// <summary>
/// The building part of an occupant's settings. Function selects which of the sub-settings apply.
/// </summary>
[Serializable]
public class BuildingSettings
{
    public BuildingFunction Function;

    [Header("Menu")]
    public BuildingCategory BuildCategory;
    public int OrderInCategory;

    [Header("Construction")]
    public ResourceAmount[] ConstructionCost = Array.Empty<ResourceAmount>();
    public ConstructionSettings ConstructionSettings;
    public float ConstructionDuration = 10f;
    public float DeconstructionDuration = 5f;
    public float RepairDuration = 5f;
    public BuildingDurability Durability = BuildingDurability.Medium;
    public bool Indestructable;
    public bool CanBeDisabled = true;

    [Header("Workers")]
    public WorkerSetting WorkerType;
    public byte MinWorkerCount;
    public byte MaxWorkerCount;
    public byte DefaultWorkerCount;
    public bool InstantEmployment;
    public bool InstantUnemployment;

    [Header("Area")]
    public int Radius;
    public bool HasCustomizablePlot;
    public SpriteData PlotGroundImage;
    public bool SpecifyFieldTypes;
    public FieldSettings[] FieldTypes = Array.Empty<FieldSettings>();

    public int ResourceSlotSize = 20;
    public float BuildingPoisonResistance;

    [InlineTitle] public BuildingCollectionSettings Collection = new BuildingCollectionSettings();
    [InlineTitle] public BuildingPlantationSettings Plantation = new BuildingPlantationSettings();
    [InlineTitle] public BuildingProductionSettings Production = new BuildingProductionSettings();
    [InlineTitle] public BuildingStorageSettings Storage = new BuildingStorageSettings();
    [InlineTitle] public BuildingHousingSettings Housing = new BuildingHousingSettings();
    [InlineTitle] public BuildingMissionSettings Mission = new BuildingMissionSettings();
    [InlineTitle] public BuildingServiceSettings Service = new BuildingServiceSettings();
    [InlineTitle] public BuildingScoutingSettings Scouting = new BuildingScoutingSettings();
    [InlineTitle] public BuildingGatheringSettings Gathering = new BuildingGatheringSettings();
    [InlineTitle] public BuildingMiningSettings Mining = new BuildingMiningSettings();
    [InlineTitle] public BuildingClimateControlSettings ClimateControl = new BuildingClimateControlSettings();
    [InlineTitle] public InfectableSettings Infectable = new InfectableSettings();
    [InlineTitle] public BuildingWorkerManagementSettings WorkerManagement = new BuildingWorkerManagementSettings();
    [InlineTitle] public BuildingRoadSettings Road = new BuildingRoadSettings();
    [InlineTitle] public BuildingToolSettings Tool = new BuildingToolSettings();
    [InlineTitle] public BuildingWorkerRechargeSettings WorkerRecharge = new BuildingWorkerRechargeSettings();

    /// <summary>
    /// True when every bit of function is set.
    /// </summary>
    public bool HasFunction(BuildingFunction function)
    {
        return (Function & function) == function;
    }

    public bool HasRadius()
    {
        return Radius > 0;
    }

    public bool CanUseTool()
    {
        return Tool.UseTool;
    }

    public bool CanHaveWorkerRecharge()
    {
        return WorkerRecharge.UseRecharge;
    }
}

/// <summary>
/// Harvests the plants of CollectTargets in the building's radius.
/// </summary>
[Serializable]
public class BuildingCollectionSettings
{
    public OccupantSettings[] CollectTargets = Array.Empty<OccupantSettings>();

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (CollectTargets == null || CollectTargets.Length == 0 || CollectTargets.Any(t => t == null))
        {
            message = "Collection->CollectTargets required";
            return false;
        }

        return true;
    }
}

/// <summary>
/// Plants one of PlantSettings on the building's plot; the chosen entry is stored per building.
/// </summary>
[Serializable]
public class BuildingPlantationSettings
{
    [Serializable]
    public class PlantationItem
    {
        public OccupantSettings Occupant;
        public bool RequireSeedResource;
        public ResourceAmount Seed;
        public bool NeedsResearch;
        public ResearchSetting RequiredResearch;
    }

    public PlantationItem[] PlantSettings = Array.Empty<PlantationItem>();
    /// <summary>Seconds of a worker's Plantation work on a new plant.</summary>
    public float PlantationDuration = 3f;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (PlantSettings == null || PlantSettings.Length == 0)
        {
            message = "Plantation->PlantSettings required";
            return false;
        }

        if (PlantSettings.Any(p => p == null || p.Occupant == null || (p.RequireSeedResource && p.Seed.Resource == null)))
        {
            message = "Plantation->PlantSettings need an occupant and, when required, a seed";
            return false;
        }

        return true;
    }
}

/// <summary>
/// The recipes of a production building.
/// </summary>
[Serializable]
public class BuildingProductionSettings
{
    [Flags]
    public enum ProductionType
    {
        None = 0,
        Resource = 1,
        Worker = 2,
        AnimalStatChange = 4
    }

    [Flags]
    public enum WorkSpeedMultiplierType
    {
        None = 0,
        Humidity = 1
    }

    [Serializable]
    public class ProductionItem
    {
        public TranslationTerm ProductName;
        public ProductionType Type = ProductionType.Resource;
        public bool IsHidden;
        public bool NeedsResearch;
        public ResearchSetting RequiredResearch;

        public ResourceAmount[] Ingredients = Array.Empty<ResourceAmount>();
        public ResourceSetting Product;
        public int ProductCount = 1;
        public WorkerSetting Worker;
        public List<AnimalStatChangeSetting> StatChanges = new List<AnimalStatChangeSetting>();
        public List<AnimalStatCondition> StatConditions = new List<AnimalStatCondition>();

        public float ProductionDuration = 10f;
        public bool ProductionAutomatic;
        public WorkUpdateType UpdateType;

        public WorkSpeedMultiplierType WorkSpeedMultipliers;
        /// <summary>
        /// Work speed factor at each humidity, used when WorkSpeedMultipliers has Humidity.
        /// </summary>
        [EnumArray(typeof(HumidityType))]
        public float[] HumidityWorkSpeedMultiplier = Array.Empty<float>();

        public bool HasProductionType(ProductionType type)
        {
            return (Type & type) == type;
        }

        public bool HasWorkSpeedMultiplierType(WorkSpeedMultiplierType type)
        {
            return (WorkSpeedMultipliers & type) == type;
        }
    }

    public ProductionItem[] Products = Array.Empty<ProductionItem>();

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (Products == null || Products.Length == 0 || Products.Any(p => p == null))
        {
            message = "Production->Products required";
            return false;
        }

        foreach (var product in Products)
        {
            if (product.HasProductionType(ProductionType.Resource) && product.Product == null)
            {
                message = "Production->Product required for a resource product";
                return false;
            }

            if (product.HasProductionType(ProductionType.Worker) && product.Worker == null)
            {
                message = "Production->Worker required for a worker product";
                return false;
            }
        }

        return true;
    }
}

/// <summary>
/// Stores the listed resources, or every resource with StoreEverything.
/// </summary>
[Serializable]
public class BuildingStorageSettings
{
    public bool StoreEverything;
    public ResourceSetting[] Resources = Array.Empty<ResourceSetting>();
    public bool UseStoredRessourcesToEatOnly;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (!StoreEverything && (Resources == null || Resources.Length == 0 || Resources.Any(r => r == null)))
        {
            message = "Storage->Resources required";
            return false;
        }

        return true;
    }
}

[Serializable]
public class BuildingHousingSettings
{
    public byte NoOfBeds;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (NoOfBeds == 0)
        {
            message = "Housing->NoOfBeds must be larger than 0";
            return false;
        }

        return true;
    }
}

/// <summary>
/// The creature missions a building offers.
/// </summary>
[Serializable]
public class BuildingMissionSettings
{
    public AnimalMission[] Missions = Array.Empty<AnimalMission>();
    public bool ShowInStrategyView;
    public AnimalMissionCategory Category;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (Missions == null || Missions.Length == 0 || Missions.Any(m => m == null))
        {
            message = "Mission->Missions required";
            return false;
        }

        return true;
    }
}

/// <summary>
/// A building whose workers serve the village; it has nothing to set up.
/// </summary>
[Serializable]
public class BuildingServiceSettings
{
    public bool Validate(OccupantSettings occupant, ref string message)
    {
        return true;
    }
}

/// <summary>
/// A scouting building; it has nothing to set up.
/// </summary>
[Serializable]
public class BuildingScoutingSettings
{
    public bool Validate(OccupantSettings occupant, ref string message)
    {
        return true;
    }
}

/// <summary>
/// Gathers GatherResources from the AreaOccupants in the building's radius.
/// </summary>
[Serializable]
public class BuildingGatheringSettings
{
    public RandomResourceAmount[] GatherResources = Array.Empty<RandomResourceAmount>();
    public OccupantSettings[] AreaOccupants = Array.Empty<OccupantSettings>();
    /// <summary>Seconds a worker gathers for one share of GatherResources.</summary>
    public float GatherDuration = 5f;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (GatherResources == null || GatherResources.Length == 0 || GatherResources.Any(r => !r.Valid()))
        {
            message = "Gathering->GatherResources required";
            return false;
        }

        return true;
    }
}

/// <summary>
/// A mine is placed on top of MiningOccupant, a plant with the mining function.
/// </summary>
[Serializable]
public class BuildingMiningSettings
{
    public OccupantSettings MiningOccupant;
    /// <summary>Seconds of Mining work that bring one unit of the deposit into the output.</summary>
    public float MiningDuration = 10f;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (MiningOccupant == null ||
            MiningOccupant.Type != OccupantType.Plant ||
            !MiningOccupant.Plant.HasFunction(PlantFunction.MiningSpot))
        {
            message = "Mining->MiningOccupant must be a plant with a mining spot";
            return false;
        }

        return true;
    }
}

/// <summary>
/// The temperature steps (x to y, both included) the building can set around itself.
/// </summary>
[Serializable]
public class BuildingClimateControlSettings
{
    public Vector2Int TemperatureControlRange = new Vector2Int(-2, 2);

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (TemperatureControlRange.x > TemperatureControlRange.y)
        {
            message = "ClimateControl->TemperatureControlRange x must not be larger than y";
            return false;
        }

        return true;
    }
}

/// <summary>
/// An occupant (plant or building) that an infector can turn into one of InfectionOccupants.
/// </summary>
[Serializable]
public class InfectableSettings
{
    public OccupantSettings[] InfectionOccupants = Array.Empty<OccupantSettings>();
    public float Susceptibility = 1f;

    public bool PlayParticleEffect;
    public GameObject EffectPrefab;
    public float EffectDuration;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (InfectionOccupants == null || InfectionOccupants.Length == 0 || InfectionOccupants.Any(o => o == null))
        {
            message = "Infectable->InfectionOccupants required";
            return false;
        }

        return true;
    }
}

[Serializable]
public class BuildingWorkerManagementSettings
{
    public WorkerJobType DefaultJobType;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        return true;
    }
}

[Serializable]
public class BuildingRoadSettings
{
    public float MovementSpeed = 1.5f;
}

/// <summary>
/// Tools are resources that make the building's work faster while they last.
/// </summary>
[Serializable]
public class BuildingToolSettings
{
    public bool UseTool;
    public ResourceSetting Tool;
    public int ToolCapacity = 5;
    public float ToolProductivityGain = 0.25f;
    public float ToolConsumptionPerAction = 0.1f;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (Tool == null)
        {
            message = "Tool->Tool required";
            return false;
        }

        if (ToolConsumptionPerAction <= 0)
        {
            message = "Tool->ToolConsumptionPerAction must be larger than 0";
            return false;
        }

        return true;
    }
}

/// <summary>
/// Workers of the building use up charges and recharge with a resource, or any resource of a
/// group.
/// </summary>
[Serializable]
public class BuildingWorkerRechargeSettings
{
    public bool UseRecharge;
    public ResourceType Type;
    public ResourceSetting Resource;
    public ResourceGroupSetting ResourceGroup;

    public bool Validate(OccupantSettings occupant, ref string message)
    {
        if (Type == ResourceType.Resource && Resource == null)
        {
            message = "WorkerRecharge->Resource required";
            return false;
        }

        if (Type == ResourceType.ResourceGroup && ResourceGroup == null)
        {
            message = "WorkerRecharge->ResourceGroup required";
            return false;
        }

        return true;
    }
}
