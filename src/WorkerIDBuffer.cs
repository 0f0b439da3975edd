using System.Runtime.CompilerServices;

/// <summary>
/// Up to MaxWorkers worker ids; FixedElementField is the first.
/// </summary>
[InlineArray(OccupantSettings.MAX_WORKER_COUNT)]
public struct WorkerIDBuffer
{
    public const int MaxWorkers = OccupantSettings.MAX_WORKER_COUNT;
    public WorkerID FixedElementField;
}
