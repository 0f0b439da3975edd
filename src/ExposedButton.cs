/*
 * Implements a Unity UI button that can be fired three ways: a pointer click, a submit event, or a
 * bound game input action read each frame through UISystem. The input action can be set to fire
 * only after being held for TimeToHold seconds, with a fill image showing progress. Each way of
 * firing sets its own flag, and Pressed() reports and clears all three at once, so only the first
 * reader after a press sees it. The button also shows the device's glyph for its action and tints
 * that glyph and any extra graphics with its color tint. It tweens its scale on hover through
 * DOTween and keeps the hover, pressed and toggled images in step. OnEnable subscribes to device
 * changes, and OnDisable unsubscribes and resets all transient state.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Rewired;
using Assets.Scripts.HelperStructs;

public class ExposedButton : Button
{
	/// <summary>
	/// -1 means no input action is bound. When set, it overrides HotkeyAction (in Awake and
	/// RefreshInputAction) and is the action CheckButton polls.
	/// </summary>
	[ActionIdProperty(typeof(GameActions.Action))] public int InputAction = -1;
	/// <summary>
	/// Action whose shortcut is shown in the tooltip and whose glyph is shown in InputImage.
	/// </summary>
	[ActionIdProperty(typeof(GameActions.Action))] public int HotkeyAction = -1;
	/// <summary>
	/// Hold duration in seconds of unscaled time, so it is unaffected by pausing through
	/// Time.timeScale.
	/// </summary>
	public float TimeToHold = 2F;
	/// <summary>
	/// Multiplies the rest scale on hover; with a rest scale of 0.8 and 1.1 here, hover tweens to
	/// 0.88.
	/// </summary>
	public float ScaleOnHover = 1.1f;
	public GameObject HoverImage;
	public GameObject PressedImage;
	public GameObject ToggledImage;
	public Image InputImage;
	public Image ModifierImage;
	public Image CombinationImage;
	public GameObject ImageContainer;
	public GameObject HoldContainer;
	public bool HoldToTrigger = false;
	public Image HoldFillImage;
	/// <summary>
	/// Unscaled time at which the current hold began. float.MaxValue means no hold is running,
	/// which makes the elapsed time negative and keeps the fill at 0.
	/// </summary>
	float _holdPressed = 0;
	/// <summary>
	/// Rest scale, read from the x axis of ScaleGameObject in Awake. Hover tweens both scale
	/// objects uniformly around it.
	/// </summary>
	float _scaleOnStart = 1;

	private bool HideHotkey()
	{
		return InputAction != -1;
	}

	private bool _pressed;
	private bool _submit;
	private bool _toggled;
	private bool _hover;
	/// <summary>
	/// True when the bound input was already held as the button became enabled. It swallows that
	/// input's first release and keeps the gamepad pressed image from mirroring it.
	/// </summary>
	private bool _buttonPressedWhenActivated;
	public bool UseSpecificNavigation;
	public bool Mute;
	public Graphic[] AdditionalTargetGraphics;
	public GameObject ScaleGameObject;
	public GameObject ScaleGameObjectAdditional;

	/// <summary>
	/// Binds both fields to the same action, then refreshes the tooltip shortcut and glyph.
	/// </summary>
	public void ChangeInputAction(int action)
	{
		HotkeyAction = action;
		InputAction = action;
		RefreshInputAction();
	}

	/// <summary>
	/// Also runs on every InputDeviceChanged event, so the glyph follows the active device.
	/// </summary>
	private void RefreshInputAction()
	{
		if (InputAction != -1)
			HotkeyAction = InputAction;
		var tooltip = GetTooltip();
		if (tooltip != null)
		{
			tooltip.SetTooltipShortcut(HotkeyAction);
		}
		// Marks the shortcut as applied so Update stops trying to set it.
		_tooltipset = true;


		SetCurrentActionImage();
	}
	protected override void Awake()
	{
		if (ModifierImage != null)
		{
			ModifierImage.gameObject.SetActive(false);
		}

		if (CombinationImage != null)
		{
			CombinationImage.gameObject.SetActive(false);
		}


		// Hold mode dereferences HoldFillImage and HoldContainer without null checks, so both must
		// be assigned.
		if (HoldToTrigger)
		{
			_holdPressed = float.MaxValue;
			HoldFillImage.fillAmount = 0;
			HoldFillImage.gameObject.SetActive(true);
			HoldContainer.SetActive(true);
		}
		else
		{
			_holdPressed = 0;
			if (HoldFillImage != null)
			{
				HoldFillImage.gameObject.SetActive(false);
			}
			if (HoldContainer != null)
			{
				HoldContainer.SetActive(false);
			}
		}

		// Unless UseSpecificNavigation is set, Unity's automatic navigation is switched off, so
		// the button is reached only by explicit selection or a navigator.
		if (!UseSpecificNavigation)
		{
			Navigation m = navigation;
			m.mode = Navigation.Mode.None;
			navigation = m;
		}

		// With an action bound, setting the tooltip shortcut is deferred to Update until UISystem
		// reports the player is ready.
		if (InputAction == -1 && HotkeyAction == -1)
		{
			_tooltipset = true;
		}
		else
		{
			_tooltipset = false;
			if (InputAction != -1)
				HotkeyAction = InputAction;
		}

		if (ScaleGameObject != null)
		{
			_scaleOnStart = ScaleGameObject.transform.localScale.x;
		}
	}


	private bool _actionTriggered;
	private bool _tooltipset;
	private InputDeviceType _currentDevice;
	private TweenerCore<Vector3, Vector3, VectorOptions> _tween;
	private TweenerCore<Vector3, Vector3, VectorOptions> _tweenAdditional;

	protected void Update()
	{
		if (_tooltipset == false)
		{
			if (HotkeyAction != -1 && UISystem.IsPlayerReady())
			{
				var tooltip = GetTooltip();
				if (tooltip != null)
				{
					tooltip.SetTooltipShortcut(HotkeyAction);
				}
				_tooltipset = true;
			}
		}
		CheckButton();
	}

	void CheckButton()
	{
		// Cleared at the start of each frame, so a press latched by the input or by TriggerAction
		// stays visible to Pressed() only until the next CheckButton.
		_actionTriggered = false;
		if (InputAction != -1 && Application.isPlaying == true)
		{
			InputDeviceType currentInputType = UISystem.GetCurrentInputDeviceType();

			// Device changes are also detected here by polling, and the glyph is swapped when the
			// device differs from the last frame.
			if (currentInputType != _currentDevice)
			{
				_currentDevice = currentInputType;
				SetCurrentActionImage();
			}

			ButtonData buttonData = UISystem.GetButton(InputAction);

			if (HoldToTrigger && IsInteractable())
			{
				if (buttonData.PressedThisFrame() == true)
				{
					_holdPressed = Time.unscaledTime;
				}
				else
				{
					if (buttonData.ReleasedThisFrame() == true)
					{
						_holdPressed = float.MaxValue;
						HoldFillImage.fillAmount = 0;
						_buttonPressedWhenActivated = false;
					}
					else if (buttonData.Pressed() == true)
					{
						// Example with TimeToHold 2: after 1.5 s the fill is 0.75. At 2 s the
						// action fires and _holdPressed goes back to MaxValue, so holding on
						// neither refires nor fills until the input is released and pressed again.
						float timeHeld = Time.unscaledTime - _holdPressed;
						HoldFillImage.fillAmount = timeHeld >= 0 ? timeHeld / TimeToHold : 0;

						if (timeHeld >= TimeToHold)
						{
							_actionTriggered = true;
							HoldFillImage.fillAmount = 0;
							_holdPressed = float.MaxValue;
						}
					}
					else
					{
						// The input is not held, for example because the button became
						// interactable mid-hold, so any partial hold is dropped.
						_holdPressed = float.MaxValue;
						HoldFillImage.fillAmount = 0;
					}

				}
			}
			else
			{
				//sometimes the button might still be pressed after the submit menu (esc or btn_B) has been closed. 
				//this if statement ensures that the button only gets activated after being entirely released and repressed
				if (_buttonPressedWhenActivated && buttonData.ReleasedThisFrame())
				{
					// Consumes the release of an input that was already held when the button was
					// enabled, so that release does not fire the button.
					_buttonPressedWhenActivated = false;
				}
				else if (buttonData.ReleasedThisFrame() == true && IsInteractable())
				{
					_actionTriggered = true;
				}
			}
			// On a gamepad, the pressed image mirrors the physical input every frame while the
			// button is interactable.
			if (_currentDevice == InputDeviceType.Gamepad && PressedImage != null && _buttonPressedWhenActivated == false && IsInteractable())
			{
				PressedImage.SetActive(buttonData.Pressed() == true);
			}
		}
	}

	public UITooltip GetTooltip()
	{
		return gameObject.GetComponent<UITooltip>();
	}

	/// <summary>
	/// Builds a slash-separated path from the root by walking up the parent chain; a leaf "C" under
	/// "A/B" yields "A/B/C".
	/// </summary>
	private static string GetGameObjectPath(Transform transform)
	{
		var path = transform.name;
		while (transform.parent != null)
		{
			transform = transform.parent;
			path = transform.name + "/" + path;
		}
		return path;
	}

	public UITooltip GetOrAddTooltip()
	{
		return gameObject.GetOrAddComponent<UITooltip>();
	}
	/// <summary>
	/// Shows the current device's glyph for HotkeyAction, or hides InputImage and ImageContainer
	/// when there is none; a hidden image keeps its previous sprite. When a glyph is found, the
	/// current state is reapplied instantly so the glyph takes the tint at once.
	/// </summary>
	private void SetCurrentActionImage()
	{
		if (InputImage == null)
			return;

		bool foundImage = false;
		Sprite inputSprite = UISystem.GetDeivceInputGlyph(HotkeyAction);

		if (inputSprite != null)
		{
			foundImage = true;
			InputImage.sprite = inputSprite;
		}

		if (ImageContainer != null)
		{
			ImageContainer.SetActive(foundImage);
		}
		InputImage.gameObject.SetActive(foundImage);

		if (foundImage)
		{
			DoStateTransition(currentSelectionState, true);
		}
	}

	/// <summary>
	/// Programmatic press: it shows the pressed state and latches a press for Pressed() but plays
	/// no sound. It is ignored when the button is not interactable.
	/// </summary>
	public void TriggerAction()
	{
		if (IsInteractable())
		{
			ForcePressed(true);
			_actionTriggered = true;
		}
	}

	public void PlaySoundEffect()
	{
		if (Mute)
			return;

		AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.DefaultButtonSound, Vector3.zero);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		UISystem.InputDeviceChanged += OnDeviceChanged;
		

		
		if (InputAction != -1)
		{
			// Records whether the bound input is still held at enable time, so that input's
			// release is not treated as a fresh press.
			_buttonPressedWhenActivated = UISystem.GetButton(InputAction).Pressed();
		}

		_toggled = false;
		_pressed = false;
		_submit = false;

		if (PressedImage != null)
		{
			PressedImage.gameObject.SetActive(false);
		}
		if (HoverImage != null)
		{
			// The hover image is shown only if this object is already the EventSystem's selection.
			HoverImage.gameObject.SetActive(EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject);
		}
		if (ToggledImage != null)
		{
			ToggledImage.gameObject.SetActive(false);
		}
	}

	private void OnDeviceChanged(InputDeviceType obj)
	{
		RefreshInputAction();
	}
	protected override void OnDisable()
	{
		base.OnDisable();
		UISystem.InputDeviceChanged -= OnDeviceChanged;
		_hover = false;
		_pressed = false;
		_submit = false;
		_actionTriggered = false;
		_buttonPressedWhenActivated = false;
		if (ScaleGameObject != null)
		{
			// The running tween is killed first so it cannot overwrite the reset scale; the scale
			// then snaps to one.
			_tween?.Kill();
			ScaleGameObject.transform.localScale = Vector3.one;
		}

		if (ScaleGameObjectAdditional != null)
		{
			_tweenAdditional?.Kill();
			ScaleGameObjectAdditional.transform.localScale = Vector3.one;
		}

		if (PressedImage != null)
		{
			PressedImage.gameObject.SetActive(false);
		}
		if (HoverImage != null)
		{
			HoverImage.gameObject.SetActive(false);
		}
		if (ToggledImage != null)
		{
			ToggledImage.gameObject.SetActive(false);
		}
	}


	/// <summary>
	/// The pressed image turned on here stays on until pointer up, deselect or disable, or until
	/// the gamepad mirroring in CheckButton changes it.
	/// </summary>
	public override void OnSubmit(BaseEventData eventData)
	{
		base.OnSubmit(eventData);
		if (!interactable)
		{
			return;
		}
		if (PressedImage != null)
		{
			PressedImage.SetActive(true);
		}
		PlaySoundEffect();
		_submit = true;

	}


	/// <summary>
	/// Only left clicks on an interactable button count as presses.
	/// </summary>
	public override void OnPointerClick(PointerEventData eventData)
	{
		base.OnPointerClick(eventData);
		if (!interactable)
		{
			return;
		}
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		PlaySoundEffect();
		_pressed = true;
	}


	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		if (!interactable)
		{
			return;
		}
		if (PressedImage != null)
		{
			PressedImage.SetActive(true);
		}


	}

	public override void OnPointerUp(PointerEventData eventData)
	{
		base.OnPointerUp(eventData);
		if (!interactable)
		{
			return;
		}
		if (PressedImage != null)
		{
			PressedImage.SetActive(false);
		}


	}
	public override void OnPointerEnter(PointerEventData eventData)
	{
		base.OnPointerEnter(eventData);
		Hover(true);
	}

	/// <summary>
	/// While a navigator forces hover, pointer exit does not clear it.
	/// </summary>
	private bool _inForcedHover = false;

	private SelectionState previousHoverState;

	/// <summary>
	/// Entering a forced hover saves the current state and exiting restores it. A call with false
	/// that has no earlier true restores the field's default state.
	/// </summary>
	public void ForceHover(bool hover)
	{
		if (!interactable)
		{
			return;
		}

		_inForcedHover = hover;
		if (hover)
		{
			previousHoverState = currentSelectionState;
		}
		DoStateTransition(hover ? SelectionState.Highlighted : previousHoverState, false);
		Hover(hover);
	}

	private SelectionState previousPressedState;
	/// <summary>
	/// Same save and restore pattern as ForceHover, for the pressed state.
	/// </summary>
	public void ForcePressed(bool pressed)
	{
		if (!interactable)
		{
			return;
		}
		if (pressed)
		{
			previousPressedState = currentSelectionState;
		}
		DoStateTransition(pressed ? SelectionState.Pressed : previousPressedState, false);
	}

	public bool IsHover()
	{
		return _hover;
	}
	/// <summary>
	/// When not interactable, it always shrinks back to the rest scale and clears hover, whatever
	/// the argument. Otherwise it sets the hover image and tweens to the hover or rest scale over
	/// 0.1 s.
	/// </summary>
	private void Hover(bool hover)
	{
		if (!interactable)
		{
			if (HoverImage != null)
			{
				HoverImage.SetActive(false);
			}

			if (ScaleGameObject != null)
			{
				_tween = ScaleGameObject.transform.DOScale(_scaleOnStart, 0.1f);
			}

			if (ScaleGameObjectAdditional != null)
			{
				_tweenAdditional = ScaleGameObjectAdditional.transform.DOScale(_scaleOnStart, 0.1f);
			}

			_hover = false;
			return;
		}

		_hover = hover;
		if (HoverImage != null)
		{
			HoverImage.SetActive(hover);
		}
		if (ScaleGameObject != null)
		{
			_tween = ScaleGameObject.transform.DOScale(hover ? ScaleOnHover * _scaleOnStart : _scaleOnStart, 0.1f);
		}
		if (ScaleGameObjectAdditional != null)
		{
			_tweenAdditional = ScaleGameObjectAdditional.transform.DOScale(hover ? ScaleOnHover * _scaleOnStart : _scaleOnStart, 0.1f);
		}
	}

	public override void OnPointerExit(PointerEventData eventData)
	{
		base.OnPointerExit(eventData);
		if (!_inForcedHover)
			Hover(false);
	}

	public override void OnSelect(BaseEventData eventData)
	{
		base.OnSelect(eventData);
		Hover(true);

	}



	public override void OnDeselect(BaseEventData eventData)
	{
		base.OnDeselect(eventData);
		if (PressedImage != null)
		{
			PressedImage.SetActive(false);
		}
		Hover(false);

	}

	public void Toggle(bool toggle)
	{
		if (!interactable)
		{
			return;
		}
		_toggled = toggle;
		if (ToggledImage != null)
		{
			ToggledImage.SetActive(toggle);
		}

	}

	public void Toggle()
	{
		if (!interactable)
		{
			return;
		}
		_toggled = !_toggled;
		if (ToggledImage != null)
		{
			ToggledImage.SetActive(_toggled);
		}
	}

	public bool IsToggled()
	{
		return _toggled;
	}

	/// <summary>
	/// Read-and-clear: returns true if a submit, a left click, or an input or TriggerAction press
	/// happened since the last call. A click followed by two calls yields true, then false.
	/// </summary>
	public bool Pressed()
	{
		bool value = (_submit || _pressed || _actionTriggered);
		_pressed = false;
		_submit = false;
		_actionTriggered = false;

		return value;

	}

	/// <summary>
	/// Does nothing when the object is already in the requested state. Otherwise it clears hover
	/// and the pressed and hover images before toggling, so the button never reappears showing
	/// stale visuals.
	/// </summary>
	public void SetActive(bool value)
	{
		if (gameObject.activeSelf == value)
			return;

		_hover = false;
		if (PressedImage != null)
		{
			PressedImage.SetActive(false);
		}
		if (HoverImage != null)
		{
			HoverImage.SetActive(false);
		}
		gameObject.SetActive(value);
	}

	#region TweenStates

	/// <summary>
	/// After the base transition, it tints the glyph images and AdditionalTargetGraphics with the
	/// same color as the main target, but only in ColorTint mode.
	/// </summary>
	protected override void DoStateTransition(SelectionState state, bool instant)
	{
		base.DoStateTransition(state, instant);

		if (transition != Transition.ColorTint)
			return;

		// With AdditionalTargetGraphics null but InputAction set, only the glyph images are tinted.
		if (AdditionalTargetGraphics != null || InputAction != -1)
		{
			// White remains the color for any state not listed below.
			Color color = Color.white;

			switch (state)
			{
				case SelectionState.Disabled:
					color = colors.disabledColor;
					break;
				case SelectionState.Highlighted:
					color = colors.highlightedColor;
					break;
				case SelectionState.Normal:
					color = colors.normalColor;
					break;
				case SelectionState.Pressed:
					color = colors.pressedColor;
					break;
				case SelectionState.Selected:
					color = colors.selectedColor;
					break;
			}

			if (InputImage != null)
			{
				// An instant transition uses a zero fade; otherwise the fade ignores time scale
				// and includes alpha.
				InputImage.CrossFadeColor(color, instant ? 0f : colors.fadeDuration, true, true);
			}
			if (CombinationImage != null)
			{
				CombinationImage.CrossFadeColor(color, instant ? 0f : colors.fadeDuration, true, true);
			}
			if (ModifierImage != null)
			{
				ModifierImage.CrossFadeColor(color, instant ? 0f : colors.fadeDuration, true, true);
			}

			for (int i = 0; AdditionalTargetGraphics != null && i < AdditionalTargetGraphics.Length; i++)
			{
				if (AdditionalTargetGraphics[i] != null)
				{
					AdditionalTargetGraphics[i].CrossFadeColor(color, instant ? 0f : colors.fadeDuration, true, true);
				}
				else
				{
					// A null entry is logged on every transition but does not stop the remaining
					// graphics from being tinted.
					Debug.LogWarning(this + " Target Graphic not correctly set");
				}
			}
		}
	}
	#endregion
}
