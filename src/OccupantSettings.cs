/*
 * Definition asset for a placeable grid occupant. It holds shared data such as name, size,
 * sprites, effects and walk cost, plus one sub-settings object per kind (building, plant, resource
 * stack, parasite), of which Type selects the relevant one. The Validate methods return true at
 * once when Type doesn't match; otherwise they ask each enabled function's settings to validate,
 * stopping at the first failure with message set. GetDescription builds the localized text,
 * filling in storage capacity for storage buildings.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Sirenix.OdinInspector;
using Assets.Scripts;
using Assets.Scripts.Settings;
using I2.Loc;
using Utilities;

[Serializable]
public class SpriteList
{
    /// <summary>
    /// Returns Name, so entries show a readable label wherever the list is rendered as text.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }

    public string Name = "Default Sprites";

    public SpritePlacement[] Sprites;
}

[Serializable]
public class OccupantParticleEffectSetting
{
    public SpriteConditionSetting ConditionSetting;
    public Vector2 Position;
    public OccupantParticleEffect Effect;
    public bool OneShot;
}

[Serializable]
public class OccupantSoundEffectSetting
{
    public SpriteConditionSetting ConditionSetting;
    public bool Loop;
    public SoundEffectSetting SoundEffect;
}

public class OccupantSettings : ScriptableObjectGUID
{
    public const int MAX_WORKER_COUNT = 12;
    public const int MAX_RESIDENT_COUNT = 32;
    public const int MAX_ERROR_COUNT = 16;

    /// <summary>
    /// NonSerialized means neither field is stored in the asset, so both start at zero and hold
    /// only values assigned at runtime.
    /// </summary>
    [NonSerialized]
    public ushort SpriteDataIndex;
    [NonSerialized]
    public byte VariantCount;

    /// <summary>
    /// FormerlySerializedAs keeps values saved under the old field name _Type when the asset loads.
    /// </summary>
    [FormerlySerializedAs("_Type")]
    public OccupantType Type;

    [Space]
    public TranslationTerm Name;
    public TranslationTerm Description;
    public bool HideInGlossary;
    public AnimalRegionType Region;
    public bool RemoveWhenPlacingBuildingOnTop;
    public bool NoDoor;
    [Tooltip("Offset from SpritePivot to door")]
    public Vector2 DoorOffset;
    public bool HasSecondaryDoor;
    public Vector2 DoorOffsetSecondary;
    public Sprite Icon;

    public SpriteList[] SpriteList;
    public SpriteSet[] AdditionalSprites;


    public bool HasRandomAnimationOffset;

    public Vector2 SpritePivot;
    
    // random effects
    public float RandomScale;
    public Vector2 RandomOffset;
    public bool RandomFlip;
    /// <summary>
    /// Loads data saved under the former name RandomHSVOffset.
    /// </summary>
    [FormerlySerializedAs("RandomHSVOffset")]
    public Vector3 RandomRGBOffset;


    public OccupantParticleEffectSetting[] ParticleEffects;
    public OccupantSoundEffectSetting[] ClickSoundEffects;
    public OccupantSoundEffectSetting[] AlwaysActiveEffects;

    [Tooltip("Cost for a Worker to walk through this occupant")]
    public int WalkCost = 10;
    [Space]
    public GridPosition Size = new GridPosition(1, 1);

    public Vector3 NotificationPosition = new Vector3(0, 5, 0);
    
    /// <summary>
    /// Checks only building occupants. Storage must stand alone, and a worker type is needed when
    /// workers are allowed. Then each function flag present is validated in a fixed order. Tool and
    /// worker recharge are checked through CanUseTool and CanHaveWorkerRecharge rather than through
    /// flags.
    /// </summary>
    public bool ValidateBuilding(BuildingSettings settings, ref string message)
    {
        if (Type != OccupantType.Building)
            return true;
        
        var f = Building.Function;

        // Passes when the flags equal Storage exactly; when Has reports Storage alongside any
        // other flag, validation fails.
        if (f.Has(BuildingFunction.Storage) &&
            f != BuildingFunction.Storage)
        {
            message = $"Storage function can't be combined with any other function";
            return false;
        }

        // A MaxWorkerCount of zero or less skips the worker type requirement.
        if(Building.MaxWorkerCount > 0 &&
            Building.WorkerType == null)
        {
            message = $"WorkerType required";
            return false;
        }

        if (f.Has(BuildingFunction.Collection) &&
            !Building.Collection.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.Plantation) &&
            !Building.Plantation.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.Production) &&
            !Building.Production.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.Storage) &&
            !Building.Storage.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.Housing) &&
            !Building.Housing.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.AnimalMissionGiver) &&
            !Building.Mission.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.Service) &&
            !Building.Service.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.Scout) &&
            !Building.Scouting.Validate(this, ref message))
            return false;
        
        if (f.Has(BuildingFunction.Gathering) &&
            !Building.Gathering.Validate(this, ref message))
            return false;
        
        if (f.Has(BuildingFunction.Mining) &&
            !Building.Mining.Validate(this, ref message))
            return false;

        if(f.Has(BuildingFunction.ClimateControl) &&
           !Building.ClimateControl.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.Infectable) &&
            !Building.Infectable.Validate(this, ref message))
            return false;

        if (f.Has(BuildingFunction.WorkerManagement) && 
            !Building.WorkerManagement.Validate(this, ref message))
            return false;

        if (Building.CanUseTool() && 
            !Building.Tool.Validate(this, ref message))
            return false;

        if (Building.CanHaveWorkerRecharge() && 
            !Building.WorkerRecharge.Validate(this, ref message))
            return false;

        return true;
    }

    /// <summary>
    /// Plant counterpart of ValidateBuilding; only the Reproducible check can also set type, which
    /// it uses to mark a warning.
    /// </summary>
    public bool ValidatePlant(PlantSettings settings, ref string message, ref InfoMessageType? type)
    {
        if (Type != OccupantType.Plant)
            return true;

        if (Plant.Function.Has(PlantFunction.LifeCycle) && 
            !Plant.LifeCycle.Validate(this, ref message))
            return false;

        if (Plant.Function.Has(PlantFunction.Collectable) &&
            !Plant.Collectable.Validate(this, ref message))
            return false;

        if (Plant.Function.Has(PlantFunction.Reproducible) &&
            !Plant.Reproducible.Validate(this, ref message, ref type))
            return false;

        if (Plant.Function.Has(PlantFunction.MiningSpot) &&
            !Plant.Mining.Validate(this, ref message))
            return false;

        if (Plant.Function.Has(PlantFunction.Infectable) && 
            !Plant.Infectable.Validate(this, ref message))
            return false;

        if (Plant.Function.Has(PlantFunction.Infector) && 
            !Plant.Infector.Validate(this, ref message))
            return false;

        return true;
    }

    /// <summary>
    /// Both stack and parasite validation return true whatever Type is.
    /// </summary>
    public bool ValidateResourceStack(ResourceStackSetting settings, ref string message, ref InfoMessageType? type)
    {
        if (Type != OccupantType.ResourceStack)
            return true;

        return true;
    }

    public bool ValidateParasite(ParasiteSettings settings, ref string message, ref InfoMessageType? type)
    {
        if (Type != OccupantType.Parasite)
            return true;

        return true;
    }

    /// <summary>
    /// True only for buildings with the Mining function.
    /// </summary>
    public bool RegionDependingOnOccupant()
    {
        return Type == OccupantType.Building &&
               Building.Function.Has(BuildingFunction.Mining);
    }      

    /// <summary>
    /// Each sub-settings object is created at field initialization for every occupant, whatever its
    /// Type.
    /// </summary>
    [InlineTitle] 
    public BuildingSettings Building = new BuildingSettings();
    [InlineTitle] 
    public PlantSettings Plant = new PlantSettings();
    [InlineTitle]
    public ResourceStackSetting ResourceStackSettings = new ResourceStackSetting();
    [InlineTitle]
    public ParasiteSettings ParasiteSettings = new ParasiteSettings();


    /// <summary>
    /// SerializeReference lets Unity store elements of different concrete types behind the
    /// interface; the default is an empty array.
    /// </summary>
    [SerializeReference, InlineTitle]
    public ICustomBehaviour[] CustomBehaviours = Array.Empty<ICustomBehaviour>();


    /// <summary>
    /// Storage building descriptions are read without RTL fixing, have the StorageCapacity
    /// parameter replaced by ResourceSlotSize, and only then get RTL fixing, so the inserted number
    /// takes part in it. Other occupants use the plain translation.
    /// </summary>
    public string GetDescription()
    {
        if (Type == OccupantType.Building &&
            Building.HasFunction(BuildingFunction.Storage))
        {
            var result = Description.ToStringNoRTL();
            LocalizationManager.ApplyLocalizationParams(
                ref result, 
                "StorageCapacity", 
                Building.ResourceSlotSize.ToString());

            return LocalizationManager.FixRTL_IfNeeded(result);
        }

        return Description.ToString();
    }
}
