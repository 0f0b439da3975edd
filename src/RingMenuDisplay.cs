/*
 * A pop-up ring of eight buttons, each bound to one sector of the current RingmenuActions set.
 * Show skips during camera transitions, rebuilds the sectors when the action set or camera mode
 * has changed, and decides whether hold-and-release quick select applies to this opening. UpdateUi
 * maps the stick direction to a button through GetSectorOfPoint. It tracks OpenRingMenu presses
 * and releases to trigger the selected button, and it runs a pressed sector's callback, or
 * NoAction, after closing the menu. Releasing the reset action closes the menu and resets the
 * action set.
 */
using Assets.Scripts.UI;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using TMPro;
using System.Linq;

public class RingMenuDisplay : PopUpComponent
{
	/// Buttons
	public ExposedButton RingTop;
	public ExposedButton RingTopLeft;
	public ExposedButton RingLeft;
	public ExposedButton RingBottomLeft;
	public ExposedButton RingBottom;
	public ExposedButton RingBottomRight;
	public ExposedButton RingRight;
	public ExposedButton RingTopRight;

	/// <summary>
	/// Filled by SetSector and shown in InfoText when the sector is selected. They keep their old
	/// value for sectors that are not set up.
	/// </summary>
	private TranslationTerm DescriptionTop;
	private TranslationTerm DescriptionTopLeft;
	private TranslationTerm DescriptionLeft;
	private TranslationTerm DescriptionBottomLeft;
	private TranslationTerm DescriptionBottom;
	private TranslationTerm DescriptionBottomRight;
	private TranslationTerm DescriptionRight;
	private TranslationTerm DescriptionTopRight;

	/// Button image
	public Image SpriteTop;
	public Image SpriteTopLeft;
	public Image SpriteLeft;
	public Image SpriteBottomLeft;
    public Image SpriteBottom;
	public Image SpriteBottomRight;
    public Image SpriteRight;
    public Image SpriteTopRight;

	/// Information text ui
	public TextMeshProUGUI InfoText;
	public Image InfoImage;

	/// Gamepad navigation
	[ActionIdProperty(typeof(GameActions.Action))]
	public int NavigationActionX;
	[ActionIdProperty(typeof(GameActions.Action))]
	public int NavigationActionY;
	[ActionIdProperty(typeof(GameActions.Action))]
	public int ResetAction;

	/// <summary>
	/// The button picked by the stick. ClearAllButtons resets it to null.
	/// </summary>
	private ExposedButton _selected;

	private RingmenuActions _ringmenuAction = null;

	/// <summary>
	/// Set while OpenRingMenu is held with a selection, so that releasing it triggers that
	/// selection.
	/// </summary>
	private bool fastmode = false;
    /// <summary>
    /// Set once quick select no longer applies to this opening. From then on, each release of
    /// OpenRingMenu confirms.
    /// </summary>
    private bool fastmodelost = false;

    /// <summary>
    /// The camera mode the sectors were built for. A different current mode forces a rebuild.
    /// </summary>
    private CameraMode _initMode;

    public override void Init(World world)
	{
		InitPopUp(25, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.KeepInteractionMode);
		base.Init(world);
        _initMode = world.CameraMovement.CameraMode;
    }

    /// <summary>
    /// Boundary directions for GetSectorOfPoint, about 22.5° and 67.5° above the x axis. They split
    /// a quadrant into wedges of 22.5°, 45° and 22.5°.
    /// </summary>
    private Vector2 A = new Vector2(0.92f, 0.38f);
    private Vector2 B = new Vector2(0.38f, 0.92f);

