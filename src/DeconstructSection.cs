/*
 * For buildings being deconstructed or damaged, shows a grid with half of each construction cost
 * entry, computed once in Init.
 */
using System.Linq;
using UnityEngine;

public class DeconstructSection : DetailDisplaySectionOccupant
{
	public ResourceGrid ResourceGrid;

	public override void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		var costs = occupant.Settings.Building.ConstructionCost.ToArray();
		for (var i = 0; i < costs.Length; i++)
		{
			var c = costs[i];
			// Each amount is halved but kept at 1 or more: 10 becomes 5, and 1 stays 1.
			c.Amount = Mathf.Max(1, (c.Amount / 2));
			costs[i] = c;
		}

		ResourceGrid.InitFromCost(world, costs);
	}

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.Type == OccupantType.Building && 
		       (occupant.State == FieldOccupantState.Deconstruction ||
		        occupant.State == FieldOccupantState.Damaged);
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{

	}
}
