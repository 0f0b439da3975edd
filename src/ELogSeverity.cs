/// <summary>
/// Two log entry severities: Normal (0) and Warning (1).
/// </summary>
public enum ELogSeverity
{
    Normal,
    Warning
}
