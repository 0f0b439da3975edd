/*
 * Shows one resource progress bar per construction cost entry for a building blueprint. Init
 * destroys earlier bars and creates new ones. UpdateUi finds the bars among the children again and
 * refreshes them every frame.
 */
using UnityEngine;

public class MaterialGatherSection : DetailDisplaySectionOccupant
{
	public ResourceProgressBar MaterialBarPrefab;

	public override void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		foreach (var resourceProgressBar in gameObject.transform.GetComponentsInChildren<ResourceProgressBar>(true))
		{
			Destroy(resourceProgressBar.gameObject);
		}

		foreach (var resource in occupant.Settings.Building.ConstructionCost)
		{
			var resourceID = resource.Resource.ResourceID;
			var materialBar = Instantiate(MaterialBarPrefab, transform);
			// In the clean-construction-site state the bar gets the cost amount explicitly and its
			// progress is set manually to 0; otherwise it is set up from the resource and position
			// alone.
			if (occupant.State == FieldOccupantState.CleanConstructionSite)
			{
				materialBar.InitManual(world, resourceID.ID, occupant.Position, resource.Amount);
			}
			else
			{
				materialBar.Init(world, resourceID.ID, occupant.Position);
			}
		}
	}

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.Settings.Type == OccupantType.Building &&
			occupant.State == FieldOccupantState.Blueprint;
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{
		foreach (var bar in gameObject.transform.GetComponentsInChildren<ResourceProgressBar>(true))
		{
			if (occupant.State == FieldOccupantState.CleanConstructionSite)
			{
				bar.UpdateProgressManual(world, 0);
			}
			else
			{
				bar.UpdateProgress(world);
			}
		}
	}
}
