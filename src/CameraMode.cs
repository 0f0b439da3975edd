/// <summary>
/// Camera view. The three are the zoom levels in order (0 Strategy, 1 Animal, 2 Overview);
/// Follow is the ring menu actions' name for the village view the camera follows (Strategy).
/// </summary>
public enum CameraMode : byte
{
    Strategy,
    Animal,
    Overview,
    Follow = Strategy
}
