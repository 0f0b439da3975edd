/*
 * Holds the tuning values for worker food upkeep, poisoning, productivity penalties,
 * population-based need levels and productivity icons as a ScriptableObject asset. Two private
 * checks enforce the ordering of the NeedLevels and ProductivityUiSettings arrays and report a
 * message through a ref string.
 */
using Sirenix.OdinInspector;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class UpkeepSettings : ScriptableObject
{
    [Header("Resource Groups")] public ResourceGroupSetting FoodResource;
    public ResourceGroupSetting RawFoodResource;
    public ResourceGroupSetting ProcessedFoodResource;

    [Header("Food")] public int FoodUpkeepPerWorker;
    public float TryToEatIntervalInSeconds;
    public float UpkeepIntervalInSeconds;

    [Header("Poison")] public Range PoisonResistanceRange;

    [Tooltip("The point at which a character becomes poisoned. At 1, they are badly poisoned")] [Range(0.0f, 1.0f)]
    public float PoisonThreshold;

    public float PoisonKillTime;
    public float PoisonHungryMultiplier;
    public float PoisonStarvingMultiplier;
    [Space] public float GroundPoisonCountMultiplier;
    public float GroundPoisonWalkCostMultiplier;

    [Header("Productivity")] public float HungryProductivityDrop;
    public float StarvingProductivityDrop;
    public float PoisonProductivityDrop;
    public float BadPoisonProductivityDrop;
    public float MinimumProductivity;

    [Space] public NeedLevel[] NeedLevels;

    [Header("UI")] public ProductivityUiSetting[] ProductivityUiSettings;

    /// <summary>
    /// The levels must start at population 0 and then rise strictly. For example, 0, 50, 200
    /// passes, while 0, 50, 50 fails on the third entry. A first entry of 10 fails the baseline
    /// check, and starting from -1 makes a negative first population fail too.
    /// </summary>
    private bool ValidateNeeds(ref string message)
    {
        var lastPopulationNoMax = -1;
        for (var i = 0; i < NeedLevels.Length; i++)
        {
            if (i == 0 && NeedLevels[i].Population > 0)
            {
                message = "Needs baseline level with population 0";
                return false;
            }

            if (lastPopulationNoMax >= NeedLevels[i].Population)
            {
                message = "Population must be at least 0 and higher than that of the previous entry";
                return false;
            }

            lastPopulationNoMax = NeedLevels[i].Population;
        }

        return true;
    }

    private bool ValidateProductivityUiSettings(ref string message)
    {
        // -1e-45f rounds to the negative float nearest zero, so a first RequiredProductivity of 0
        // passes while any negative value fails; later entries must rise strictly.
        var lastProductivity = -1e-45f;
        for (var i = 0; i < ProductivityUiSettings.Length; i++)
        {
            if (lastProductivity >= ProductivityUiSettings[i].RequiredProductivity)
            {
                message = "Required Productivity must be at least 0 and higher than that of the previous entry";
                return false;
            }

            lastProductivity = ProductivityUiSettings[i].RequiredProductivity;
        }

        return true;
    }
}

[System.Serializable]
public class NeedFulfillmentSetting
{
    public int ThresholdToFulfill;
    public int BaselineValue;
    public float ProductivityGainWhenFulfilled;
    public float ProductivityLossWhenNotFulfilled;
    public bool HideWhenFulfilled;
}

[System.Serializable]
public class NeedFulfillmentDictionary : UnitySerializedDictionary<NeedType, NeedFulfillmentSetting>
{
}

[System.Serializable]
public class NeedLevel
{
    /// <summary>
    /// Follows the ordering checked by ValidateNeeds: 0 for the first level, then strictly
    /// increasing.
    /// </summary>
    public int Population;
    public TranslationTerm Name;
    public NeedFulfillmentDictionary Needs;
}

[System.Serializable]
public class ProductivityUiSetting
{
    public float RequiredProductivity;
    public Sprite Icon;
}
