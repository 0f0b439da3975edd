/*
 * A settings row for one Keybind. It shows the action's localized name and the keys bound to it.
 * UpdateElementMaps finds the keyboard and mouse element maps whose descriptive name matches the
 * action and assigns them to the primary, secondary and mouse slots. UpdateUI clears a slot when
 * Reset is released while that slot's button is hovered, and opens the parent's BindingPrompt for
 * a slot when its button is pressed. Init must run first, because UpdateUI does nothing while
 * KeyBind is null.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BindingsContainer : MonoBehaviour
{
	public ExposedButton OverrideButtonPrimary;
	public ExposedButton OverrideButtonSecondary;
	public ExposedButton OverrideButtonMouse;
	public TextMeshProUGUI PrimaryBinding;
	public TextMeshProUGUI SecondaryBinding;
	public TextMeshProUGUI MouseBinding;
	public TextMeshProUGUI Action;

	internal Keybind KeyBind;

	private Assets.Scripts.UI.Components.SettingsDisplay.ControlSettingsPanel _parent;

	[HideInInspector]
	public ActionElementMap PrimaryElementMap;
	[HideInInspector]
	public ActionElementMap SecondaryElementMap;
	[HideInInspector]
	public ActionElementMap MouseElementMap;

	public void Init(Keybind keyBind, Assets.Scripts.UI.Components.SettingsDisplay.ControlSettingsPanel parent)
	{
		var term = I2.Loc.LocalizationManager.GetTermTranslation(keyBind.TranslationKey);
		// Falls back to the action's raw name when the translation term is null or empty.
		HelperMethods.SetLocalizedString(Action, String.IsNullOrEmpty(term) ? keyBind.ActionName : term);  
        KeyBind = keyBind;
        _parent = parent;
		KeyBind.ChangeButtonPrimary = OverrideButtonPrimary;
        KeyBind.ChangeButtonSecondary = OverrideButtonSecondary;
		UpdateElementMaps();
	}

	public void RemoveBinding(ActionElementMap toRemove)
    {
		// Id 0 marks the map as unbound. The refresh that follows shows an empty label for it.
		toRemove.elementIdentifierId = 0;
        UpdateElementMaps();
    }

	public void UpdateElementMaps()
    {
		PrimaryElementMap = null;
		SecondaryElementMap = null;
		MouseElementMap = null;
		// Keyboard maps are collected before mouse maps, and that order decides the slots. With
		// one keyboard map and one mouse map matching, the mouse map becomes the secondary.
		List<ActionElementMap> AllMaps = UISystem.GetActionElements(KeyBind.Action.id, true,ControllerType.Keyboard);
		AllMaps.AddRange(UISystem.GetActionElements(KeyBind.Action.id, true, ControllerType.Mouse));

		if (AllMaps != null )
		{
			var matching = AllMaps.Where(e =>
			{
				string s = String.Empty;
				// Axis actions match on the positive or negative descriptive name chosen by
				// ActionRange. Other actions match on descriptiveName.
				if (KeyBind.Action.type == InputActionType.Axis)
					s = KeyBind.ActionRange == AxisRange.Negative? KeyBind.Action.negativeDescriptiveName : KeyBind.Action.positiveDescriptiveName;
				else
					s = KeyBind.Action.descriptiveName;
				return e.actionDescriptiveName == s;
			}).ToArray();

			// A fourth or later match is not shown in any slot.
			if (matching.Length >= 1) PrimaryElementMap = matching[0];
			if (matching.Length >= 2) SecondaryElementMap = matching[1];
			if (matching.Length >= 3) MouseElementMap = matching[2];
		}

		// A missing map or an id of 0 shows an empty label. MouseBinding is not written here.
		PrimaryBinding.text = PrimaryElementMap != null && PrimaryElementMap.elementIdentifierId > 0 ? PrimaryElementMap.elementIdentifierName : string.Empty;
		SecondaryBinding.text = SecondaryElementMap != null && SecondaryElementMap.elementIdentifierId > 0 ? SecondaryElementMap.elementIdentifierName : string.Empty;
		/// No mouse button implemented yet
		OverrideButtonMouse.SetActive(false);
	}

	public void UpdateUI()
    {
		if (KeyBind == null)
        {
			return;
        }

		// Reset released while a slot is hovered clears that slot's binding.
		bool removeHover = UISystem.GetButton(GameActions.Action.Reset).ReleasedThisFrame(false);

		// RemoveBinding needs the element map to be non-null. Empty slots with no map are
		// skipped.
		if (OverrideButtonPrimary.IsHover() && (removeHover ) && PrimaryElementMap != null)
		{
			RemoveBinding(PrimaryElementMap);
			PrimaryBinding.text = "";
			_parent.SetWasChanged(true);
		}
		if (OverrideButtonSecondary.IsHover() && (removeHover ) && SecondaryElementMap != null)
		{
			RemoveBinding(SecondaryElementMap);
			SecondaryBinding.text = "";
			_parent.SetWasChanged(true);
		}
		if (OverrideButtonMouse.IsHover() &&  (removeHover ) && MouseElementMap != null)
		{
			RemoveBinding(MouseElementMap);
			MouseBinding.text = "";
			_parent.SetWasChanged(true);
		}

		// Slot indices 0, 1 and 2 reach the prompt's primary, secondary and default (mouse)
		// branches.
		if (OverrideButtonPrimary.Pressed())
        {
			_parent.BindingPrompt.ShowAndSet(true, 0, this);
		}
		if (OverrideButtonSecondary.Pressed())
		{
			_parent.BindingPrompt.ShowAndSet(true, 1, this);
		}
		if (OverrideButtonMouse.Pressed())
		{
			_parent.BindingPrompt.ShowAndSet(true, 2, this);
		}
	}
}
