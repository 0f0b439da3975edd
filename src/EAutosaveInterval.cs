/// <summary>
/// Five autosave settings: Off (0) first, then Slow through VeryHigh.
/// </summary>
public enum EAutosaveInterval
{
    Off,
    Slow,
    Normal,
    High,
    VeryHigh
}
