/// <summary>
/// Camera view. The first three are the zoom levels in order (0 Strategy, 1 Animal, 2 Overview);
/// Follow tracks a target.
/// </summary>
public enum CameraMode : byte
{
    Strategy,
    Animal,
    Overview,
    Follow
}
