/// <summary>
/// Kind of an info message; None is the zero default.
/// </summary>
public enum InfoMessageType
{
    None,
    Info,
    Warning,
    Error
}
