/*
 * A slider that can be forced into the pressed or highlighted visual state. It remembers the state
 * it had before being forced, so passing false restores that state rather than going to Normal.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExposedSlider : Slider
{
    SelectionState previousPressedState;
    public void ForcePressedState(bool pressed)
    {
        if (pressed)
        {
            previousPressedState = currentSelectionState;
        }
        DoStateTransition(pressed ? SelectionState.Pressed : previousPressedState, false);
    }

    SelectionState previousHoverState;
    public void ForceHoverState(bool hover)
    {
        if (hover)
        {
            previousHoverState = currentSelectionState;
        }
        DoStateTransition(hover ? SelectionState.Highlighted : previousHoverState, false);
    }
}
