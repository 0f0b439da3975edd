/// <summary>
/// The work an occupant currently runs (construction, production, growth...). Required counts
/// down from TotalWork to 0; Contractor work takes up to MaxWorkers workers in Workers.
/// </summary>
public struct Work
{
    public WorkType Type;
    public EmploymentType EmploymentType;
    public WorkUpdateType UpdateType;
    public float Required;
    public float TotalWork;
    public byte MaxWorkers;
    public byte WorkerCount;
    public WorkerIDBuffer Workers;

    /// <summary>
    /// Started once any progress is made: with TotalWork 10, Required 10 is not started but 9.5 is.
    /// </summary>
    public bool Started => Type != WorkType.None && Required < TotalWork;
    public bool Finished => Type != WorkType.None && Required <= 0f;
    /// <summary>
    /// Share of the work done, e.g. TotalWork 10 and Required 4 give 0.6; with no TotalWork it is 1
    /// when finished and 0 otherwise.
    /// </summary>
    public float Percentage => TotalWork > 0f ? UnityEngine.Mathf.Clamp01(1f - Required / TotalWork) : (Finished ? 1f : 0f);
    public int OpenPositions => Type == WorkType.None ? 0 : MaxWorkers - WorkerCount;

    public void Set(WorkType type, EmploymentType employment, float duration, int maxWorkers, WorkUpdateType updateType)
    {
        // Clear comes first so new work never keeps the workers, count or progress of the old one.
        Clear();
        Type = type;
        EmploymentType = employment;
        UpdateType = updateType;
        Required = duration;
        TotalWork = duration;
        // Clamped to the buffer's size so the value fits the byte and ReservePosition never
        // indexes past Workers.
        MaxWorkers = (byte) UnityEngine.Mathf.Clamp(maxWorkers, 0, WorkerIDBuffer.MaxWorkers);
    }

    public void Clear()
    {
        this = default;
    }

    public bool IsWorkingHere(WorkerID worker)
    {
        for (int i = 0; i < WorkerCount; i++)
        {
            if (Workers[i] == worker)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Takes a free position for the worker; true also when the worker already holds one.
    /// </summary>
    public bool ReservePosition(WorkerID worker, out int index)
    {
        // A worker who is already here gets its existing slot back, so reserving twice never adds
        // a duplicate.
        for (index = 0; index < WorkerCount; index++)
        {
            if (Workers[index] == worker)
                return true;
        }

        // Both the work's own limit and the buffer's capacity are checked; with MaxWorkers 0
        // nobody can join.
        if (WorkerCount >= MaxWorkers || WorkerCount >= WorkerIDBuffer.MaxWorkers)
        {
            index = -1;
            return false;
        }

        index = WorkerCount;
        Workers[WorkerCount++] = worker;
        return true;
    }

    public bool FreePosition(WorkerID worker)
    {
        for (int i = 0; i < WorkerCount; i++)
        {
            if (Workers[i] == worker)
            {
                // The last worker moves into the freed slot, so order is not kept: freeing A from
                // A, B, C leaves C, B.
                Workers[i] = Workers[WorkerCount - 1];
                Workers[WorkerCount - 1] = WorkerID.None;
                WorkerCount--;
                return true;
            }
        }

        return false;
    }
}
