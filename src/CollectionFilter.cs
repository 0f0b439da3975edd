/*
 * Drives the harvest filter panel. Each frame while it is shown, it acts on at most one pressed
 * button by calling the matching HarvestState or StateManager method. It then sets every button's
 * toggled look from the static HarvestState flags and the negation input. The gamepad glyph is
 * visible only when a gamepad is the current input device.
 */
using UnityEngine.UI;
using UnityEngine;
using Assets.Scripts.Systems.InteractionStates;

public class CollectionFilter : CloseableUIComponent 
{
    public ExposedButton FullyGrown;
    public ExposedButton All;
    public ExposedButton Negate;

    public ExposedButton Trees;
    public ExposedButton Edible;
    public ExposedButton Stone;

    public Image GamepadGlyph;

    public override void Show(World world, bool show)
    {
        base.Show(world, show);
    }

    public override void Init(World world)
    {
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
            return;

        // Because this is an else-if chain, only the first pressed button in this order is handled
        // in a frame.
        if (All.Pressed())
        {
            // Resetting clears every filter and then sets fully grown again, so "All" leaves the
            // fully-grown filter on.
            HarvestState.ResetAllFilters(world);
            HarvestState.SetFullyGrown(world);
        }
        else if (Negate.Pressed())
            world.StateManager.ToggleNegateFilter(world);
        else if (FullyGrown.Pressed())
            HarvestState.ToggleFullGrownFilter(world);
        else if (Stone.Pressed())
            HarvestState.ToggleStoneFilter(world);
        else if (Trees.Pressed())
            HarvestState.ToggleTreeFilter(world);
        else if (Edible.Pressed())
             HarvestState.ToggleCropsFilter(world);

        // All looks active only when none of the crops, stone and tree filters is set; FullyGrown
        // and Negate are not part of this test.
        All.Toggle(!HarvestState.Crops && !HarvestState.Stone && !HarvestState.Tree);
        Trees.Toggle(HarvestState.Tree);
        Edible.Toggle(HarvestState.Crops);
        Stone.Toggle(HarvestState.Stone);
        Negate.Toggle(world.Input.NegationActive);
        FullyGrown.Toggle(HarvestState.FullyGrown);

        GamepadGlyph.gameObject.SetActive(UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad);
    }
}
