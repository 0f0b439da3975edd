/// <summary>
/// Extra behaviour an occupant's settings can carry: called every update of the occupant and on
/// each change of its state.
/// </summary>
public interface ICustomBehaviour
{
    void OnUpdate(World world, FieldOccupant occupant);

    void OnStateChange(World world, FieldOccupant occupant, FieldOccupantState oldState, FieldOccupantState newState);
}
