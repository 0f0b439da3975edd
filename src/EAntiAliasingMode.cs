/// <summary>
/// Anti-aliasing levels; Off is 0, the value EAntiAliasing.NoAA names.
/// </summary>
public enum EAntiAliasingMode
{
    Off,
    Normal,
    High
}
