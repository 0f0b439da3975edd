/*
 * Shows the temperature display for plants that grow and depend on temperature; it is initialised
 * from the plant's settings and refreshed from the occupant every frame.
 */
using UnityEngine;

public class PlantTemperatureSection : DetailDisplaySectionOccupant
{
	public PlantTemperatureDisplay TemperatureDisplay;
	public override void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		TemperatureDisplay.Init(world, occupant.Settings);
	}

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		if(occupant.Type != OccupantType.Plant || 
		   !occupant.Settings.Plant.HasFunction(PlantFunction.Growing) ||
		   !occupant.Settings.Plant.LifeCycle.TemperatureDependent)
			return false;
		
		return true;
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{
		TemperatureDisplay.UpdateUi(world, occupant);
	}
}
