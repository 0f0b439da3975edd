using System;

/// <summary>
/// How a quake of the creature spreads: how many body regions it hits, how many epicenters per
/// region and how wide each is, and how strong it is.
/// </summary>
[Serializable]
public class EarthquakeSetting
{
    public AnimalRegionType[] PossibleRegions;
    public RangeInt NumberOfRegionsRange;
    public RangeInt EpicentersPerRegionRange;
    public RangeInt RadiusPerEpicenterRange;
    public AnimalQuakeIntensity Intensity;
}

/// <summary>
/// The chance of a building collapsing in a quake of one intensity, per building durability.
/// </summary>
[Serializable]
public class BuildingCollapseProbabilitySetting
{
    [EnumArray(typeof(BuildingDurability))]
    public float[] CollapseProbability;
}
