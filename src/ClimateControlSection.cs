/*
 * Offers one toggle button per temperature step that a climate-control building supports, and
 * writes the chosen step into the occupant's climate-control temperature. Init builds the buttons,
 * and UpdateUi both shows the current setting and applies presses.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClimateControlSection : DetailDisplaySectionOccupant
{
	public Transform TemperatureControlButtonHolder;
	public ClimateControlButton TemperatureButtonPrefab;

	private List<ClimateControlButton> TemperatureControlButtons = new List<ClimateControlButton>();

	public override void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		if (occupant.Type != OccupantType.Building || !occupant.HasFunction(BuildingFunction.ClimateControl)) return;
		TemperatureControlButtons.Clear();
		foreach (Transform child in TemperatureControlButtonHolder)
		{
			Destroy(child.gameObject);
		}
		
		var temperatureControlRange = occupant.Settings.Building.ClimateControl.TemperatureControlRange;
		// The range is inclusive, so x = -2 and y = 2 give five buttons with values -2 to 2.
		for (int i = temperatureControlRange.x; i <= temperatureControlRange.y; ++i)
		{
			var button = Instantiate(TemperatureButtonPrefab, TemperatureControlButtonHolder);
			button.Init((sbyte)i);
			TemperatureControlButtons.Add(button);
		}
	}

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.Type == OccupantType.Building && occupant.HasFunction(BuildingFunction.ClimateControl);
	}

	public override unsafe void UpdateUi(World world, FieldOccupant occupant)
	{
		foreach (var button in TemperatureControlButtons)
		{
			// The toggle is recomputed from the stored temperature each frame, so only the
			// matching button looks pressed; a press then overrides it and stores the new value.
			button.Button.Toggle(button.ValueChange == occupant.Cold->ClimateControlTemperature);
			if (button.Button.Pressed())
			{
				button.Button.Toggle(true);
				occupant.Cold->ClimateControlTemperature = button.ValueChange;
			}
		}
	}
}
