using TMPro;
using UnityEngine;

/// <summary>
/// The temperature a plant grows at and how it fares there (its condition from the plant's
/// temperature table).
/// </summary>
public class PlantTemperatureDisplay : MonoBehaviour
{
    public TextMeshProUGUI TemperatureLabel;
    public TextMeshProUGUI ConditionLabel;

    public void Init(World world, OccupantSettings plant)
    {
        UpdateUi(world, plant);
    }

    /// <summary>
    /// For a seed not planted yet: the biome's temperature.
    /// </summary>
    public void UpdateUi(World world, OccupantSettings plant)
    {
        Show(plant, BiomeSystem.GetBiomeTemperature(world));
    }

    /// <summary>
    /// For a placed plant: the temperature on its cells, local changes included.
    /// </summary>
    public void UpdateUi(World world, FieldOccupant occupant)
    {
        Show(occupant.Settings, FieldOccupantSystem.GetOccupantTemperature(world, occupant.Position, occupant.Settings.Size));
    }

    private void Show(OccupantSettings plant, TemperatureType temperature)
    {
        HelperMethods.SetLocalizedString(TemperatureLabel, temperature.ToLocalizedString());

        var lifeCycle = plant.Plant.LifeCycle;
        bool hasCondition = lifeCycle.TemperatureDependent && lifeCycle.PlantConditionAtTemperature != null &&
                            (int) temperature < lifeCycle.PlantConditionAtTemperature.Length;
        ConditionLabel.gameObject.SetActive(hasCondition);
        if (hasCondition)
        {
            HelperMethods.SetLocalizedString(ConditionLabel, lifeCycle.PlantConditionAtTemperature[(int) temperature].ToLocalizedString());
        }
    }
}
