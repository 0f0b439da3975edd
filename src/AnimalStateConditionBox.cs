/*
 * Shows one animal-stat requirement as an icon and a percentage that is colored by whether the
 * requirement holds. Init sets the text, color and icon once. UpdateCondition later recolors only
 * the text, so the percentage and icon keep their values from init.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class AnimalStateConditionBox : MonoBehaviour
{
    private AnimalStatCondition _statCondition;

    public Image StateImage;
    public TextMeshProUGUI StateFullfillmentText;
    public Color ValidColor;
    public Color InvalidColor;

    internal void InitFromAnimalStateCondition(World world, AnimalStatCondition stateCondition)
    {
        _statCondition = stateCondition;

        // The fractional target is shown as a whole percent, for example 0.75 becomes "75%".
        StateFullfillmentText.text = (_statCondition.Value * 100.0f).ToString("0") + "%";
        StateFullfillmentText.color = _statCondition.IsValid(world) ? ValidColor : InvalidColor;

        AnimalStatRangeColorAndIconSetting animalStatIconSetting = Game.Settings.IconSettings.AnimalStateRangeIcons.FirstOrDefault(i => i.State == _statCondition.AnimalStat);
        // When no icon setting matches the stat, the image keeps whatever sprite it already had.
        if (animalStatIconSetting != null)
        {
            // The icon variant is chosen from the animal's current value of that stat, which is
            // read only at init.
            StateImage.sprite = animalStatIconSetting.GetIcon(world.Animal.Stats[(int)_statCondition.AnimalStat.ID], false);
        }
    }

    public void UpdateCondition(World world)
    {
        StateFullfillmentText.color = _statCondition.IsValid(world) ? ValidColor : InvalidColor;
    }
}
