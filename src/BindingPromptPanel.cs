/*
 * Rebinds one slot of a BindingsContainer row by running a Rewired InputMapper session with a
 * countdown. ShowAndSet picks the element map to replace, attaches the mapper's event handlers and
 * starts listening. Those handlers only record state: a pending conflict in _conflict, or a
 * finished map in _bindigSet. UpdateUI then acts on that state, and it also drives the countdown
 * display. Close stops the mapper, detaches the listeners and hides the panel.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Rewired.Integration.UnityUI;
using Rewired.Data;
using Rewired.UI;
using Rewired.Utils;
using Rewired.Utils.Libraries.TinyJson;
using Rewired.Interfaces;
using Rewired.Controllers.Joystick;
using Rewired.Controllers;
using Rewired.Config;
using TMPro;

public class BindingPromptPanel : MonoBehaviour
{ 
	/// <summary>
	/// One mapper is reused for every prompt. Init sets its options, ShowAndSet starts it, and
	/// CleanUp stops it.
	/// </summary>
	private InputMapper _inputMapper = new Rewired.InputMapper();

	public Transform Buttons;
	public TextMeshProUGUI Title;
	public ExposedButton CancelButton;
	public ExposedButton OverwriteButton;

	public Image Timeout;
	public Transform TimoutTimer;
	public TextMeshProUGUI TimeoutLabel;

	[Space]
	public TranslationTerm OverwriteTerm;
	public TranslationTerm PressAnyKeyTerm;
	public TranslationTerm NotMappableTerm;

	private BindingsContainer _currentBinding;
    /// <summary>
    /// Marked as changed after a successful map or an overwrite.
    /// </summary>
    private Assets.Scripts.UI.Components.SettingsDisplay.ControlSettingsPanel _parent;
    /// <summary>
    /// Holds the conflict the mapper reported and is still waiting on. It is cleared when the
    /// conflict is answered or when the mapper stops.
    /// </summary>
    private InputMapper.ConflictFoundEventData _conflict;

	/// <summary>
	/// Set by InputMapped. While it is true, UpdateUI refreshes the row's element maps on every
	/// call until CleanUp resets it.
	/// </summary>
	private bool _bindigSet;

	public void Start()
	{
		// The overwrite and cancel buttons start hidden, and only a keyboard conflict shows them.
		Buttons.gameObject.SetActive(false);
	}

	// Cancel after 10 sec
	// Ignore mouse axes
	public void Init(Assets.Scripts.UI.Components.SettingsDisplay.ControlSettingsPanel parent)
    {
        _parent = parent;
		// UpdateUI divides timeRemaining by this value to fill the Timeout image. For example, 7.5
		// s left gives a fill of 0.75 and the label "7".
		_inputMapper.options.timeout = 10f;
		_inputMapper.options.allowKeyboardKeysWithModifiers = false;
		// Both mouse axes are ignored, so moving the mouse during the prompt is not captured as
		// the new binding.
		_inputMapper.options.ignoreMouseXAxis = true;
		_inputMapper.options.ignoreMouseYAxis = true;
	}

	/// <summary>
	/// Index 0 is primary, 1 is secondary, and any other value is the mouse map. A slot without a
	/// map gets a new binding in the controller map of the primary.
	/// </summary>
	public void ShowAndSet(bool show, int index, BindingsContainer binding)
	{
		// Each call resets the prompt: the buttons are hidden and the title goes back to the
		// press-any-key text.
		Buttons.gameObject.SetActive(false);
		HelperMethods.SetLocalizedString(Title, PressAnyKeyTerm.ToString());
		gameObject.SetActive(show);
		_currentBinding = binding;
		ActionElementMap toMap;

		switch (index)
		{
			case 0:
				toMap = binding.PrimaryElementMap;
				break;
			case 1:
				toMap = binding.SecondaryElementMap;
				break;

			default:
				// A slot with fewer matching maps than its index leaves toMap null, which is
				// passed on as the map to replace.
				toMap = binding.MouseElementMap;
				break;
		}

		// Subscribe removes all listeners first, so repeated prompts do not stack handlers.
		Subscribe();

		_bindigSet = false;

		// When the slot has no map, the new binding goes into the controller map that owns the
		// primary element map.
		_inputMapper.Start(new InputMapper.Context()
		{
			actionElementMapToReplace = toMap,
			actionId = binding.KeyBind.Action.id,
			actionRange = binding.KeyBind.ActionRange,
			controllerMap = (toMap ?? binding.PrimaryElementMap).controllerMap
		});
	}

	public void Show(bool show)
	{
		gameObject.SetActive(show);
	}

	/// <summary>
	/// Returns at once while the panel is hidden. Otherwise it handles any pending conflict,
	/// refreshes a finished binding, handles the overwrite and cancel buttons, and updates the
	/// countdown.
	/// </summary>
	public void UpdateUI()
    {
        if (!gameObject.activeInHierarchy)
        {
			return;
        }

		if (_conflict != null)
        {
			// A conflict with the UI cancel action stays pending on each call until cancel is
			// released. The mapper is then told Cancel and the prompt closes.
			if (_conflict.conflicts.Any(c => c.actionId == GameActions.CommonControls.UICancel))
			{
				if (UISystem.GetButton(GameActions.CommonControls.UICancel).ReleasedThisFrame())
				{
					_conflict.responseCallback.Invoke(InputMapper.ConflictResponse.Cancel);
					Close();
					return;
				}
			}
			else if (_conflict.isProtected)
			{
				// For a protected conflict the title switches to the not-mappable text and the
				// mapper is answered with Ignore. Clearing _conflict keeps this branch from
				// running again.
				HelperMethods.SetLocalizedString(Title, NotMappableTerm.ToString());
				_conflict.responseCallback.Invoke(InputMapper.ConflictResponse.Ignore);
				_conflict = null;
			}
			else
			{
				// When no keyboard conflict exists, the conflict is ignored.
				var conflictInfo = _conflict.conflicts.FirstOrDefault(c => c.controllerType == ControllerType.Keyboard);
				// When no conflicting element is a keyboard key, the conflict is answered with
				// Ignore and the title returns to press-any-key.
				if (!_conflict.conflicts.Any(c => c.controllerType == ControllerType.Keyboard))
				{
					HelperMethods.SetLocalizedString(Title, PressAnyKeyTerm.ToString());
					_conflict.responseCallback.Invoke(InputMapper.ConflictResponse.Ignore);
					_conflict = null;
				}
				else
				{
					// The overwrite text gets its "Action" parameter filled with the conflicting
					// action's name and is RTL-fixed. _conflict stays set so the Overwrite button
					// can answer it later.
					string term = OverwriteTerm.ToString();
					I2.Loc.LocalizationManager.ApplyLocalizationParams(ref term, "Action", conflictInfo.action.descriptiveName);
					term = I2.Loc.LocalizationManager.FixRTL_IfNeeded(term, 0);
					HelperMethods.SetLocalizedString(Title, term);
					Buttons.gameObject.SetActive(true);
				}
			}
        }	

		if (_bindigSet)
        {
			_currentBinding.UpdateElementMaps();         
        }


		// These buttons are visible only while a keyboard conflict is pending.
		if (Buttons.gameObject.activeInHierarchy)
        {
			// Cancel closes the prompt without sending the mapper a response; Close stops the
			// mapper instead.
			if (CancelButton.Pressed())
            {
				Close();
            }

			if (OverwriteButton.Pressed() && _conflict != null)
			{
				// Only player 0's maps are edited. If that player is missing or not playing, the
				// prompt closes.
				var p = ReInput.players.GetPlayer(0);
				if (p == null || !p.isPlaying)
				{
					Close();
					return;
				}

				// Each of player 0's element maps that carries a conflicting action and uses the
				// conflicting element id is given id 0. This frees the key before Replace is sent.
				foreach (var conflict in _conflict.conflicts)
				{
					ElementIdentifier eidButton = ReInput.controllers.Keyboard.GetElementIdentifierById(conflict.elementIdentifierId);         
					var allMaps = p.controllers.maps.ElementMapsWithAction(conflict.actionId);

					// ToArray takes a snapshot of the maps before any of them is changed.
					foreach (var element in allMaps.ToArray())
					{
						if (element.elementIdentifierId == conflict.elementIdentifierId)
							element.elementIdentifierId = 0;
						
					}
				}
				_conflict.responseCallback.Invoke(InputMapper.ConflictResponse.Replace);
				_parent.SetWasChanged(true);
			}
		}
		// The label shows whole seconds, rounded down.
		TimeoutLabel.text = Mathf.FloorToInt(_inputMapper.timeRemaining).ToString();
		Timeout.fillAmount = _inputMapper.timeRemaining / _inputMapper.options.timeout;
		if (_inputMapper.timeRemaining <= 0)
        {
			Close();
        }
	}

	/// <summary>
	/// Stops the mapper and resets the per-prompt state. It does not hide the panel or detach
	/// listeners; Close does both.
	/// </summary>
	private void CleanUp()
    {
		_inputMapper.Stop();
		_bindigSet = false;
		Buttons.gameObject.SetActive(false);
		_currentBinding = null;
	}

	private void Close()
	{
		// CleanUp runs before Unsubscribe, so the mapper is stopped while OnStopped is still
		// attached.
		CleanUp();
		Unsubscribe();
		Show(false);
	}

	private void Subscribe()
	{
		Unsubscribe();
		_inputMapper.ConflictFoundEvent += OnConflictFound;
		_inputMapper.StoppedEvent += OnStopped;
		_inputMapper.InputMappedEvent += InputMapped;
	}

	/// <summary>
	/// One successful map ends the session. The flag makes UpdateUI refresh the row, and the panel
	/// is marked changed.
	/// </summary>
	private void InputMapped(InputMapper.InputMappedEventData obj)
	{
		_inputMapper.Stop();
		_bindigSet = true;
		_parent.SetWasChanged(true);
	}

	private void OnStopped(InputMapper.StoppedEventData obj)
	{ 
		_conflict = null;
	}

	/// <summary>
	/// Only stores the conflict. UpdateUI answers it through its responseCallback.
	/// </summary>
	private void OnConflictFound(InputMapper.ConflictFoundEventData obj)
	{
		_conflict = obj;
	}

	private void Unsubscribe()
	{
		// This drops every listener on the mapper, not only the three added in Subscribe.
		_inputMapper.RemoveAllEventListeners();
	}
}
