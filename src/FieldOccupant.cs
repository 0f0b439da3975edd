using UnityEngine;

/// <summary>
/// Handle to one occupant: pointers to its hot and cold parts in the World's occupant store.
/// Valid until the occupant is deleted (deletion moves the last occupant into the freed slot).
/// </summary>
public unsafe struct FieldOccupant
{
    public FieldOccupant_Hot* Hot;
    public FieldOccupant_Cold* Cold;

    public FieldOccupant(FieldOccupant_Hot* hot, FieldOccupant_Cold* cold)
    {
        Hot = hot;
        Cold = cold;
    }

    public FieldOccupantID ID => Hot->ID;
    public GridPosition Position => Hot->Position;
    public OccupantSettings Settings => Hot->Settings;
    public OccupantType Type => Hot->Type;
    public int Seed => Hot->Seed;

    public FieldOccupantState State
    {
        get => Hot->State;
        set => Hot->State = value;
    }

    public bool Disabled
    {
        get => Hot->Disabled;
        set => Hot->Disabled = value;
    }

    public byte TargetWorkerCount
    {
        get => Cold->TargetWorkerCount;
        set => Cold->TargetWorkerCount = value;
    }

    public byte WorkerCount => Cold->WorkerCount;
    public ref WorkerIDBuffer Workers => ref Cold->Workers;

    public int CurrentProductionReservationVersion
    {
        get => Cold->CurrentProductionReservationVersion;
        set => Cold->CurrentProductionReservationVersion = value;
    }

    public bool HasFunction(BuildingFunction function) => Hot->HasFunction(function);
    public bool HasFunction(PlantFunction function) => Hot->HasFunction(function);

    public static bool operator ==(FieldOccupant a, FieldOccupant b) => a.Hot == b.Hot;
    public static bool operator !=(FieldOccupant a, FieldOccupant b) => a.Hot != b.Hot;
    public override bool Equals(object obj) => obj is FieldOccupant other && other.Hot == Hot;
    public override int GetHashCode() => ((long) Hot).GetHashCode();

    #region Work

    public void AddAutomatedWork(WorkType type, float duration, WorkUpdateType updateType = WorkUpdateType.Time)
    {
        Cold->Work.Set(type, EmploymentType.Automated, duration, 0, updateType);
    }

    /// <summary>
    /// Work done by the workers employed here. With resetPositions the employed workers do not
    /// take positions yet; otherwise they are entered as working at once.
    /// </summary>
    public void AddEmploymentWork(WorkType type, float duration, int maxWorkers, WorkUpdateType updateType, bool resetPositions = true)
    {
        Cold->Work.Set(type, EmploymentType.Employed, duration, maxWorkers, updateType);
        if (!resetPositions)
        {
            for (int i = 0; i < Cold->WorkerCount; i++)
            {
                Cold->Work.ReservePosition(Cold->Workers[i], out _);
            }
        }
    }

    /// <summary>
    /// Work any free worker may take as a contract job (construction, deconstruction...).
    /// </summary>
    public void AddContractWork(WorkType type, float duration, int maxWorkers, WorkUpdateType updateType)
    {
        Cold->Work.Set(type, EmploymentType.Contractor, duration, maxWorkers, updateType);
    }

    public void ClearWork()
    {
        Cold->Work.Clear();
    }

    /// <summary>
    /// Clears the work and every task of the workers that were working on it.
    /// </summary>
    public void ClearWorkAndCancelTasks(World world)
    {
        var work = Cold->Work;
        Cold->Work.Clear();
        for (int i = 0; i < work.WorkerCount; i++)
        {
            if (world.GetWorker(work.Workers[i], out var worker) && !worker.IsDead)
            {
                WorkerSystem.ClearAllTasks(worker, world);
            }
        }
    }

    #endregion

    #region Workers

    /// <summary>
    /// Adds an employee. The worker becomes employed (Employer) when its StartEmployment task
    /// runs.
    /// </summary>
    public bool AddWorker(WorkerID worker)
    {
        for (int i = 0; i < Cold->WorkerCount; i++)
        {
            if (Cold->Workers[i] == worker)
                return true;
        }

        if (Cold->WorkerCount >= WorkerIDBuffer.MaxWorkers)
            return false;

        Cold->Workers[Cold->WorkerCount++] = worker;
        return true;
    }

    public bool RemoveWorker(WorkerID worker)
    {
        Cold->Work.FreePosition(worker);
        for (int i = 0; i < Cold->WorkerCount; i++)
        {
            if (Cold->Workers[i] == worker)
            {
                Cold->Workers[i] = Cold->Workers[Cold->WorkerCount - 1];
                Cold->Workers[Cold->WorkerCount - 1] = WorkerID.None;
                Cold->WorkerCount--;
                return true;
            }
        }

        return false;
    }

    public bool AreAllWorkersEmployed(World world)
    {
        for (int i = 0; i < Cold->WorkerCount; i++)
        {
            if (!world.GetWorker(Cold->Workers[i], out var worker) || worker.Employer != ID)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Switches the job type of a worker management building. Employees that no longer fit are
    /// released by the building's next update.
    /// </summary>
    public void SwitchWorkerJobType(World world, WorkerJobType type)
    {
        Cold->WorkerJobType = type;
    }

    /// <summary>
    /// A newly completed production building starts with its first product.
    /// </summary>
    public void SetDefaultProductionIndex()
    {
        Cold->Production_ProductionIndex = 0;
    }

    /// <summary>
    /// Sets the occupant's job priority (0 no priority .. 3 highest), which jobs for it add to
    /// their own priority.
    /// </summary>
    public void SetPriority(World world, byte priority)
    {
        Cold->Priority = priority;
    }

    #endregion

    #region Positions

    /// <summary>
    /// Centre of the covered cells, e.g. position (4,4) with size (2,2) gives (4.5, 4.5).
    /// </summary>
    public Vector2 CalculateCenterPosition()
    {
        var size = Settings.Size;
        return new Vector2(Position.X + (size.X - 1) * 0.5f, Position.Y + (size.Y - 1) * 0.5f);
    }

    public Vector2 CalculateDoorPosition()
    {
        var settings = Settings;
        if (settings.NoDoor)
            return CalculateCenterPosition();
        return Position.ToVector2 + settings.SpritePivot + settings.DoorOffset;
    }

    public Vector2 CalculateSecondaryDoorPosition()
    {
        var settings = Settings;
        if (settings.NoDoor || !settings.HasSecondaryDoor)
            return CalculateDoorPosition();
        return Position.ToVector2 + settings.SpritePivot + settings.DoorOffsetSecondary;
    }

    /// <summary>
    /// The door nearer to the given position.
    /// </summary>
    public Vector2 CalculateDoorPosition(Vector2 from)
    {
        var door = CalculateDoorPosition();
        if (!Settings.HasSecondaryDoor)
            return door;
        var secondary = CalculateSecondaryDoorPosition();
        return (secondary - from).sqrMagnitude < (door - from).sqrMagnitude ? secondary : door;
    }

    #endregion
}
