/// <summary>
/// Shows a section with no per-frame content for buildings in the clean-construction-site state.
/// </summary>
public class CleanConstructionSiteSection : DetailDisplaySectionOccupant
{
	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		return occupant.Type == OccupantType.Building
			&& occupant.State == FieldOccupantState.CleanConstructionSite;
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{ }
}
