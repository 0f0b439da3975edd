using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Top-bar box of the biome the creature is in: name, temperature, humidity and toxicity, with a
/// tooltip on the toxicity.
/// </summary>
public class BiomeDetailsDisplay : UIComponent
{
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI TemperatureLabel;
    public TextMeshProUGUI HumidityLabel;
    public TextMeshProUGUI ToxicityLabel;
    public GamepadTooltip ToxicityTooltip;

    private BiomeSetting _shownBiome;

    public override void Init(World world)
    {
        _shownBiome = null;
        UpdateUi(world);
    }

    public override void UpdateUi(World world)
    {
        var biome = BiomeSystem.GetCurrentBiome(world);
        if (biome == null)
        {
            return;
        }

        // Texts change only with the biome (or the language, which re-inits the scene).
        if (biome != _shownBiome)
        {
            _shownBiome = biome;
            HelperMethods.SetLocalizedString(NameLabel, biome.Name.ToString());
            HelperMethods.SetLocalizedString(TemperatureLabel, biome.Temperature.ToLocalizedString());
            HelperMethods.SetLocalizedString(HumidityLabel, biome.Humidity.ToLocalizedString());
            HelperMethods.SetLocalizedString(ToxicityLabel, biome.PoisonAmountAir.ToLocalizedString());
            if (ToxicityTooltip != null && ToxicityTooltip.ToolTip != null)
            {
                ToxicityTooltip.ToolTip.SetTooltip(biome.PoisonAmountGround.ToLocalizedString());
            }
        }
    }

    /// <summary>
    /// True while the toxicity tooltip is up: the mouse is over it or the gamepad selected it.
    /// </summary>
    public bool ToxicityToolTipShown(World world)
    {
        if (ToxicityTooltip == null)
        {
            return false;
        }

        bool selected = EventSystem.current != null &&
                        EventSystem.current.currentSelectedGameObject == ToxicityTooltip.gameObject;
        return selected || ToxicityTooltip.IsHover(world);
    }
}
