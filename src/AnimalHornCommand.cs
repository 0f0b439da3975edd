using UnityEngine;

/// <summary>
/// A horn command: asks the creature to change into DesiredMovementState.
/// </summary>
[CreateAssetMenu(fileName = "Horn Command", menuName = "Animal/Horn Command")]
public class AnimalHornCommand : AnimalCommand
{
    public AnimalMovementState DesiredMovementState;
}