    private void InitActionsAndImages(World world)
    {
		RingmenuActions r = world.StateManager.GetActionSet();
		
		// Returns early when the action set, its mode and the camera mode are all unchanged.
		// Sector setup and ClearAllButtons therefore run only after a change.
		if (_ringmenuAction != null && r.Setting.Mode == _ringmenuAction.Setting.Mode && r == _ringmenuAction && _initMode == world.CameraMovement.CameraMode)
		{
			return;
		}

		_ringmenuAction = r;
        _initMode = world.CameraMovement.CameraMode;
		_ringmenuAction.Init(world);

		SetSector(ERingMenuSector.Top, RingTop, ref DescriptionTop, SpriteTop);
		SetSector(ERingMenuSector.TopLeft, RingTopLeft, ref DescriptionTopLeft, SpriteTopLeft);
		SetSector(ERingMenuSector.Left, RingLeft, ref DescriptionLeft, SpriteLeft);
		SetSector(ERingMenuSector.BottomLeft, RingBottomLeft, ref DescriptionBottomLeft, SpriteBottomLeft);
		SetSector(ERingMenuSector.Bottom, RingBottom, ref DescriptionBottom, SpriteBottom);
		SetSector(ERingMenuSector.BottomRight, RingBottomRight, ref DescriptionBottomRight, SpriteBottomRight);
		SetSector(ERingMenuSector.Right, RingRight, ref DescriptionRight, SpriteRight);
		SetSector(ERingMenuSector.TopRight, RingTopRight, ref DescriptionTopRight, SpriteTopRight);

		ClearAllButtons();
	}

	private void SetSector(ERingMenuSector esector, ExposedButton button, ref TranslationTerm term, UnityEngine.UI.Image image)
	{
		// Takes the first setting for this sector that applies to all views or to _initMode. With
		// none, the button is hidden and the term and image keep their old values.
		RingMenuSectorSetting settings = _ringmenuAction.Setting.RingMenuSectors.FirstOrDefault(s => s.Sector == esector && ( s.AllViews || s.Mode == _initMode));
		button.SetActive(settings != null);
		if (settings != null)
		{
			term = settings.Description;
			image.sprite = settings.Image;
			button.ChangeInputAction(settings.Action);

			/// Dim icons, when locked by accessibility
			bool enabled = UISystem.IsGamepadActionEnabled(settings.Action);
			// An action disabled for the gamepad keeps its button but draws its input icon at 40%
			// alpha.
			button.InputImage.color = enabled ? Color.white : new Color(1f,1f,1f,0.4f);
		}
	}

    public override void Show(World world, bool show)
    {
		// During a camera transition the call is ignored, including a request to hide.
		if (world.CameraMovement.IsInCameraTransition)
        {
			return;
        }
        base.Show(world, show);
        InitActionsAndImages(world);

		// Both quick-select flags reset on every Show call, whether showing or hiding.
		fastmode = fastmodelost = false;
        if (CanShow() && show)
        {
            UISystem.CloseAllNonFullPopups(null, world);
			ClearAllButtons();

			/// Jump to input
			if (_selected != null)
			{
				EventSystem.current?.SetSelectedGameObject(null);
				SetSelected(null, string.Empty);
			}
            
			ButtonData gamepadRingMenu = UISystem.GetButton(GameActions.Action.OpenRingMenu);

			// If OpenRingMenu is not held at the moment of opening, the hold-and-release quick select
			// is disabled for this opening. Selection then confirms on the next release.
			if (!gamepadRingMenu.PressedThisFrame()  && !gamepadRingMenu.Pressed())
            {
				fastmodelost = true;

            }
            
            
        }
    }

