/*
 * Runs the enable/disable filter panel. While it is shown, one button press per frame goes to
 * DisEnableState or toggles negation. Then the All, Constructions, Production and Negate looks are
 * refreshed from state, and the gamepad glyph follows the input device.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine.UI;

public class DisEnableFilter : CloseableUIComponent
{
    public ExposedButton All;
    public ExposedButton Constructions;
    public ExposedButton ResourceProduction;
    public ExposedButton Negate;
    public Image GamepadGlyph;

    public override void Init(World world)
    {
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
            return;

        // Only the first pressed button in this order is handled each frame.
        if (All.Pressed())
            DisEnableState.ResetAllFilter(world);
        else if (Negate.Pressed())
            world.StateManager.ToggleNegateFilter(world);
        else if (Constructions.Pressed())
            DisEnableState.ToggleConstructionFilter(world);
        else if (ResourceProduction.Pressed())
            DisEnableState.ToggleProductionFilter(world);

        // All is highlighted only when neither the production filter nor the construction filter
        // is set.
        All.Toggle(!DisEnableState.Production && !DisEnableState.Construction);
        Constructions.Toggle(DisEnableState.Construction);
        ResourceProduction.Toggle(DisEnableState.Production);
        Negate.Toggle(world.Input.NegationActive);

        GamepadGlyph.gameObject.SetActive(UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad);

    }
}
