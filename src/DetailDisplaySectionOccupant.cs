/*
 * Contract for occupant sections; the default Init disables the section's navigator when one is
 * set.
 */
using UnityEngine;

public abstract class DetailDisplaySectionOccupant : DetailDisplaySection
{
	public abstract bool ShouldBeVisible(World world, FieldOccupant occupant);
	public abstract void UpdateUi(World world, FieldOccupant occupant);

	public virtual void Init(World world, FieldOccupant occupant)
	{
		if (Navigator != null) Navigator.enabled = false;
	}
}
