/*
 * Raises one stat of the world's animal by Amount while a field occupant is Complete, and for
 * plants also while it is in Deconstruction. The stat drops by Amount again when the occupant
 * leaves either state.
 */
using System;

[Serializable]
public class ChangeAnimalStatsWhileActive : ICustomBehaviour
{
    public AnimalStatSetting Stat;
    public float Amount;

    public void OnUpdate(World world, FieldOccupant occupant) { }

    public void OnStateChange(World world, FieldOccupant occupant, FieldOccupantState oldState, FieldOccupantState newState)
    {
        if (newState == FieldOccupantState.Complete && oldState != FieldOccupantState.Complete)
        {
            world.Animal.Stats[(int)Stat.ID] += Amount;
        }

        //plants should give stat only during deconstruction, up to that point they should be usable
        else if (occupant.Type == OccupantType.Plant && newState == FieldOccupantState.Deconstruction && oldState != FieldOccupantState.Deconstruction)
        {
            world.Animal.Stats[(int)Stat.ID] += Amount;
        }

        // For a plant going from Complete to Deconstruction, the else-if above adds Amount and
        // this block subtracts it, so the bonus stays applied exactly once.
        if (oldState == FieldOccupantState.Complete && newState != FieldOccupantState.Complete)
        {
            world.Animal.Stats[(int)Stat.ID] -= Amount;
        }

        if (occupant.Type == OccupantType.Plant && oldState == FieldOccupantState.Deconstruction && newState != FieldOccupantState.Deconstruction)
        {
            world.Animal.Stats[(int)Stat.ID] -= Amount;
        }
    }
}
