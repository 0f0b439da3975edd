/// <summary>
/// Worker death reasons in one byte; None is 0, the default.
/// </summary>
public enum EWorkerDeathReason : byte
{
    None,
    Starved,
    Poisoned,
    Scavenging
}
