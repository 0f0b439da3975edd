/// <summary>
/// What the creature does. Stored as a byte in saves; IconSettings.MovementStateIcons is indexed by it.
/// </summary>
public enum AnimalMovementState : byte
{
    None,
    Undefined,
    Walking,
    Running,
    StandingStill,
    Resting,
    Sleeping,
    Eating,
    Shaking,
    Dead
}
