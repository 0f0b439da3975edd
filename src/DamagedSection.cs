/*
 * Shows the rebuild cost for a building that has been damaged. Visibility follows the occupant's
 * was-damaged flag, but the cost grid appears only while the state is Damaged. The cost is
 * computed once per Init.
 */
using System.Linq;
using MSLib.Linq;
using UnityEngine;

public class DamagedSection : DetailDisplaySectionOccupant
{
	public GameObject CostGridTitle;
	public ResourceGrid CostGrid;
	private ResourceAmount[] _cost;

	public override void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		
		_cost = FieldOccupantUtil.GetRebuildCost(occupant);
		CostGrid.InitFromCost(world, _cost);
	}

	public override unsafe bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.Type == OccupantType.Building && occupant.Cold->WasDamaged;
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{
		// The section can stay visible after the building leaves the Damaged state; the title and
		// grid hide at that point.
		CostGridTitle.SetActive(occupant.State == FieldOccupantState.Damaged);
		CostGrid.gameObject.SetActive(occupant.State == FieldOccupantState.Damaged);
	}

	private unsafe bool HasAvailableResources(World world, FieldOccupant occupant, ResourceAmount[] cost)
	{
		return cost.All(c =>
		{ 
			return ResourceSystem.GetAvailableResourceAmount(world, c.Resource.ResourceID) >= c.Amount || ResourceSystem.GetResourceSlot(world, occupant.Position, c.Resource.ResourceID)->Amount >= c.Amount; 
		});
		
	}
}
