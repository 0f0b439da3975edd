/*
 * Shows a building referenced by id as an icon and name. When pressed, it selects that building
 * and moves the camera to it. Init wires a tooltip that builds its text on request, and UpdateUi
 * refreshes the display from the world each time it is called.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BuildingDisplayButton : MonoBehaviour
{
    public Image BuildingImage;
    public TextMeshProUGUI BuildingText;
    public ExposedButton SelectBuildingButton;

    public void Init(World world)
    {
        var tt = SelectBuildingButton.GetTooltip();
        if (tt != null)
        {
            // The translation is built when the tooltip is requested, so the "Workplace" parameter
            // takes whatever name UpdateUi last wrote.
            tt.TooltipRequested = t =>
            {
                string s = I2.Loc.LocalizationManager.GetTranslation(tt.TooltipTerm.Term);
                I2.Loc.LocalizationManager.ApplyLocalizationParams(ref s, ("Workplace"), BuildingText.text);
                s = I2.Loc.LocalizationManager.FixRTL_IfNeeded(s);
                t.SetTooltip(s);

            };
        }
    }

    public void UpdateUi(World world, FieldOccupantID id)
    {
        FieldOccupant fieldOccupant;
        // If the occupant cannot be found, a question-mark icon and "-" are shown, and presses are
        // ignored.
        if (WorldUtil.GetFieldOccupant(world, id, out fieldOccupant))
        {
            BuildingImage.sprite = fieldOccupant.Settings.Icon;
            BuildingText.text = fieldOccupant.Settings.Name.ToString();

            // An id that converts to EntityID.None is never selected, even when the occupant
            // lookup succeeded.
            if (SelectBuildingButton.Pressed() && (EntityID)id != EntityID.None)
            {
                world.Input.SelectedEntity = (EntityID)id;
                CameraMovementSystem.MoveCameraTowardsOccupantPosition(world, fieldOccupant.Position.ToVector2);
            }
        }
        else
        {
            BuildingImage.sprite = Game.Settings.IconSettings.ResearchQuestionMark.Sprite;
            BuildingText.text = "-";
        }
    }
}
