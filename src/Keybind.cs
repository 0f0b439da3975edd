/*
 * Describes one rebindable direction of a Rewired input action. The constructor picks the display
 * name that matches the given axis range and builds a translation key by prefixing the action's
 * name.
 */
using System;
using Rewired;
using UnityEngine;

public class Keybind
{
    public string TranslationKey;
    public string ActionName;
    public int MapCategoryId;
    public Rewired.InputAction Action;
    public AxisRange ActionRange;
    public ExposedButton ChangeButtonPrimary;
    public ExposedButton ChangeButtonSecondary;

    public Keybind(Rewired.InputAction action, AxisRange range, int categoryId)
    {
        Action = action;
        ActionRange = range;
        // Positive and Negative take the directional names; any other range falls back to the
        // action's general descriptive name.
        ActionName = range switch
        {
            AxisRange.Positive => action.positiveDescriptiveName,
            AxisRange.Negative => action.negativeDescriptiveName,
            _ => action.descriptiveName
        };
        MapCategoryId = categoryId;
        TranslationKey = "Keybinds/" + action.name;
    }
}
