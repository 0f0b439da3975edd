/*
 * Shows a gathering building's efficiency as a whole percentage, counting only occupants in its
 * radius whose settings are in its gathering area list.
 */
using System;
using System.Linq;
using TMPro;

public class GathererSection : DetailDisplaySectionOccupant
{
	public TextMeshProUGUI EffiencyDisplay;

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.Type == OccupantType.Building && 
		       occupant.HasFunction(BuildingFunction.Gathering);
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{
		var efficiency = WorldUtil.GetGatheringEfficiencyInRadius(world, occupant,
			occupant.Settings.Building.Radius,
			o => occupant.Settings.Building.Gathering.AreaOccupants.Contains(o.Settings),
			out _);
		
		// The format rounds to a whole number: 0.756 shows as "76%", and 0 shows as "0%".
		EffiencyDisplay.text = (efficiency * 100f).ToString("##0") + "%";
	}
}
