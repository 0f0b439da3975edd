/// <summary>
/// Worker animation; WorkerAnimation.Animations is indexed by it.
/// </summary>
public enum AnimationType : byte
{
    Idle,
    Walk,
    Work,
    Carry,
    Eat,
    Dead
}
