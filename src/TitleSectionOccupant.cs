/*
 * Shows an occupant's name and description and, for buildings only, its durability or an
 * indestructible label. The description's visibility is decided once in Init from the text it
 * received.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TitleSectionOccupant : DetailDisplaySectionOccupant
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public GameObject DurabilityParent;
    public TextMeshProUGUI Durability;

    public override void Init(World world, FieldOccupant occupant)
    {
        HelperMethods.SetLocalizedString(Name, occupant.Settings.Name.ToString());
        HelperMethods.SetLocalizedString(Description, occupant.Settings.GetDescription());

        if (occupant.Type == OccupantType.Building)
        {
            DurabilityParent.SetActive(true);
            // Indestructible buildings show the translated label instead of a durability value.
            Durability.text = occupant.Settings.Building.Indestructable
                ? LocalizationManager.GetTranslation("MainScene/BuildingMenu/Indestructable")
                : occupant.Settings.Building.Durability.ToLocalizedString();
        }
        else
        {
            DurabilityParent.SetActive(false);
        }

        // Reads the label's own text after it was set above.
        Description.gameObject.SetActive(!string.IsNullOrWhiteSpace(Description.text));
    }

    /// <summary>
    /// The title section is shown for every occupant.
    /// </summary>
    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        return true;
    }

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        HelperMethods.SetLocalizedString(Name, occupant.Settings.Name.ToString());
        HelperMethods.SetLocalizedString(Description, occupant.Settings.GetDescription());
    }
}
