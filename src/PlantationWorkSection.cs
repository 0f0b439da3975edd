/*
 * Lets the player choose whether a plantation both plants and harvests, or does only one of them,
 * mapped onto the occupant's plantation and collection flags. Init derives the starting choice
 * from the two flags. UpdateUi recomputes both flags from the chooser every frame and calls the
 * matching toggle only when a flag changes.
 */
using System.Linq;
using UnityEngine;

public class PlantationWorkSection : DetailDisplaySectionOccupant
{
	public ValueChooser PlantHarvestChooser;
	public Color ActivatedColor;
	public Color DeactivatedColor;
	/// <summary>
	/// Cached copies of the occupant flags, used to detect that the chooser has changed.
	/// </summary>
	private bool _shallHarvest;
	private bool _shallPlant;

	public override unsafe void Init(World world, FieldOccupant occupant)
	{
		_shallHarvest = occupant.Cold->CollectionEnabled;
		_shallPlant = occupant.Cold->PlantationEnabled;

		PlantHarvestChooser.Init("MainScene/DetailDisplay/PlantationWorkType/Work",
			typeof(PlantationWorkType).GetEnumValues().OfType<PlantationWorkType>().ToList());
		// Equal flags select PlantHarvest; otherwise plantation on means PlantOnly, and collection
		// on means HarvestOnly.
		PlantHarvestChooser.SetSelectedValue(
			_shallHarvest == _shallPlant
				? PlantationWorkType.PlantHarvest
				: (_shallPlant
					? PlantationWorkType.PlantOnly
					: PlantationWorkType.HarvestOnly));
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{
		PlantHarvestChooser.UpdateUi();
		var workType = PlantHarvestChooser.GetSelectedValue<PlantationWorkType>();

		var oldHarvestState = _shallHarvest;
		_shallHarvest = workType == PlantationWorkType.PlantHarvest || workType == PlantationWorkType.HarvestOnly;
		if (oldHarvestState != _shallHarvest)
		{
			FieldOccupantSystem.ToggleCollection(world, occupant, _shallHarvest);
		}

		var oldPlantState = _shallPlant;
		_shallPlant = workType == PlantationWorkType.PlantHarvest || workType == PlantationWorkType.PlantOnly;
		if (oldPlantState != _shallPlant)
		{
			FieldOccupantSystem.TogglePlantation(world, occupant, _shallPlant);
		}
	}

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.Settings.Type == OccupantType.Building 
			&& occupant.State == FieldOccupantState.Complete
			&& occupant.Settings.Building.HasFunction(BuildingFunction.Plantation) 
			&& occupant.Settings.Building.HasFunction(BuildingFunction.Collection);
	}

	private enum PlantationWorkType
	{
		PlantHarvest,
		PlantOnly,
		HarvestOnly
	}
}
