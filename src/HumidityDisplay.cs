using TMPro;
using UnityEngine;

/// <summary>
/// Current humidity and the work speed it gives a production building whose recipe depends on
/// humidity.
/// </summary>
public class HumidityDisplay : MonoBehaviour
{
    public TextMeshProUGUI HumidityLabel;
    public TextMeshProUGUI WorkSpeedLabel;

    public void Init(World world, FieldOccupant occupant)
    {
        UpdateUi(world, occupant);
    }

    public void UpdateUi(World world, FieldOccupant occupant)
    {
        var humidity = BiomeSystem.GetCurrentBiome(world).Humidity;
        HelperMethods.SetLocalizedString(HumidityLabel, humidity.ToLocalizedString());

        // A multiplier table that does not cover the humidity counts as normal speed.
        float multiplier = 1f;
        if (FieldOccupantUtil.GetCurrentProductionItem(occupant, out var item) &&
            item.HumidityWorkSpeedMultiplier != null && (int) humidity < item.HumidityWorkSpeedMultiplier.Length)
        {
            multiplier = item.HumidityWorkSpeedMultiplier[(int) humidity];
        }
        WorkSpeedLabel.text = $"{multiplier * 100f:F0}%";
    }
}
