/// <summary>
/// Thresholds of ResourceSlot.Priority that the job system compares against.
/// </summary>
public static class ResourceSlotPriority
{
    /// <summary>At or below this a slot never asks for deliveries.</summary>
    public const Priority NeverNeeded = Priority.No;
    public const Priority Low = Priority.Low;
}