	private void ClearAllButtons()
    {
		RingTop.ForceHover(false);
		RingTopLeft.ForceHover(false);
		RingTopRight.ForceHover(false);
		RingLeft.ForceHover(false);
		RingBottomLeft.ForceHover(false);
		RingBottom.ForceHover(false);
		RingBottomRight.ForceHover(false);
		RingRight.ForceHover(false);

		// Toggle states are cleared only for action sets without toggles. Otherwise UpdateUi sets
		// them from the world on each call.
		if (!_ringmenuAction.HasToggles)
		{
			RingTop.Toggle(false);
			RingTopLeft.Toggle(false);
			RingTopRight.Toggle(false);
			RingLeft.Toggle(false);
			RingBottomLeft.Toggle(false);
			RingBottom.Toggle(false);
			RingBottomRight.Toggle(false);
			RingRight.Toggle(false);
		}

		InfoText.text = string.Empty;
		InfoImage.gameObject.SetActive(false);
		_selected = null;
		if (EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	/// <summary>
	/// Refreshes each button's interactable state, updates the selection from the stick, then
	/// resolves at most one action for this call.
	/// </summary>
	public override void UpdateUi(World world)
    {
		base.UpdateUi(world);
		/// Update interctability
		RingTop.interactable = _ringmenuAction.IsClickableRingTop(world);
		RingTopLeft.interactable = _ringmenuAction.IsClickableRingTopLeft(world);
		RingTopRight.interactable = _ringmenuAction.IsClickableRingTopRight(world);
		RingLeft.interactable = _ringmenuAction.IsClickableRingLeft(world);
		RingBottomLeft.interactable = _ringmenuAction.IsClickableRingBottomLeft(world);
		RingBottom.interactable = _ringmenuAction.IsClickableRingBottom(world);
		RingBottomRight.interactable = _ringmenuAction.IsClickableRingBottomRight(world);
		RingRight.interactable = _ringmenuAction.IsClickableRingRight(world);

		/// Navigation
		Vector2 input = UISystem.GetAxis2D(NavigationActionX, NavigationActionY);

		// Below a stick magnitude of 0.8 the previous selection is kept.
		if (input.magnitude >= 0.8)
		{
			// The sector is computed on the absolute values of the input, and the quadrant tests
			// below turn it into a button. For example, (0.6, -0.6) gives sector 1 in the second
			// test, which selects RingBottomRight.
			int sector = GetSectorOfPoint(input);
			if (input.x >= 0 && input.y >= 0)
            {
				switch(sector)
                {
					case 0: SetSelected(RingTop, DescriptionTop.ToString()); break;
					case 1: SetSelected(RingTopRight, DescriptionTopRight.ToString()); break;
					case 2: SetSelected(RingRight, DescriptionRight.ToString()); break;
				}
            }

			if (input.x > 0 && input.y < 0)
			{
				switch (sector)
				{
					case 0: SetSelected(RingBottom, DescriptionBottom.ToString()); break;
					case 1: SetSelected(RingBottomRight, DescriptionBottomRight.ToString()); break;
					case 2: SetSelected(RingRight, DescriptionRight.ToString()); break;
				}
			}

			if (input.x <= 0 && input.y <= 0)
			{
				switch (sector)
				{
					case 0: SetSelected(RingBottom, DescriptionBottom.ToString()); break;
					case 1: SetSelected(RingBottomLeft, DescriptionBottomLeft.ToString()); break;
					case 2: SetSelected(RingLeft, DescriptionLeft.ToString()); break;
				}
			}

			if (input.x < 0 && input.y > 0)
			{
				switch (sector)
				{
					case 0: SetSelected(RingTop, DescriptionTop.ToString()); break;
					case 1: SetSelected(RingTopLeft, DescriptionTopLeft.ToString()); break;
					case 2: SetSelected(RingLeft, DescriptionLeft.ToString()); break;
				}
			}
		}

		ButtonData gamepadRingMenu = UISystem.GetButton(GameActions.Action.OpenRingMenu);
		bool doAction = false;

		// Holding OpenRingMenu with a selection while quick select still applies arms it. Holding
		// it without a selection falls through to the release checks.
		if (_selected != null && !fastmodelost && gamepadRingMenu.Pressed())
		{
			fastmode = true;
		}
		else if (!fastmodelost && gamepadRingMenu.ReleasedThisFrame())
		{
			// The first release either triggers the armed selection or, if nothing was armed, only
			// ends quick select for this opening.
			if (fastmode && _selected != null)
			{
				_selected.TriggerAction();
			}
			fastmodelost = true;
			fastmode = false;
		}
		else if (fastmodelost
			&& gamepadRingMenu.ReleasedThisFrame())
		{
			// A later release confirms the selection. With nothing selected it still closes the
			// menu, because doAction stays set with no performAction, so NoAction runs.
			if (_selected != null)
			{
				_selected.TriggerAction();
			}
			else
			{
				doAction = true;
			}
		}

		Action<World, CameraMode> performAction = null;

		if (!doAction)
		{ 
			// Direct button presses are checked in a fixed order, and the first pressed button
			// wins. The |= sets doAction at the same time as it tests.
			if (doAction |= RingTop.Pressed())
			{
				performAction = _ringmenuAction.RingTop;
			}
			else if (doAction |= RingTopLeft.Pressed())
			{
				performAction = _ringmenuAction.RingTopLeft;
			}
			else if (doAction |= RingTopRight.Pressed())
			{
				performAction = _ringmenuAction.RingTopRight;
			}
			else if (doAction |= RingLeft.Pressed())
			{
				performAction = _ringmenuAction.RingLeft;
			}
			else if (doAction |= RingBottomLeft.Pressed())
			{
				performAction = _ringmenuAction.RingBottomLeft;
			}
			else if (doAction |= RingBottom.Pressed())
			{
				performAction = _ringmenuAction.RingBottom;
			}
			else if (doAction |= RingBottomRight.Pressed())
			{
				performAction = _ringmenuAction.RingBottomRight;
			}
			else if (doAction |= RingRight.Pressed())
			{
				performAction = _ringmenuAction.RingRight;
			}
		}


		if (_ringmenuAction.HasToggles)
		{
			RingTop.Toggle(_ringmenuAction.IsToggledRingTop(world));
			RingTopLeft.Toggle(_ringmenuAction.IsToggledRingTopLeft(world));
			RingTopRight.Toggle(_ringmenuAction.IsToggledRingTopRight(world));
			RingLeft.Toggle(_ringmenuAction.IsToggledRingLeft(world));
			RingBottomLeft.Toggle(_ringmenuAction.IsToggledRingBottomLeft(world));
			RingBottom.Toggle(_ringmenuAction.IsToggledRingBottom(world));
			RingBottomRight.Toggle(_ringmenuAction.IsToggledRingBottomRight(world));
			RingRight.Toggle(_ringmenuAction.IsToggledRingRight(world));
		}

        if (doAction)
        {
			// The menu is hidden before NoAction or the sector action runs.
			Show(world, false);
			if (performAction == null)
            {
				_ringmenuAction.NoAction(world);
            }
			else
            {
				// Click is marked as pressed before the action runs.
				UISystem.GetButton(GameActions.Action.Click).Pressed(true);
				performAction(world, world.CameraMovement.CameraMode);
			}
        }
		else
        {
			// The reset action is checked only when no action ran in this call.
			if (UISystem.GetButton(ResetAction).ReleasedThisFrame(false))
			{
				Show(world, false);
				_ringmenuAction.Reset(world);

			}
		}
	}

	private void SetSelected(ExposedButton button, string description)
	{
		// Only an active, interactable button becomes the selection. Otherwise the current
		// selection is kept, and the info text is cleared only when nothing is selected.
		if (button != null && button.IsActive() &&  button.interactable)
		{
			button.Select();
            HelperMethods.SetLocalizedString(InfoText, description);
            InfoImage.gameObject.SetActive(!string.IsNullOrEmpty(description));
            _selected = button;
		}
		else if (_selected == null)
		{
			InfoText.text = string.Empty;
			InfoImage.gameObject.SetActive(false);
			_selected = null;
		}
	}

	/// <summary>
	/// Works on |p|, the input folded into the first quadrant. a is A×P, which is positive above
	/// about 22.5°, and b is B×P, which is positive above about 67.5°. This gives 0 near the
	/// vertical axis, 1 on the diagonal and 2 near the horizontal axis. For example, (0.1, 0.9)
	/// gives a = 0.79 and b = 0.25, so the result is 0.
	/// </summary>
	private int GetSectorOfPoint(Vector2 p)
    {
        //Compute the cross product of A and P
        float a = (Mathf.Abs(p.x) - A.x) * (-A.y) - (Mathf.Abs(p.y) - A.y) * (-A.x);
        //Compute the cross product of B and P
        float b = (Mathf.Abs(p.x) - B.x) * (-B.y) - (Mathf.Abs(p.y) - B.y) * (-B.x);

        //Sign of B x P relative to sign of A x P indicates the sector the vector falls into.
        if (a > 0 && b > 0)
        {
            // First third
            return 0;
        }
        else if (a >= 0 && b <= 0)
        {
            // Second third
            return 1;
        }
        else if (a < 0 && b < 0)
        {
            // Last third
            return 2;
        }

        // -1 matches no case in UpdateUi's switches, so the selection stays unchanged.
        return -1;

    }
}
