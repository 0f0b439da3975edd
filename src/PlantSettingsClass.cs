using System;

/// <summary>
/// The plant part of an occupant's settings (OccupantSettings.Plant). Function selects which of
/// the sub-settings apply; PlantType is the category the harvest filters pick plants by.
/// </summary>
[Serializable]
public class PlantSettings
{
    public PlantFunction Function;
    public PlantFilterType PlantType;

    [InlineTitle]
    public PlantLifeCycleSettings LifeCycle;
    [InlineTitle]
    public PlantCollectableSettings Collectable = new PlantCollectableSettings
    {
        Resources = Array.Empty<RandomResourceAmount>(),
        NextOccupants = Array.Empty<PlantCollectableNextOccupantSettings>()
    };
    [InlineTitle]
    public PlantReproducibleSettings Reproducible;
    [InlineTitle]
    public PlantMiningSettings Mining;
    [InlineTitle]
    public InfectableSettings Infectable = new InfectableSettings();
    [InlineTitle]
    public PlantInfectorSettings Infector = new PlantInfectorSettings();

    /// <summary>
    /// True when every bit of function is set, as PlantFunction.Has.
    /// </summary>
    public bool HasFunction(PlantFunction function)
    {
        return Function.Has(function);
    }

    /// <summary>
    /// True when the plant's category shares a bit with filter.
    /// </summary>
    public bool HasFunction(PlantFilterType filter)
    {
        return (PlantType & filter) != 0;
    }
}

/// <summary>
/// An infector turns infectable occupants within InfectionRadius into their infected form, one
/// every InfectionTime seconds.
/// </summary>
[Serializable]
public class PlantInfectorSettings
{
    public int InfectionRadius = 3;
    public Range InfectionTime;

    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if (InfectionRadius <= 0)
        {
            message = "Infector->InfectionRadius must be larger than 0";
            return false;
        }

        return true;
    }
}
