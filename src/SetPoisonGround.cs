/*
 * Poisons the ground around an occupant while it is Complete or in Deconstruction. It raises a
 * per-cell PoisonCount over its footprint grown by the radius and lowers it again on leaving.
 * Counts rather than flags let overlapping sources coexist, and a wider ring of cells is marked
 * dirty.
 */
using System;
using UnityEngine;

[Serializable]
public class SetPoisonGround : ICustomBehaviour
{
	public byte PoisonRadius = 1;

	public void OnUpdate(World world, FieldOccupant occupant)
	{

	}

	public unsafe void OnStateChange(World world, FieldOccupant occupant, FieldOccupantState currentState, FieldOccupantState newState)
	{
		bool oldActive = currentState == FieldOccupantState.Complete || currentState == FieldOccupantState.Deconstruction;
		bool newActive = newState == FieldOccupantState.Complete || newState == FieldOccupantState.Deconstruction;
		// A radius of 0 still counts as 1. With radius 1 and a 2x2 occupant, the poisoned rect
		// starts one cell before Position on each axis and spans 4x4, and the dirty rect spans
		// 8x8.
		int countToRemove = Mathf.Max(1, PoisonRadius);
		int countForDirty = countToRemove + 2;

		// Only a switch between inactive and active changes counts, so going from Complete to
		// Deconstruction leaves them untouched.
		if (oldActive != newActive)
		{
			if (newActive)
			{
				foreach (var pos in WorldIterators.GridRect(world, occupant.Position - countToRemove, occupant.Settings.Size + (countToRemove * 2)))
					world.Field(pos)->PoisonCount++;
			}
			else
			{
				foreach (var pos in WorldIterators.GridRect(world, occupant.Position - countToRemove, occupant.Settings.Size + (countToRemove * 2)))
					world.Field(pos)->PoisonCount--;
			}

			foreach (var pos in WorldIterators.GridRect(world, occupant.Position - countForDirty, occupant.Settings.Size + (countForDirty * 2)))
				world.Field(pos)->Dirty = true;
		}
	}
}
