/*
 * Drives the deconstruction filter panel in the same way. While it is shown, one pressed button
 * per frame is routed to DeconstructionState or to the StateManager's negate toggle. Each button's
 * toggled look is then read back from the static DeconstructionState flags and the negation input,
 * and the gamepad glyph follows the current input device.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine.UI;

public class DeconstructionFilter : CloseableUIComponent
{
    public ExposedButton All;
    public ExposedButton Negate;
    public ExposedButton Constructions;
    public ExposedButton Houses;
    public ExposedButton Roads;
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
            DeconstructionState.ResetFilters(world);
        else if (Negate.Pressed())
            world.StateManager.ToggleNegateFilter(world);
        else if (Constructions.Pressed())
            DeconstructionState.ToggleConstructionsFilter(world);
        else if (Houses.Pressed())
            DeconstructionState.ToggleHousesFilter(world);
        else if (Roads.Pressed())
            DeconstructionState.ToggleRoadsFilter(world);

        // All is shown as active exactly when none of the three category flags is set.
        All.Toggle(!DeconstructionState.Constructions && !DeconstructionState.Roads && !DeconstructionState.Houses);
        Constructions.Toggle(DeconstructionState.Constructions);
        Roads.Toggle(DeconstructionState.Roads);
        Houses.Toggle(DeconstructionState.Houses);
        Negate.Toggle(world.Input.NegationActive);
        GamepadGlyph.gameObject.SetActive(UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad);
    }
}
