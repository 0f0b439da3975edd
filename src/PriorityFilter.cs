/*
 * Drives the priority filter panel. While it is shown, one button press per frame either toggles
 * negation or sets priority 3, 2 or 1 through PriorityState. Each priority button then looks
 * active only when world.Input.PositivePriority equals its value, and the gamepad glyph follows
 * the input device.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine.UI;

public class PriorityFilter : CloseableUIComponent
{
    public ExposedButton PrioHigh;
    public ExposedButton PrioMiddle;
    public ExposedButton PrioLow;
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
        if (Negate.Pressed())
            world.StateManager.ToggleNegateFilter(world);
        else if (PrioHigh.Pressed())
            PriorityState.SetPrio(world, 3);
        else if (PrioMiddle.Pressed())
            PriorityState.SetPrio(world, 2);
        else if (PrioLow.Pressed())
            PriorityState.SetPrio(world, 1);

        Negate.Toggle(world.Input.NegationActive);
        // Exactly one priority button looks active when PositivePriority is 1 to 3, and none does
        // for any other value.
        PrioHigh.Toggle(world.Input.PositivePriority == 3);
        PrioMiddle.Toggle(world.Input.PositivePriority == 2);
        PrioLow.Toggle(world.Input.PositivePriority == 1);

        GamepadGlyph.gameObject.SetActive(UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad);
    }
}
