/*
 * Drives the repair filter panel. While it is shown, one pressed button per frame is routed to
 * RepairState's static filter methods or to the negate toggle. Each button's look is then read
 * back from RepairState's flags and the negation input, and the gamepad glyph follows the input
 * device.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine.UI;

public class RepairFilter : CloseableUIComponent
{
    public ExposedButton All;
    public ExposedButton Negate;
    public ExposedButton Production;
    public ExposedButton Houses;
    public ExposedButton Food;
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
            RepairState.ResetFilters(world);
        else if (Negate.Pressed())
            world.StateManager.ToggleNegateFilter(world);
        else if (Production.Pressed())
            RepairState.ToggleProductionFilter(world);
        else if (Houses.Pressed())
            RepairState.ToggleHousesFilter(world);
        else if (Food.Pressed())
            RepairState.ToggleFoodFilter(world);

        // All is highlighted only when none of the three category filters is set.
        All.Toggle(!RepairState.Production && !RepairState.Houses && !RepairState.Food);
        Production.Toggle(RepairState.Production);
        Food.Toggle(RepairState.Food);
        Houses.Toggle(RepairState.Houses);
        Negate.Toggle(world.Input.NegationActive);

        GamepadGlyph.gameObject.SetActive(UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad);
    }
}
