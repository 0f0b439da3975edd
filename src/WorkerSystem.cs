using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the workers: their task chains step by step (walking, carrying, working, employment),
/// hunger and food, the idle checks the job system asks, and the animation frame each worker
/// shows. A chain is Worker.Task from SubTaskIndex on; NextTask follows it, and employed workers
/// ask their employer for the next chain when they run out.
/// </summary>
public static unsafe class WorkerSystem
{
    /// <summary>Distance in cells at which a walk counts as arrived.</summary>
    private const float ArriveDistance = 0.05f;
    /// <summary>Seconds a worker waits for a follow-up task before the chain ends.</summary>
    private const float FollowupTimeout = 3f;
    /// <summary>Seconds an employed worker with nothing to do waits inside before asking again.</summary>
    private const float EmployedWaitDuration = 2f;
    /// <summary>Seconds an eating worker sits with its food.</summary>
    private const float EatDuration = 2f;

    private enum StepResult
    {
        Running,
        Done,
        Failed
    }

    private static readonly List<Worker> _workers = new List<Worker>();

    #region Frame

    public static void Update(World world)
    {
        float deltaTime = world.Time.IsPaused ? 0f : world.Time.DeltaTime;
        _workers.Clear();
        _workers.AddRange(world.Workers.Values);
        foreach (Worker worker in _workers)
        {
            if (worker.IsDead)
            {
                // The body lies there for the worker type's DeathTime, then it is gone from view.
                if (!worker.Hidden && worker.Setting != null && world.Time.Time - worker.DeathTime >= worker.Setting.DeathTime)
                {
                    worker.Hidden = true;
                }
                continue;
            }
            if (deltaTime > 0f)
            {
                UpdateHunger(world, worker);
                UpdatePoison(world, worker, deltaTime);
                if (worker.IsDead)
                {
                    continue;
                }
                RunTasks(world, worker, deltaTime);
            }
            UpdateAnimation(world, worker, deltaTime);
        }
        if (deltaTime > 0f)
        {
            UpdateUpkeepAndProductivity(world);
            if (System.Math.Floor(world.Time.Time) != System.Math.Floor(world.Time.Time - deltaTime))
            {
                AssignHomes(world);
            }
        }
    }

    private static readonly Dictionary<FieldOccupantID, int> _residents = new Dictionary<FieldOccupantID, int>();

    /// <summary>
    /// Keeps every living worker in a home while beds are free: a worker whose home is gone (or
    /// no longer a finished house) moves out, and homeless workers move into the house with the
    /// most free beds.
    /// </summary>
    private static void AssignHomes(World world)
    {
        _residents.Clear();
        foreach (Worker worker in world.Workers.Values)
        {
            if (worker.Residence == FieldOccupantID.None)
            {
                continue;
            }
            if (worker.IsDead || !world.GetFieldOccupant(worker.Residence, out FieldOccupant home)
                || !home.HasFunction(BuildingFunction.Housing) || home.State != FieldOccupantState.Complete)
            {
                worker.Residence = FieldOccupantID.None;
                continue;
            }
            _residents.TryGetValue(worker.Residence, out int count);
            _residents[worker.Residence] = count + 1;
        }
        foreach (Worker worker in world.Workers.Values)
        {
            if (worker.IsDead || worker.Residence != FieldOccupantID.None)
            {
                continue;
            }
            FieldOccupantID best = FieldOccupantID.None;
            int bestFree = 0;
            for (int i = 0; i < world.FieldOccupants.Count; i++)
            {
                FieldOccupant house = world.FieldOccupants.GetByIndex(i);
                if (house.Type != OccupantType.Building || !house.HasFunction(BuildingFunction.Housing) || house.State != FieldOccupantState.Complete)
                {
                    continue;
                }
                _residents.TryGetValue(house.ID, out int residents);
                int free = house.Cold->Housing.Positions - residents;
                if (free > bestFree)
                {
                    bestFree = free;
                    best = house.ID;
                }
            }
            if (best == FieldOccupantID.None)
            {
                return;
            }
            worker.Residence = best;
            _residents.TryGetValue(best, out int taken);
            _residents[best] = taken + 1;
        }
    }

    private static void RunTasks(World world, Worker worker, float deltaTime)
    {
        // A few steps can finish in one frame (e.g. arriving, grabbing and turning to walk on).
        for (int guard = 0; guard < 8; guard++)
        {
            if (worker.Task == null || worker.SubTaskIndex >= worker.Task.Length)
            {
                if (!StartNextChain(world, worker))
                {
                    return;
                }
            }

            SubTask step = worker.Task[worker.SubTaskIndex];
            // A due meal interrupts working and waiting (nothing is carried then): the chain gives
            // back what it holds, and the meal comes next.
            if (worker.FoodTask != null && worker.CarryAmount == 0 && (step.Type == SubTaskType.Work || step.Type == SubTaskType.Wait))
            {
                ClearCurrentTaskAndAssignNext(worker, world);
                continue;
            }
            StepResult result = ExecuteStep(world, worker, step, deltaTime);
            if (result == StepResult.Running)
            {
                return;
            }
            if (result == StepResult.Failed)
            {
                ClearCurrentTaskAndAssignNext(worker, world);
                return;
            }
            worker.SubTaskIndex++;
            // Time is used up by the step that ran; instant steps let the next one start now.
            if (step.Type == SubTaskType.Move || step.Type == SubTaskType.Work || step.Type == SubTaskType.Wait)
            {
                deltaTime = 0f;
            }
        }
    }

