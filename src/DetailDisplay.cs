/*
 * Runs the selection detail panel, which shows while a field occupant or worker is selected and
 * the UI is not hidden. Init collects every occupant and worker section under the container and
 * chains their navigators into one vertical navigator. UpdateUi spots a new selection by comparing
 * it with the remembered entity ID, resets and re-initialises the sections, and then updates the
 * applicable ones. Gamepad focus turns the vertical navigator on or off together with the settings
 * action maps and the interaction mode.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DetailDisplay : CloseableUIComponent
{
	public Transform SectionContainer;
	public VerticalNavigator VerticalNavigator;
	public Image FocusBorder;
	private List<DetailDisplaySectionOccupant> _occupantSections;

	private List<DetailDisplaySectionWorker> _workerSections;

	public override void Init(World world)
	{
		ResetDisplay();
		FocusBorder.gameObject.SetActive(false);
		// Passing true includes inactive sections; ResetDisplay has just deactivated them, and
		// they must still be found.
		_occupantSections =
			SectionContainer.GetComponentsInChildren<DetailDisplaySectionOccupant>(true).ToList();
		_workerSections = SectionContainer.GetComponentsInChildren<DetailDisplaySectionWorker>(true).ToList();

		foreach (var occupantSection in _occupantSections)
		{
			var navigator = occupantSection.GetNavigator();
			if (navigator != null)
			{
				VerticalNavigator.Children.Add(navigator);
			}
		}

		foreach (var workerSection in _workerSections)
		{
			var navigator = workerSection.GetNavigator();
			if (navigator != null)
			{
				VerticalNavigator.Children.Add(navigator);
			}
		}

		VerticalNavigator.Init();
		// Focus starts off; UpdateUi turns it on only for gamepad input.
		VerticalNavigator.enabled = false;
	}

	public bool IsVisible(World world)
	{
		var isOccupantSelected = world.GetFieldOccupant(world.Input.SelectedEntity, out _);
		var isWorkerSelected = world.GetWorker(world.Input.SelectedEntity, out _);

		return (isOccupantSelected || isWorkerSelected) && !Game.SceneReferences.UIRoot.UIHidden;
	}

	private EntityID _selectedEntityID;

	public override void UpdateUi(World world)
	{
		var isOccupantSelected = world.GetFieldOccupant(world.Input.SelectedEntity, out var occupant);
		var isWorkerSelected = world.GetWorker(world.Input.SelectedEntity, out var worker);

		var visible = (isOccupantSelected || isWorkerSelected) && !Game.SceneReferences.UIRoot.UIHidden;

		gameObject.SetActive(visible);

		// This checks the ID from the previous frame, so the pause menu also stays blocked on the
		// frame the panel closes.
		if (_selectedEntityID != EntityID.None)
		{
			world.Input.CanShowPauseMenu = false;
		}

		if (!visible)
		{
			if (VerticalNavigator.enabled)
			{
				SetFocus(world, false);
			}

			// Clearing the remembered ID sends the next selection, even of the same entity,
			// through full re-initialisation.
			_selectedEntityID = EntityID.None;
			return;
		}

		if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
		{
			// In plot placement the navigator is switched off directly rather than through
			// SetFocus, because SetFocus would change the interaction mode away from PlacePlot.
			if (world.StateManager.GetCurrentMode() == InteractionMode.PlacePlot)
			{
				if (VerticalNavigator.enabled)
				{
					VerticalNavigator.enabled = false;
					UISystem.EnableSettingsActionMaps(world, false, this);
				}
			}
			else
			{
				if (VerticalNavigator.enabled == false)
				{
					SetFocus(world, true);
				}

				VerticalNavigator.UpdateUI();
			}
		}
		else
		{
			if (VerticalNavigator.enabled)
			{
				SetFocus(world, false);
			}
		}

		// A changed selection resets every section and initialises only the applicable ones; the
		// navigator is re-initialised after the sections change.
		if (world.Input.SelectedEntity != _selectedEntityID)
		{
			_selectedEntityID = world.Input.SelectedEntity;
			ResetDisplay();
			if (isOccupantSelected)
			{
				InitOccupantDisplay(world, occupant);
			}
			else if (isWorkerSelected)
			{
				InitWorkerDisplay(world, worker);
			}
			
			VerticalNavigator.Init();
		}

		if (isOccupantSelected) UpdateOccupantDisplay(world, occupant);
		else if (isWorkerSelected) UpdateWorkerDisplay(world, worker);
	}

	/// <summary>
	/// Turns gamepad focus on or off. Enabling sets the mode to UI; disabling returns to Standard
	/// only if the mode is currently UI, so other modes are left alone. The focus border follows
	/// the navigator's enabled state.
	/// </summary>
	private void SetFocus(World world, bool enable)
	{
		VerticalNavigator.enabled = enable;
		VerticalNavigator.Init();
		UISystem.EnableSettingsActionMaps(world, enable, null);

		if (world.Input.State == InteractionMode.UI && !enable)
		{
			world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
		}
		else if (enable)
		{
			world.StateManager.ChangeInteractionMode(world, InteractionMode.UI);
		}

		FocusBorder.gameObject.SetActive(VerticalNavigator.enabled);
	}

	private void InitWorkerDisplay(World world, Worker worker)
	{
		foreach (var section in _workerSections)
		{
			if (section.ShouldBeVisible(world, worker))
			{
				section.Enable(true);
				section.Init(world, worker);
				continue;
			}

			section.Enable(false);
		}
	}

	private void UpdateWorkerDisplay(World world, Worker worker)
	{
		foreach (var section in _workerSections)
		{
			if (section.ShouldBeVisible(world, worker))
			{
				// A section that becomes applicable while the same entity stays selected, such as
				// after a state change, is enabled and initialised here, because the
				// selection-change path does not run again.
				if (!section.IsEnabled())
				{
					section.Enable(true);
					section.Init(world, worker);
				}

				section.UpdateUi(world, worker);
				continue;
			}

			section.Enable(false);
		}
	}

	private void InitOccupantDisplay(World world, FieldOccupant occupant)
	{
		foreach (var section in _occupantSections)
		{
			if (section.ShouldBeVisible(world, occupant))
			{
				section.Enable(true);
				section.Init(world, occupant);
				// The navigator object of a section that opts out of navigation is hidden.
				if (!section.UseNavigator())
				{
					var navigator = section.GetNavigator();
					if (navigator != null)
					{
						navigator.gameObject.SetActive(false);
					}
				}
				continue;
			}

			section.Enable(false);
		}
	}

	private void UpdateOccupantDisplay(World world, FieldOccupant occupant)
	{
		foreach (var section in _occupantSections)
		{
			if (section.ShouldBeVisible(world, occupant))
			{
				if (!section.IsEnabled())
				{
					section.Enable(true);
					section.Init(world, occupant);
					if (!section.UseNavigator())
					{
						var navigator = section.GetNavigator();
						if (navigator != null)
						{
							navigator.gameObject.SetActive(false);
						}
					}
				}

				section.UpdateUi(world, occupant);
				continue;
			}

			section.Enable(false);
		}
	}

	/// <summary>
	/// Deactivates every section of either kind and disables its navigator; runs before each
	/// re-initialisation.
	/// </summary>
	private void ResetDisplay()
	{
		foreach (var section in SectionContainer.GetComponentsInChildren<DetailDisplaySection>(true))
		{
			section.Enable(false);
			var navigator = section.GetNavigator();
			if (navigator != null)
			{
				navigator.enabled = false;
			}
		}
	}
}
