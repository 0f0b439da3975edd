/*
 * Holds environment tuning data as a ScriptableObject asset: poison gain and plant reproduction,
 * temperature and humidity colors, plant condition settings, and earthquake and building-collapse
 * settings. Most settings are arrays tagged with EnumArray, each naming the enum whose members its
 * entries pair with.
 */
using System;
using UnityEngine;
using Utilities;
using Random = UnityEngine.Random;

public class EnvironmentSettings : ScriptableObject
{
    /// <summary>
    /// EnumArray names the enum whose members PoisonGainPerSecond's entries pair with, here
    /// PoisonType.
    /// </summary>
    [EnumArray(typeof(PoisonType))]
    public float[] PoisonGainPerSecond;
    [EnumArray(typeof(PoisonType))]
    public Color[] PoisonColors;
    [Space]
    public Range BasePoisonPlantReproductionTime;
    [Tooltip("The amount of poison plants at which the reproduction rate starts decreasing")]
    public int Baseline;
    [Tooltip("The higher this is, the more the reproduction speed of poison plants decreases with the amount of poison plants")]
    public float ReproductionSpeedDecrease;
    [Tooltip("The higher this is, the faster the reproduction speed of poison plants returns to its default state")]
    public int MaxReproductionSpeedIncrease;

    [EnumArray(typeof(TemperatureType))]
    public Color[] TemperatureColors;
    [EnumArray(typeof(HumidityType))]
    public Color[] HumidityColors;
    [EnumArray(typeof(PlantConditionType))]
    public PlantConditionSetting[] PlantConditionSettings;

    public float MinTimeBetweenQuakes;
    
    /// <summary>
    /// Range(0, 1) limits the Inspector slider, so this multiplier stays a fraction between zero
    /// and one.
    /// </summary>
    [Range(0, 1)]
    public float RebuildCostMultiplier;

    /// <summary>
    /// Range(1, 5) keeps this exponent between 1 and 5 when edited in the Inspector.
    /// </summary>
    [Range(1, 5)]
    public float CollapseTargetProbabilityExponent;
    
    /// <summary>
    /// Space only adds a visual gap in the Inspector before the quake settings.
    /// </summary>
    [Space]
    [EnumArray(typeof(AnimalQuakeType))]
    public EarthquakeSetting[] DefaultQuakeSettings;
    
    [Space]
    [EnumArray(typeof(AnimalQuakeIntensity))]
    public BuildingCollapseProbabilitySetting[] BuildingCollapseProbability;
}