    /// <summary>
    /// The chain ended: the food task, then the queued NextTask, then the employer's work, else
    /// the worker stays without a task (idle). False when there is nothing to run.
    /// </summary>
    private static bool StartNextChain(World world, Worker worker)
    {
        worker.Task = null;
        worker.SubTaskIndex = 0;
        worker.IdleTask = false;
        worker.TaskJobType = JobType.None;
        worker.CurrentTaskPriority = 0f;
        worker.CurrentTaskBasePrio = 0f;
        worker.CurrentTaskPriorityOccupant = FieldOccupantID.None;

        // Eating comes first so a worker that always has work queued still gets its meal.
        if (worker.FoodTask != null)
        {
            worker.Task = worker.FoodTask;
            worker.FoodTask = null;
            return true;
        }
        if (worker.NextTask != null)
        {
            worker.Task = worker.NextTask;
            worker.TaskJobType = worker.NextTaskJobType;
            worker.CurrentTaskPriority = worker.NextTaskPriority;
            worker.CurrentTaskBasePrio = worker.NextTaskBasePrio;
            worker.CurrentTaskPriorityOccupant = worker.NextTaskPriorityOccupant;
            ResetNextTask(worker);
            return true;
        }
        if (worker.Employer != FieldOccupantID.None)
        {
            SubTask[] employerTask = CreateEmployerTask(world, worker);
            if (employerTask != null && employerTask.Length > 0)
            {
                worker.Task = employerTask;
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Steps

    private static StepResult ExecuteStep(World world, Worker worker, SubTask step, float deltaTime)
    {
        bool firstFrame = !step.Started;
        if (firstFrame)
        {
            step.Started = true;
            step.StartTime = world.Time.Time;
        }

        switch (step.Type)
        {
            case SubTaskType.Move:
                return ExecuteMove(world, worker, step, deltaTime, firstFrame);
            case SubTaskType.GrabResource:
                return ExecuteGrab(world, worker, step);
            case SubTaskType.PlaceResource:
                return ExecutePlace(world, worker, step);
            case SubTaskType.DiscardResource:
                worker.CarryAmount = Mathf.Max(0, worker.CarryAmount - step.Amount);
                return StepResult.Done;
            case SubTaskType.DeleteOccupant:
                if (world.GetFieldOccupant(step.Target, out FieldOccupant deleted) && deleted.State != FieldOccupantState.Delete)
                {
                    WorldUtil.DeleteOccupant(world, deleted);
                }
                return StepResult.Done;
            case SubTaskType.SpawnResourceStack:
                SpawnStack(world, step);
                return StepResult.Done;
            case SubTaskType.StartEmployment:
                return ExecuteEmployment(world, worker, step, true);
            case SubTaskType.EndEmployment:
                return ExecuteEmployment(world, worker, step, false);
            case SubTaskType.CollectPlant:
                return ExecuteCollectPlant(world, worker, step);
            case SubTaskType.Work:
                return ExecuteWork(world, worker, step, deltaTime);
            case SubTaskType.Wait:
                worker.Hidden = step.Hidden;
                return world.Time.Time - step.StartTime >= step.Duration ? StepResult.Done : StepResult.Running;
            case SubTaskType.Eat:
                return ExecuteEat(world, worker, step);
            case SubTaskType.WaitForFollowupTask:
                return ExecuteWaitForFollowup(world, worker, step);
            case SubTaskType.SpawnOccupant:
                return FieldOccupantSystem.PlantSeed(world, step.Target, step.GridPosition) ? StepResult.Done : StepResult.Failed;
            case SubTaskType.GatherResource:
                worker.Hidden = step.Hidden;
                if (world.Time.Time - step.StartTime < step.Duration)
                {
                    return StepResult.Running;
                }
                if (world.GetFieldOccupant(step.Target, out FieldOccupant gatherer))
                {
                    FieldOccupantSystem.GatherResources(world, gatherer);
                }
                return StepResult.Done;
            default:
                return StepResult.Done;
        }
    }

    private static StepResult ExecuteMove(World world, Worker worker, SubTask step, float deltaTime, bool firstFrame)
    {
        if (firstFrame)
        {
            // Hidden moves skip the walk when the worker already is inside the target.
            if (step.Hidden && worker.Hidden && IsAtTarget(world, worker, step))
            {
                return StepResult.Done;
            }
            worker.Hidden = false;
            step.Path = new List<Vector2> { step.Position };
        }
        if (step.Path == null || step.Path.Count == 0)
        {
            step.Path = new List<Vector2> { step.Position };
        }

        Vector2 waypoint = step.Path[step.Path.Count - 1];
        Vector2 toTarget = waypoint - worker.Position;
        float distance = toTarget.magnitude;
        float travel = worker.GetMovementSpeed(world) * deltaTime;
        if (distance > 0.0001f)
        {
            worker.AnimationFlipped = toTarget.x < 0f;
        }
        if (travel >= distance || distance <= ArriveDistance)
        {
            worker.Position = waypoint;
            step.Path.RemoveAt(step.Path.Count - 1);
            if (step.Path.Count > 0)
            {
                return StepResult.Running;
            }
            if (step.Hidden)
            {
                worker.Hidden = true;
            }
            return StepResult.Done;
        }
        worker.Position += toTarget / distance * travel;
        return StepResult.Running;
    }

    private static bool IsAtTarget(World world, Worker worker, SubTask step)
    {
        if (world.GetFieldOccupant(step.Target, out FieldOccupant occupant))
        {
            return worker.Employer == occupant.ID || (worker.Position - occupant.CalculateDoorPosition(worker.Position)).magnitude <= 0.5f;
        }
        return (worker.Position - step.Position).magnitude <= ArriveDistance;
    }

    private static StepResult ExecuteGrab(World world, Worker worker, SubTask step)
    {
        if (!world.InBounds(step.GridPosition))
        {
            return StepResult.Failed;
        }
        ResourceSlot* slot = world.ResourceSlot(step.Resource, step.GridPosition);
        if (worker.CarryAmount > 0 && worker.CarryingResource != step.Resource)
        {
            DropCarriedResources(world, worker);
        }
        if (!slot->TryRemoveReservedResources(world, FieldOccupantID.None, step.Amount, step.SlotVersion))
        {
            return StepResult.Failed;
        }
        worker.CarryingResource = step.Resource;
        worker.CarryAmount += step.Amount;
        return StepResult.Done;
    }

    private static StepResult ExecutePlace(World world, Worker worker, SubTask step)
    {
        if (worker.CarryAmount <= 0 || worker.CarryingResource != step.Resource || !world.InBounds(step.GridPosition))
        {
            // The failed chain gives back this step's reservation with the rest.
            return StepResult.Failed;
        }
        ResourceSlot* slot = world.ResourceSlot(step.Resource, step.GridPosition);
        int amount = Mathf.Min(step.Amount, worker.CarryAmount);
        if (!slot->TryAddReservedResources(world, FieldOccupantID.None, amount, step.SlotVersion))
        {
            // The destination changed meanwhile; the goods are put down where the worker stands.
            DropCarriedResources(world, worker);
            return StepResult.Failed;
        }
        if (amount < step.Amount)
        {
            slot->TryRemoveStorageReservation(world, FieldOccupantID.None, step.Amount - amount, step.SlotVersion);
        }
        worker.CarryAmount -= amount;
        return StepResult.Done;
    }

    private static void SpawnStack(World world, SubTask step)
    {
        // The cells were claimed under the reserved id when the job was made; the stack itself is
        // created through the normal resource stack creation on the same spot.
        if (step.ReservedID != FieldOccupantID.None)
        {
            GridPosition size = step.Resource.Setting.ResourceStackOccupant.Size;
            WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, step.GridPosition, size, step.ReservedID);
            world.FieldOccupants.FreeEntityID(step.ReservedID);
        }
        if (step.Amount > 0)
        {
            WorldUtil.CreateResourceStacks(world, step.GridPosition, step.Resource, step.Amount, Priority.High);
        }
    }

    private static StepResult ExecuteEmployment(World world, Worker worker, SubTask step, bool start)
    {
        if (!world.GetFieldOccupant(step.Target, out FieldOccupant occupant))
        {
            if (!start)
            {
                worker.Employer = FieldOccupantID.None;
                worker.Hidden = false;
                return StepResult.Done;
            }
            return StepResult.Failed;
        }
        worker.Hidden = step.Hidden;
        if (world.Time.Time - step.StartTime < step.Duration)
        {
            return StepResult.Running;
        }
        if (start)
        {
            occupant.AddWorker(worker.ID);
            worker.Employer = occupant.ID;
        }
        else
        {
            if (worker.Employer == occupant.ID)
            {
                worker.Employer = FieldOccupantID.None;
            }
            occupant.RemoveWorker(worker.ID);
            worker.Hidden = false;
        }
        return StepResult.Done;
    }

    private static StepResult ExecuteCollectPlant(World world, Worker worker, SubTask step)
    {
        if (!world.GetFieldOccupant(step.Target, out FieldOccupant plant) || plant.State != FieldOccupantState.Complete)
        {
            return StepResult.Failed;
        }
        plant.Cold->CollectionJobTaken = true;
        // An employer's tool, in use, makes the collecting faster, as it makes production faster.
        float productivityModifier = 0f;
        if (world.GetFieldOccupant(worker.Employer, out FieldOccupant employer) && FieldOccupantUtil.UsesTool(employer)
            && FieldOccupantUtil.UseTool(employer, world, employer.Settings.Building.Tool.ToolConsumptionPerAction))
        {
            productivityModifier = employer.Settings.Building.Tool.ToolProductivityGain;
        }
        FieldOccupantSystem.StartCollecting(world, plant, worker, productivityModifier);
        return plant.Cold->Work.Type == WorkType.Collect ? StepResult.Done : StepResult.Failed;
    }

    private static StepResult ExecuteWork(World world, Worker worker, SubTask step, float deltaTime)
    {
        FieldOccupant occupant;
        bool found = step.Target != FieldOccupantID.None
            ? world.GetFieldOccupant(step.Target, out occupant)
            : world.GetFieldOccupant(step.GridPosition, out occupant);
        if (!found || occupant.State == FieldOccupantState.Delete)
        {
            // The work is gone with its occupant (e.g. the collected plant was removed).
            return StepResult.Done;
        }
        Work* work = &occupant.Cold->Work;
        if (work->Type == WorkType.None || work->Finished || (step.Target != FieldOccupantID.None && work->Type != step.WorkType))
        {
            work->FreePosition(worker.ID);
            return StepResult.Done;
        }
        if (work->EmploymentType != EmploymentType.Automated && !work->ReservePosition(worker.ID, out _))
        {
            return StepResult.Failed;
        }
        if (occupant.Disabled && work->UpdateType != WorkUpdateType.Time)
        {
            return StepResult.Running;
        }

        // Automated work runs by itself (the worker only stays for it); other work is done by the
        // workers on it, each adding its productivity.
        if (work->EmploymentType != EmploymentType.Automated)
        {
            float progress = 0f;
            switch (work->UpdateType)
            {
                case WorkUpdateType.Time:
                    // Contract work goes faster with each worker on it; employed work (production,
                    // missions) takes its time, its workers' productivity averaged.
                    progress = deltaTime * GetWorkerProductivity(world, worker);
                    if (work->EmploymentType == EmploymentType.Employed)
                    {
                        progress /= Mathf.Max(1, (int)work->WorkerCount);
                    }
                    break;
                case WorkUpdateType.Heartbeat:
                    // One unit per heartbeat, shared by the workers on it.
                    progress = world.Animal.LastHeartbeatTime == world.Time.Time ? 1f / Mathf.Max(1, (int)work->WorkerCount) : 0f;
                    break;
                case WorkUpdateType.Poop:
                    progress = world.Animal.LastPoopTime == world.Time.Time ? 1f / Mathf.Max(1, (int)work->WorkerCount) : 0f;
                    break;
            }
            work->Required = Mathf.MoveTowards(work->Required, 0f, progress);
        }
        if (work->Finished)
        {
            work->FreePosition(worker.ID);
            return StepResult.Done;
        }
        return StepResult.Running;
    }

    private static StepResult ExecuteEat(World world, Worker worker, SubTask step)
    {
        worker.IsEating = true;
        if (world.Time.Time - step.StartTime < step.Duration)
        {
            return StepResult.Running;
        }
        worker.IsEating = false;
        if (worker.CarryAmount > 0 && worker.CarryingResource == step.Resource)
        {
            worker.CarryAmount = Mathf.Max(0, worker.CarryAmount - step.Amount);
            worker.Hunger = 0;
            worker.LastMealTime = world.Time.Time;
        }
        return StepResult.Done;
    }

    /// <summary>
    /// Looks for the work that naturally follows the chain: the stacks of a collected plant to
    /// carry away, or more material for the construction site that was just supplied.
    /// </summary>
    private static StepResult ExecuteWaitForFollowup(World world, Worker worker, SubTask step)
    {
        SubTask[] followup = FindFollowupTask(world, worker);
        if (followup != null)
        {
            ReplaceCurrentTask(world, worker, followup);
            return StepResult.Running;
        }
        return world.Time.Time - step.StartTime >= FollowupTimeout ? StepResult.Done : StepResult.Running;
    }

    private static SubTask[] FindFollowupTask(World world, Worker worker)
    {
        if (worker.Task == null)
        {
            return null;
        }
        for (int i = worker.SubTaskIndex - 1; i >= 0; i--)
        {
            SubTask previous = worker.Task[i];
            if (previous.Type == SubTaskType.CollectPlant)
            {
                // The stacks of the plant appear on its cells once the collection finished.
                GridPosition corner = new GridPosition(previous.GridPosition.X - 2, previous.GridPosition.Y - 2);
                foreach (GridPosition position in WorldIterators.GridRect(world, corner, new GridPosition(5, 5)))
                {
                    if (!world.GetFieldOccupant(position, out FieldOccupant stack) || stack.Type != OccupantType.ResourceStack)
                    {
                        continue;
                    }
                    ResourceSlot* slot = world.ResourceSlot(stack.Cold->StackedResource, stack.Position);
                    SubTask[] tasks = FieldOccupantSystem.CreateStoreHarvestTask(world, worker, slot, stack.Position);
                    if (tasks != null)
                    {
                        return tasks;
                    }
                }
                return null;
            }
            if (previous.Type == SubTaskType.PlaceResource && world.InBounds(previous.GridPosition))
            {
                ResourceSlot* destination = world.ResourceSlot(previous.Resource, previous.GridPosition);
                if (destination->BucketStorageAmount > 0 && world.GetFieldOccupant(previous.GridPosition, out FieldOccupant site)
                    && site.State == FieldOccupantState.MaterialGather)
                {
                    return JobSystem.CreateFetchResourceTask(world, worker, destination, previous.GridPosition);
                }
                return null;
            }
        }
        return null;
    }

    #endregion

    #region Scheduling

    /// <summary>
    /// Gives the worker a chain. It becomes the current task when the worker has none (or only
    /// an idle walk) or when it outranks the current one, else it is queued as NextTask if it
    /// outranks the queued one. A chain that is not taken gives its reservations back.
    /// </summary>
    public static bool ScheduleTask(Worker worker, World world, SubTask[] tasks, JobType jobType = JobType.None,
        float totalPriority = 0f, float basePriority = 0f, FieldOccupantID priorityOccupant = default, float distance = 0f)
    {
        if (tasks == null || tasks.Length == 0)
        {
            return false;
        }
        if (worker.IsDead)
        {
            ReleaseTasks(world, worker, tasks, 0);
            return false;
        }

        bool asCurrent = worker.Task == null || worker.IdleTask
                         || (CanTaskBeCancelledForHigherPrio(worker, totalPriority, priorityOccupant) && worker.CarryAmount <= 0);
        if (asCurrent)
        {
            if (worker.Task != null)
            {
                ReleaseTasks(world, worker, worker.Task, worker.SubTaskIndex);
            }
            worker.Task = tasks;
            worker.SubTaskIndex = 0;
            worker.IdleTask = false;
            worker.TaskJobType = jobType;
            worker.CurrentTaskPriority = totalPriority;
            worker.CurrentTaskBasePrio = basePriority;
            worker.CurrentTaskPriorityOccupant = priorityOccupant;
        }
        else if (worker.NextTask == null || worker.NextTaskPriority < totalPriority)
        {
            if (worker.NextTask != null)
            {
                ReleaseTasks(world, worker, worker.NextTask, 0);
            }
            worker.NextTask = tasks;
            worker.NextTaskJobType = jobType;
            worker.NextTaskPriority = totalPriority;
            worker.NextTaskBasePrio = basePriority;
            worker.NextTaskPriorityOccupant = priorityOccupant;
        }
        else
        {
            ReleaseTasks(world, worker, tasks, 0);
            return false;
        }

        // A plant counts as taken and a contract position as filled as soon as a worker is on the
        // way, so no second job is made for them.
        foreach (SubTask task in tasks)
        {
            if (task.Type == SubTaskType.CollectPlant && world.GetFieldOccupant(task.Target, out FieldOccupant plant))
            {
                plant.Cold->CollectionJobTaken = true;
            }
            if (task.Type == SubTaskType.Work && world.GetFieldOccupant(task.Target, out FieldOccupant site)
                && site.Cold->Work.EmploymentType == EmploymentType.Contractor && site.Cold->Work.Type == task.WorkType)
            {
                site.Cold->Work.ReservePosition(worker.ID, out _);
            }
        }
        return true;
    }

    private static void ReplaceCurrentTask(World world, Worker worker, SubTask[] tasks)
    {
        worker.Task = tasks;
        worker.SubTaskIndex = 0;
        worker.IdleTask = false;
    }

    /// <summary>
    /// A walk to a random free spot within radius cells, for a worker with nothing to do (e.g. a
    /// newly born one leaving the building). It is an idle task, so any job replaces it.
    /// </summary>
    public static bool TryAssignRandomMoveTask(Worker worker, World world, float radius)
    {
        if (worker == null || worker.IsDead || (worker.Task != null && !worker.IdleTask))
        {
            return false;
        }
        for (int tries = 0; tries < 10; tries++)
        {
            Vector2 target = worker.Position + Random.insideUnitCircle * radius;
            GridPosition cell = new GridPosition(target);
            if (!world.InBounds(cell) || world.Field(cell)->Blocked)
            {
                continue;
            }
            if (world.GetFieldOccupant(cell, out FieldOccupant occupant) && occupant.Type == OccupantType.Building)
            {
                continue;
            }
            if (worker.Task != null)
            {
                ReleaseTasks(world, worker, worker.Task, worker.SubTaskIndex);
            }
            worker.Task = new[] { SubTask.Move(target) };
            worker.SubTaskIndex = 0;
            worker.IdleTask = true;
            worker.TaskJobType = JobType.None;
            worker.CurrentTaskPriority = 0f;
            worker.CurrentTaskBasePrio = 0f;
            worker.CurrentTaskPriorityOccupant = FieldOccupantID.None;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The chain the employer gives a worker that has nothing queued: production (or the
    /// fetching it needs), collecting, planting, gathering or mining, the building's running
    /// employed work, else a short wait inside.
    /// </summary>
    private static SubTask[] CreateEmployerTask(World world, Worker worker)
    {
        if (!world.GetFieldOccupant(worker.Employer, out FieldOccupant employer) || employer.State == FieldOccupantState.Delete)
        {
            worker.Employer = FieldOccupantID.None;
            worker.Hidden = false;
            return null;
        }
        if (employer.HasFunction(BuildingFunction.WorkerManagement))
        {
            // A worker post only sorts its workers into job types; they take free jobs.
            return null;
        }
        if (employer.State == FieldOccupantState.Complete && !employer.Disabled)
        {
            if (employer.HasFunction(BuildingFunction.Production))
            {
                ErrorMessage error = ErrorMessage.None;
                SubTask[] production = FieldOccupantSystem.StartProductionOrCreateJob(world, employer, worker, ref error);
                if (error != ErrorMessage.None)
                {
                    employer.Cold->UpdateError = error;
                }
                if (production != null)
                {
                    return production;
                }
            }
            // The staffed work of collecting, planting, gathering and mining buildings.
            SubTask[] staffed = FieldOccupantSystem.CreateCollectionJob(world, employer, worker)
                                ?? FieldOccupantSystem.CreatePlantationJob(world, employer, worker)
                                ?? FieldOccupantSystem.CreateGatheringJob(world, employer, worker)
                                ?? FieldOccupantSystem.StartMiningOrCreateJob(world, employer, worker);
            if (staffed != null)
            {
                return staffed;
            }
            Work work = employer.Cold->Work;
            if (work.Type != WorkType.None && work.EmploymentType == EmploymentType.Employed && !work.Finished
                && (work.IsWorkingHere(worker.ID) || work.OpenPositions > 0))
            {
                return new[]
                {
                    SubTask.MoveHiddenIfNecessary(worker, employer),
                    SubTask.Work(employer.ID, work.Type)
                };
            }
        }
        return new[]
        {
            SubTask.MoveHiddenIfNecessary(worker, employer),
            SubTask.Wait(EmployedWaitDuration, true)
        };
    }

    #endregion

    #region Clearing

    /// <summary>
    /// Drops the current, queued and food chains with their reservations; carried goods are put
    /// down as a stack where the worker stands.
    /// </summary>
    public static void ClearAllTasks(Worker worker, World world)
    {
        if (worker.Task != null)
        {
            ReleaseTasks(world, worker, worker.Task, worker.SubTaskIndex);
        }
        if (worker.NextTask != null)
        {
            ReleaseTasks(world, worker, worker.NextTask, 0);
        }
        if (worker.FoodTask != null)
        {
            ReleaseTasks(world, worker, worker.FoodTask, 0);
        }
        worker.Task = null;
        worker.SubTaskIndex = 0;
        worker.IdleTask = false;
        worker.TaskJobType = JobType.None;
        worker.CurrentTaskPriority = 0f;
        worker.CurrentTaskBasePrio = 0f;
        worker.CurrentTaskPriorityOccupant = FieldOccupantID.None;
        worker.FoodTask = null;
        worker.IsEating = false;
        ResetNextTask(worker);
        DropCarriedResources(world, worker);
        worker.Hidden = false;
    }

    public static void ClearCurrentTaskAndAssignNext(Worker worker, World world)
    {
        if (worker.Task != null)
        {
            ReleaseTasks(world, worker, worker.Task, worker.SubTaskIndex);
        }
        worker.IsEating = false;
        DropCarriedResources(world, worker);
        StartNextChain(world, worker);
    }

    public static void ClearNextTask(Worker worker, World world)
    {
        if (worker.NextTask != null)
        {
            ReleaseTasks(world, worker, worker.NextTask, 0);
        }
        ResetNextTask(worker);
    }

    private static void ResetNextTask(Worker worker)
    {
        worker.NextTask = null;
        worker.NextTaskJobType = JobType.None;
        worker.NextTaskPriority = 0f;
        worker.NextTaskBasePrio = 0f;
        worker.NextTaskPriorityOccupant = FieldOccupantID.None;
    }

    /// <summary>
    /// Gives back what the steps from index on still hold: slot reservations, taken plants,
    /// work positions, claimed cells and promised employment.
    /// </summary>
    private static void ReleaseTasks(World world, Worker worker, SubTask[] tasks, int from)
    {
        for (int i = Mathf.Max(0, from); i < tasks.Length; i++)
        {
            ReleaseStep(world, worker, tasks[i]);
        }
    }

    private static void ReleaseStep(World world, Worker worker, SubTask step)
    {
        switch (step.Type)
        {
            case SubTaskType.GrabResource:
                if (world.InBounds(step.GridPosition))
                {
                    world.ResourceSlot(step.Resource, step.GridPosition)->TryRemoveResourceReservation(world, FieldOccupantID.None, step.Amount, step.SlotVersion);
                }
                break;
            case SubTaskType.PlaceResource:
                if (world.InBounds(step.GridPosition))
                {
                    world.ResourceSlot(step.Resource, step.GridPosition)->TryRemoveStorageReservation(world, FieldOccupantID.None, step.Amount, step.SlotVersion);
                }
                break;
            case SubTaskType.CollectPlant:
                if (world.GetFieldOccupant(step.Target, out FieldOccupant plant))
                {
                    if (step.Started && plant.State == FieldOccupantState.Deconstruction && plant.Cold->Work.Type == WorkType.Collect)
                    {
                        FieldOccupantSystem.StopCollecting(world, plant, false);
                    }
                    plant.Cold->CollectionJobTaken = false;
                }
                break;
            case SubTaskType.Work:
                FieldOccupant workOccupant;
                bool found = step.Target != FieldOccupantID.None
                    ? world.GetFieldOccupant(step.Target, out workOccupant)
                    : world.GetFieldOccupant(step.GridPosition, out workOccupant);
                if (found)
                {
                    workOccupant.Cold->Work.FreePosition(worker.ID);
                }
                break;
            case SubTaskType.SpawnResourceStack:
                if (step.ReservedID != FieldOccupantID.None)
                {
                    GridPosition size = step.Resource.Setting.ResourceStackOccupant.Size;
                    WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, step.GridPosition, size, step.ReservedID);
                    world.FieldOccupants.FreeEntityID(step.ReservedID);
                }
                break;
            case SubTaskType.StartEmployment:
                if (worker.Employer != step.Target && world.GetFieldOccupant(step.Target, out FieldOccupant employer))
                {
                    employer.RemoveWorker(worker.ID);
                }
                break;
        }
    }

    private static void DropCarriedResources(World world, Worker worker)
    {
        if (worker.CarryAmount > 0)
        {
            GridPosition cell = new GridPosition(worker.Position);
            if (world.InBounds(cell))
            {
                WorldUtil.CreateResourceStacks(world, cell, worker.CarryingResource, worker.CarryAmount, Priority.High);
            }
        }
        worker.CarryAmount = 0;
    }

    #endregion

    #region Queries

    /// <summary>
    /// Alive and with nothing to do but an idle walk.
    /// </summary>
    public static bool IsIdle(Worker worker)
    {
        return !worker.IsDead && (worker.Task == null || worker.IdleTask) && worker.NextTask == null && worker.FoodTask == null;
    }

    /// <summary>
    /// Not employed and not on the way to an employment.
    /// </summary>
    public static bool IsUnemployed(Worker worker, World world)
    {
        if (worker.Employer != FieldOccupantID.None && world.GetFieldOccupant(worker.Employer, out _))
        {
            return false;
        }
        return !worker.HasTask(SubTaskType.StartEmployment) && !worker.HasFutureTask(SubTaskType.StartEmployment);
    }

    /// <summary>
    /// Whether the job system may hand the worker jobs: alive, not waiting for the doctor, and
    /// not bound to a building (workers of a worker post count as free).
    /// </summary>
    public static bool IsFreeForSchedule(Worker worker, World world)
    {
        if (worker.IsDead || worker.WaitingForDoctor || worker.Setting == null)
        {
            return false;
        }
        if (worker.Employer == FieldOccupantID.None)
        {
            return !worker.HasTask(SubTaskType.StartEmployment) && !worker.HasTask(SubTaskType.EndEmployment);
        }
        return world.GetFieldOccupant(worker.Employer, out FieldOccupant employer) && employer.HasFunction(BuildingFunction.WorkerManagement);
    }

    /// <summary>
    /// For free workers: their job type and whether a worker post gives it.
    /// </summary>
    public static bool GetFreeWorkerJobType(Worker worker, World world, out WorkerJobType jobType, out bool useWorkerPost)
    {
        useWorkerPost = false;
        jobType = WorkerJobType.General;
        if (!IsFreeForSchedule(worker, world))
        {
            return false;
        }
        useWorkerPost = worker.Employer != FieldOccupantID.None;
        jobType = worker.GetWorkerType(world);
        return true;
    }

    /// <summary>
    /// A running chain gives way to a job of higher priority unless it already holds goods or
    /// waits for its follow-up, or the job is for the same occupant.
    /// </summary>
    public static bool CanTaskBeCancelledForHigherPrio(Worker worker, float totalPriority, FieldOccupantID priorityOccupant)
    {
        if (worker.Task == null || worker.IdleTask)
        {
            return true;
        }
        if (worker.CarryAmount > 0 || worker.HasTask(SubTaskType.WaitForFollowupTask) || worker.IsEating)
        {
            return false;
        }
        if (priorityOccupant != FieldOccupantID.None && priorityOccupant == worker.CurrentTaskPriorityOccupant)
        {
            return false;
        }
        return worker.CurrentTaskPriority < totalPriority;
    }

    /// <summary>
    /// A worker who waits for the doctor drops its work (the doctor finds it where it stands).
    /// </summary>
    public static bool ShouldCancelTaskWhileWaitingForDoctor(Worker worker, World world)
    {
        return worker.WaitingForDoctor && ((worker.Task != null && !worker.IdleTask) || worker.NextTask != null);
    }

    /// <summary>
    /// Seconds until the current and queued chains are done, and where the worker then stands.
    /// Walks count at the worker's speed, waits and employment delays by their time, work by its
    /// remaining amount shared by the workers on it.
    /// </summary>
    public static float CalculateRemainingTaskDurationAndPosition(Worker worker, World world, out Vector2 endPosition)
    {
        endPosition = worker.Position;
        float duration = 0f;
        if (worker.Task != null && !worker.IdleTask)
        {
            duration += EstimateChain(world, worker, worker.Task, worker.SubTaskIndex, ref endPosition);
        }
        if (worker.NextTask != null)
        {
            duration += EstimateChain(world, worker, worker.NextTask, 0, ref endPosition);
        }
        return duration;
    }

    /// <summary>
    /// Seconds the pending food chain takes after the queued work, and where it ends.
    /// </summary>
    public static float CalculateFoodTaskDurationAndPosition(Worker worker, World world, out Vector2 endPosition)
    {
        CalculateRemainingTaskDurationAndPosition(worker, world, out endPosition);
        if (worker.FoodTask == null)
        {
            return 0f;
        }
        return EstimateChain(world, worker, worker.FoodTask, 0, ref endPosition);
    }

    /// <summary>
    /// The cost of a straight walk: its length, the stretches on poisoned ground counted
    /// GroundPoisonWalkCostMultiplier times.
    /// </summary>
    public static float GetWalkCost(World world, Vector2 from, Vector2 to)
    {
        float length = (to - from).magnitude;
        UpkeepSettings upkeep = Game.Settings.UpkeepSettings;
        if (upkeep == null || length <= 0f)
        {
            return length;
        }
        // Half-cell pieces, each costed on the cell its middle lies in.
        int pieces = Mathf.CeilToInt(length * 2f);
        float cost = 0f;
        for (int i = 0; i < pieces; i++)
        {
            GridPosition cell = new GridPosition(Vector2.Lerp(from, to, (i + 0.5f) / pieces));
            bool poisoned = world.InBounds(cell) && world.Field(cell)->PoisonCount > 0;
            cost += length / pieces * (poisoned ? upkeep.GroundPoisonWalkCostMultiplier : 1f);
        }
        return cost;
    }

    private static float EstimateChain(World world, Worker worker, SubTask[] tasks, int from, ref Vector2 position)
    {
        float speed = Mathf.Max(0.01f, worker.GetMovementSpeed(world));
        float duration = 0f;
        for (int i = Mathf.Max(0, from); i < tasks.Length; i++)
        {
            SubTask step = tasks[i];
            float elapsed = step.Started ? (float)(world.Time.Time - step.StartTime) : 0f;
            switch (step.Type)
            {
                case SubTaskType.Move:
                    duration += (step.Position - position).magnitude / speed;
                    position = step.Position;
                    break;
                case SubTaskType.Wait:
                case SubTaskType.GatherResource:
                case SubTaskType.StartEmployment:
                case SubTaskType.EndEmployment:
                case SubTaskType.Eat:
                    duration += Mathf.Max(0f, step.Duration - elapsed);
                    break;
                case SubTaskType.Work:
                    FieldOccupant occupant;
                    bool found = step.Target != FieldOccupantID.None
                        ? world.GetFieldOccupant(step.Target, out occupant)
                        : world.GetFieldOccupant(step.GridPosition, out occupant);
                    if (found && occupant.Cold->Work.Type != WorkType.None)
                    {
                        Work work = occupant.Cold->Work;
                        int workers = Mathf.Max(1, (int)work.WorkerCount + (work.IsWorkingHere(worker.ID) ? 0 : 1));
                        duration += work.EmploymentType == EmploymentType.Contractor ? work.Required / workers : work.Required;
                    }
                    break;
            }
        }
        return duration;
    }

    #endregion

    #region Needs, hunger and productivity

    /// <summary>
    /// The worker's standing on a need, on the scale of NeedFulfillmentSetting.ThresholdToFulfill:
    /// housing quality of its home, the number of kinds of processed food in stock (food
    /// quality) and the number of kinds of food in stock (variety).
    /// </summary>
    public static float GetNeedStatus(World world, Worker worker, NeedType need)
    {
        UpkeepSettings upkeep = Game.Settings.UpkeepSettings;
        switch (need)
        {
            case NeedType.HousingQuality:
                if (world.GetFieldOccupant(worker.Residence, out FieldOccupant home))
                {
                    return home.Cold->Housing.CalculatedQuality;
                }
                return 0f;
            case NeedType.FoodQuality:
                return upkeep.ProcessedFoodResource != null ? CountResourceKindsInStock(world, upkeep.ProcessedFoodResource.ID) : 0f;
            case NeedType.FoodVariety:
                return upkeep.FoodResource != null ? CountResourceKindsInStock(world, upkeep.FoodResource.ID) : 0f;
            default:
                return 0f;
        }
    }

    public static bool IsNeedFulfilled(World world, Worker worker, NeedType need, float threshold)
    {
        return GetNeedStatus(world, worker, need) >= threshold;
    }

    private static int CountResourceKindsInStock(World world, short groupId)
    {
        int count = 0;
        ResourceSetting[] resources = Game.Settings.Resources;
        for (int i = 0; i < resources.Length && i < world.GlobalResources.Length; i++)
        {
            if (resources[i] != null && resources[i].IsInGroup(groupId) && world.GlobalResources[i].ResourceAmount > 0)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// A worker eats FoodUpkeepPerWorker once every UpkeepIntervalInSeconds (the rate the top bar
    /// counts): when due, it walks to the nearest food in stock, and while it finds none it looks
    /// again every TryToEatIntervalInSeconds. Each UpkeepIntervalInSeconds without a meal makes
    /// it hungrier (hungry, then starving); starving through another interval kills it.
    /// </summary>
    private static void UpdateHunger(World world, Worker worker)
    {
        UpkeepSettings upkeep = Game.Settings.UpkeepSettings;
        if (upkeep == null || upkeep.FoodResource == null || Game.Data.DebugData.NoWorkerUpkeep)
        {
            return;
        }
        if (worker.LastMealTime <= 0)
        {
            // A new worker starts fed.
            worker.LastMealTime = world.Time.Time;
        }
        double sinceMeal = world.Time.Time - worker.LastMealTime;
        float interval = Mathf.Max(1f, upkeep.UpkeepIntervalInSeconds);
        double due = sinceMeal - interval;
        float retry = Mathf.Max(1f, upkeep.TryToEatIntervalInSeconds);
        bool tryNow = due >= 0 && System.Math.Floor(due / retry) != System.Math.Floor((due - world.Time.DeltaTime) / retry);
        if (tryNow && worker.FoodTask == null && !HasFoodChain(worker))
        {
            worker.FoodTask = CreateFoodTask(world, worker, upkeep);
        }

        int level = (int)(sinceMeal / interval);
        if (level >= 3)
        {
            KillWorker(world, worker, EWorkerDeathReason.Starved);
            if (worker.IsDead)
            {
                return;
            }
        }
        worker.Hunger = (byte)Mathf.Clamp(level, 0, 2);
    }

    private static bool HasFoodChain(Worker worker)
    {
        return worker.HasTask(SubTaskType.Eat) || worker.HasFutureTask(SubTaskType.Eat);
    }

    private static SubTask[] CreateFoodTask(World world, Worker worker, UpkeepSettings upkeep)
    {
        GridPosition from = new GridPosition(worker.Position);
        ResourceSetting[] resources = Game.Settings.Resources;
        int amount = Mathf.Max(1, upkeep.FoodUpkeepPerWorker);
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i] == null || !resources[i].IsInGroup(upkeep.FoodResource.ID) || world.GlobalResources[i].FreeResourceAmount < amount)
            {
                continue;
            }
            if (!ResourceSystem.FindNearestResources(world, from, resources[i].ResourceID, out ResourceSlot* slot, out GridPosition slotPosition, true)
                || slot->FreeResourceAmount < amount)
            {
                continue;
            }
            Vector2 walkTo = world.GetFieldOccupant(slotPosition, out FieldOccupant source)
                ? source.CalculateDoorPosition(worker.Position)
                : slotPosition.ToVector2;
            SubTask grab = SubTask.GrabResource(world, slot, slotPosition, amount);
            SubTask eat = new SubTask { Type = SubTaskType.Eat, Resource = resources[i].ResourceID, Amount = amount, Duration = EatDuration };
            return new[] { SubTask.Move(walkTo), grab, eat };
        }
        return null;
    }

    /// <summary>
    /// A worker on poisoned ground takes in the ground's PoisonCount times
    /// GroundPoisonCountMultiplier per second, less its resistance (its own and its home's
    /// BuildingPoisonResistance), more when hungry or starving. From PoisonThreshold on it is
    /// poisoned, from 1 on badly poisoned; badly poisoned for PoisonKillTime kills it.
    /// </summary>
    private static void UpdatePoison(World world, Worker worker, float deltaTime)
    {
        UpkeepSettings upkeep = Game.Settings.UpkeepSettings;
        if (upkeep == null || worker.IsDead)
        {
            return;
        }
        GridPosition cell = new GridPosition(worker.Position);
        int ground = world.InBounds(cell) ? world.Field(cell)->PoisonCount : 0;
        if (ground > 0)
        {
            float resistance = worker.PoisonResistance;
            if (world.GetFieldOccupant(worker.Residence, out FieldOccupant home) && home.Settings.Building != null)
            {
                resistance += home.Settings.Building.BuildingPoisonResistance;
            }
            float intake = ground * upkeep.GroundPoisonCountMultiplier * Mathf.Max(0f, 1f - resistance) * deltaTime;
            if (worker.Hunger >= 2)
            {
                intake *= upkeep.PoisonStarvingMultiplier;
            }
            else if (worker.Hunger == 1)
            {
                intake *= upkeep.PoisonHungryMultiplier;
            }
            worker.PoisonAmount = Mathf.Min(1f, worker.PoisonAmount + intake);
        }
        byte level = (byte)(worker.PoisonAmount >= 1f ? 2 : worker.PoisonAmount >= upkeep.PoisonThreshold ? 1 : 0);
        SetPoison(world, worker, level);
        if (worker.Poison >= 2 && world.Time.Time - worker.BadlyPoisonedTime >= upkeep.PoisonKillTime)
        {
            KillWorker(world, worker, EWorkerDeathReason.Poisoned);
        }
    }

    /// <summary>
    /// Makes the worker at least as poisoned as the level (1 poisoned, 2 badly poisoned), taking in
    /// the poison the level needs; badly poisoned counts from now.
    /// </summary>
    public static void SetPoison(World world, Worker worker, byte level)
    {
        UpkeepSettings upkeep = Game.Settings.UpkeepSettings;
        if (level >= 2 && worker.Poison < 2)
        {
            worker.BadlyPoisonedTime = world.Time.Time;
        }
        if (upkeep != null)
        {
            worker.PoisonAmount = Mathf.Max(worker.PoisonAmount, level >= 2 ? 1f : level == 1 ? upkeep.PoisonThreshold : 0f);
        }
        worker.Poison = (byte)Mathf.Max(worker.Poison, Mathf.Min(2, (int)level));
    }

    public static void KillWorker(World world, Worker worker, EWorkerDeathReason reason)
    {
        // With "no villager death" chosen for the game, nothing kills a worker.
        if (worker.IsDead || world.Difficulty.NoVillagerDeath)
        {
            return;
        }
        worker.LastTaskBeforeDeath = worker.Task != null && worker.SubTaskIndex < worker.Task.Length
            ? worker.Task[worker.SubTaskIndex].GetDescription(world)
            : I2.Loc.LocalizationManager.GetTranslation("MainScene/TopBar/PopulationDetails/Idle");
        ClearAllTasks(worker, world);
        if (world.GetFieldOccupant(worker.Employer, out FieldOccupant employer))
        {
            employer.RemoveWorker(worker.ID);
        }
        worker.Employer = FieldOccupantID.None;
        worker.IsDead = true;
        worker.DeathTime = world.Time.Time;
        worker.DeathReason = reason;
        worker.Hunger = 0;
        worker.Animation = AnimationType.Dead;
        worker.AnimationTime = 0f;
        worker.FrameIndex = 0;
        worker.AnimationVariantIndex = 0;
        worker.FrameVariantIndex = 0;
    }

    /// <summary>
    /// Village upkeep counters and the workers' share of productivity: hungry, starving and
    /// poisoned workers lower it by their drops, needs raise or lower it as they are met.
    /// </summary>
    private static void UpdateUpkeepAndProductivity(World world)
    {
        UpkeepSettings upkeep = Game.Settings.UpkeepSettings;
        if (upkeep == null)
        {
            return;
        }
        int alive = 0;
        int starving = 0;
        int poisoned = 0;
        float drop = 0f;
        foreach (Worker worker in world.Workers.Values)
        {
            if (worker.IsDead)
            {
                continue;
            }
            alive++;
            if (worker.Hunger >= 2)
            {
                starving++;
                drop += upkeep.StarvingProductivityDrop;
            }
            else if (worker.Hunger == 1)
            {
                drop += upkeep.HungryProductivityDrop;
            }
            if (worker.Poison >= 2)
            {
                poisoned++;
                drop += upkeep.BadPoisonProductivityDrop;
            }
            else if (worker.Poison == 1)
            {
                poisoned++;
                drop += upkeep.PoisonProductivityDrop;
            }
        }

        float needs = 0f;
        NeedFulfillmentDictionary needDictionary = WorldUtil.GetCurrentNeedDictionary(world);
        if (needDictionary != null && alive > 0)
        {
            foreach (KeyValuePair<NeedType, NeedFulfillmentSetting> need in needDictionary)
            {
                int fulfilled = 0;
                foreach (Worker worker in world.Workers.Values)
                {
                    if (!worker.IsDead && IsNeedFulfilled(world, worker, need.Key, need.Value.ThresholdToFulfill))
                    {
                        fulfilled++;
                    }
                }
                float share = (float)fulfilled / alive;
                needs += share * need.Value.ProductivityGainWhenFulfilled - (1f - share) * need.Value.ProductivityLossWhenNotFulfilled;
            }
        }

        world.Productivity.WorkerProductivity = 1f - (alive > 0 ? drop / alive : 0f) + needs;
        world.Upkeep.StarvingVillagerCount = (ushort)starving;
        world.Upkeep.PoisonedVillagerCount = (ushort)poisoned;
    }

    /// <summary>
    /// How fast this worker works: the village's productivity, lowered by its own hunger and
    /// poison.
    /// </summary>
    private static float GetWorkerProductivity(World world, Worker worker)
    {
        UpkeepSettings upkeep = Game.Settings.UpkeepSettings;
        float productivity = world.Productivity.EffectiveProductivity;
        if (upkeep != null)
        {
            if (worker.Hunger >= 2)
            {
                productivity -= upkeep.StarvingProductivityDrop;
            }
            else if (worker.Hunger == 1)
            {
                productivity -= upkeep.HungryProductivityDrop;
            }
            productivity = Mathf.Max(upkeep.MinimumProductivity, productivity);
        }
        return Mathf.Max(0.05f, productivity);
    }

    #endregion

    #region Animation

    /// <summary>
    /// The animation the worker shows now: its type's entry in the worker's animation set (the
    /// free-worker set while unemployed), falling back along the sets' Fallback chain and then
    /// to the default set.
    /// </summary>
    public static Animation GetAnimation(Worker worker)
    {
        WorkerSetting setting = worker.Setting;
        if (setting != null)
        {
            WorkerAnimation set = worker.Employer == FieldOccupantID.None && setting.FreeWorkerAnimation != null
                ? setting.FreeWorkerAnimation
                : setting.DefaultAnimation;
            if (FindAnimation(set, worker.Animation, out Animation animation)
                || FindAnimation(setting.DefaultAnimation, worker.Animation, out animation)
                || FindAnimation(set, default(AnimationType), out animation)
                || FindAnimation(setting.DefaultAnimation, default(AnimationType), out animation))
            {
                return animation;
            }
        }
        return EmptyAnimation;
    }

    private static readonly Animation EmptyAnimation = new Animation
    {
        FrameDuration = 1f,
        Variants = new[]
        {
            new AnimationVariant { FrameVariants = new[] { new FrameVariant { Weight = 1, Frames = new[] { new SpriteData() } } } }
        }
    };

    private static bool FindAnimation(WorkerAnimation set, AnimationType type, out Animation animation)
    {
        for (int depth = 0; set != null && depth < 8; depth++, set = set.Fallback)
        {
            if (set.Animations != null && (int)type < set.Animations.Length)
            {
                Animation candidate = set.Animations[(int)type];
                if (IsPlayable(candidate))
                {
                    animation = candidate;
                    return true;
                }
            }
        }
        animation = default;
        return false;
    }

    private static bool IsPlayable(Animation animation)
    {
        if (animation.Variants == null || animation.Variants.Length == 0)
        {
            return false;
        }
        foreach (AnimationVariant variant in animation.Variants)
        {
            if (variant.FrameVariants == null || variant.FrameVariants.Length == 0)
            {
                return false;
            }
            foreach (FrameVariant frames in variant.FrameVariants)
            {
                if (frames.Frames == null || frames.Frames.Length == 0)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Picks the animation type from what the worker does, and advances its frame.
    /// </summary>
    private static void UpdateAnimation(World world, Worker worker, float deltaTime)
    {
        AnimationType type = GetAnimationType(worker);
        Animation animation;
        if (type != worker.Animation)
        {
            worker.Animation = type;
            worker.AnimationTime = 0f;
            animation = GetAnimation(worker);
            worker.AnimationVariantIndex = 0;
            worker.FrameVariantIndex = PickFrameVariant(animation.Variants[0].FrameVariants);
            worker.FrameIndex = 0;
        }
        else
        {
            animation = GetAnimation(worker);
        }

        worker.AnimationVariantIndex = Mathf.Clamp(worker.AnimationVariantIndex, 0, animation.Variants.Length - 1);
        FrameVariant[] frameVariants = animation.Variants[worker.AnimationVariantIndex].FrameVariants;
        worker.FrameVariantIndex = Mathf.Clamp(worker.FrameVariantIndex, 0, frameVariants.Length - 1);
        int frameCount = frameVariants[worker.FrameVariantIndex].Frames.Length;

        worker.AnimationTime += deltaTime;
        float frameDuration = animation.FrameDuration > 0f ? animation.FrameDuration : 0.1f;
        double clock = animation.SyncWithWorldTime ? world.Time.Time : worker.AnimationTime;
        int frame = (int)(clock / frameDuration);
        if (!animation.SyncWithWorldTime && frame >= frameCount)
        {
            // A cycle ended: the next one may use another weighted frame variant.
            worker.AnimationTime -= frameCount * frameDuration;
            worker.FrameVariantIndex = PickFrameVariant(frameVariants);
            frameCount = frameVariants[worker.FrameVariantIndex].Frames.Length;
            frame = 0;
        }
        worker.FrameIndex = frameCount > 0 ? frame % frameCount : 0;
    }

    private static AnimationType GetAnimationType(Worker worker)
    {
        if (worker.Task == null || worker.SubTaskIndex >= worker.Task.Length)
        {
            return AnimationType.Idle;
        }
        SubTask step = worker.Task[worker.SubTaskIndex];
        switch (step.Type)
        {
            case SubTaskType.Move:
                return worker.CarryAmount > 0 ? AnimationType.Carry : AnimationType.Walk;
            case SubTaskType.Work:
                return step.AnimationType;
            case SubTaskType.Eat:
                return AnimationType.Eat;
            default:
                return AnimationType.Idle;
        }
    }

    private static int PickFrameVariant(FrameVariant[] variants)
    {
        if (variants == null || variants.Length <= 1)
        {
            return 0;
        }
        int total = 0;
        foreach (FrameVariant variant in variants)
        {
            total += Mathf.Max(0, variant.Weight);
        }
        if (total <= 0)
        {
            return Random.Range(0, variants.Length);
        }
        int pick = Random.Range(0, total);
        for (int i = 0; i < variants.Length; i++)
        {
            pick -= Mathf.Max(0, variants[i].Weight);
            if (pick < 0)
            {
                return i;
            }
        }
        return variants.Length - 1;
    }

    #endregion
}
