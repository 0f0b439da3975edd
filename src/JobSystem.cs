/*
 * Builds a priority-ordered list of open jobs from the world's buildings, plants and resource
 * slots, then gives each job to the free worker who could finish it soonest.
 * CreateJobsForIdleWorkers is called repeatedly and runs one step per call. Each step sets
 * NextStep to its successor, moving through preprocessing, the four aggregation steps, free-worker
 * collection and processing, then starting over. The resource and processing steps spread their
 * work over several calls and resume from CurrentResource and CurrentJobIndex. OpenJobs and
 * FreeWorkers are static and carry state between steps, and Init resets them along with the step.
 * Each chosen pairing becomes a list of subtasks that is passed to WorkerSystem.ScheduleTask.
 */
using System.Collections.Generic;
using System.Linq;
using MSLib.Linq;
using QFSW.QC;
using UnityEngine;

public unsafe static class JobSystem
{
    /// <summary>
    /// The declaration order is not the run order. The cycle runs PreprocessWorkers, then
    /// employment, contract, plant and resource aggregation, then AggregateAllWorkers, then
    /// ProcessJobs, and each step names its own successor.
    /// </summary>
    public enum AssignJobsStep :byte
    {
        AggregateAllWorkers,
        AggregateEmploymentJobs,
        AggregateContractJobs,
        AggregatePlantCollectionJobs,
        AggregateResourceJobs,
        ProcessJobs,
        PreprocessWorkers
    }

    /// <summary>
    /// TotalPriority is the occupant's priority plus BasePriority, and both are passed to
    /// ScheduleTask along with PriorityOccupant. ResourceSlotId, ResourceSlotPosition and
    /// DistanceToNearestWorker are filled in only for resource jobs, so other jobs leave them at
    /// their defaults and tie-break at distance zero.
    /// </summary>
    public struct Job
    {
        public float TotalPriority;
        public float BasePriority;
        public FieldOccupantID PriorityOccupant;
        public GridPosition Position;
        public float DistanceToNearestWorker;
        public JobType JobType;
        public ResourceID ResourceSlotId;
        public GridPosition ResourceSlotPosition;
        public override string ToString()
        {
            return JobType+" "+TotalPriority;
        }
    }

    /// <summary>
    /// Snapshot taken by AggregateAllFreeWorkers. RemainingTime is how long the worker's current
    /// and pending food work still take, and EndPosition is where it will then stand;
    /// FindAndRemoveBestFreeWorker ranks workers on both.
    /// </summary>
    public struct FreeWorker
    {
        public Worker Worker;
        public float RemainingTime;
        public Vector2 EndPosition;
    }


    /// <summary>
    /// Filled by AggregateAllFreeWorkers, read by GetDistanceToNearestWorker and drained by
    /// ProcessJobs. Entries are swap-removed, so their order is not stable.
    /// </summary>
    public static readonly List<FreeWorker> FreeWorkers = new List<FreeWorker>();
    /// <summary>
    /// JobComparer keeps this set in priority order, so enumeration and ToArray yield the highest
    /// TotalPriority first.
    /// </summary>
    public static readonly SortedSet<Job> OpenJobs = new SortedSet<Job>(new JobComparer());

    private class JobComparer : IComparer<Job>
    {
        /// <summary>
        /// Sorts descending by TotalPriority, then ascending by DistanceToNearestWorker.
        /// </summary>
        public int Compare(Job a, Job b)
        {
            int c = b.TotalPriority.CompareTo(a.TotalPriority);
            if (c == 0)
            {
                c = a.DistanceToNearestWorker.CompareTo(b.DistanceToNearestWorker);
                if (c == 0)
                {
                    // Never returning 0 means SortedSet.Add never sees two jobs as equal.
                    // Identical jobs, such as the several copies made for one building's
                    // vacancies, are therefore all kept instead of silently dropped.
                    c = 1;
                }
            }
            return c;
        }
    }

    /// <summary>
    /// The step the next CreateJobsForIdleWorkers call will run. The steps set it themselves, and
    /// ProcessJobs leaves it unchanged on its early returns.
    /// </summary>
    public static AssignJobsStep NextStep;
    /// <summary>
    /// First resource ID the next AggregateResourceJobs call examines.
    /// </summary>
    public static int CurrentResource;

    /// <summary>
    /// Starts a fresh cycle with empty job and worker lists. The world argument is not used.
    /// </summary>
    public static void Init(World world)
    {
        NextStep = AssignJobsStep.PreprocessWorkers;
        OpenJobs.Clear();
        FreeWorkers.Clear();
    }

    public static void CreateJobsForIdleWorkers(World world)
    {
        // While paused, the cycle is frozen in place and keeps its step and resume indices.
        if (world.Time.IsPaused)
        {
            return;
        }
        switch (NextStep)
        {
            case AssignJobsStep.PreprocessWorkers:
                PreprocessWorkers(world);
                break;
            case AssignJobsStep.AggregateEmploymentJobs:
                // OpenJobs is cleared only here, at the start of aggregation, so the previous
                // cycle's jobs stay intact until ProcessJobs has finished with them.
                OpenJobs.Clear();
                AggregateEmploymentJobs(world);
                break;
            case AssignJobsStep.AggregateContractJobs:
                AggregateContractJobs(world);
                break;
            case AssignJobsStep.AggregatePlantCollectionJobs:
                AggregatePlantCollectionJobs(world);
                break;
            case AssignJobsStep.AggregateResourceJobs:
                AggregateResourceJobs(world);
                break;
            case AssignJobsStep.AggregateAllWorkers:
                AggregateAllFreeWorkers(world);
                break;
            case AssignJobsStep.ProcessJobs:
                ProcessJobs(world);
                break;
        }
    }

    /// <summary>
    /// Caches each worker's follow-up flag and recomputes its current and next task priorities.
    /// Each is the stored base priority plus the occupant's present priority, so
    /// FindAndRemoveBestFreeWorker compares job TotalPriority against up-to-date values.
    /// </summary>
    public static void PreprocessWorkers(World world)
    {
        foreach (Worker worker in world.Workers.Values)
        {
            worker.HasFollowupTask = worker.HasTask(SubTaskType.WaitForFollowupTask);
            if (worker.CurrentTaskPriorityOccupant != FieldOccupantID.None)
            {
                float extraPriority = world.GetPriority(worker.CurrentTaskPriorityOccupant);
                worker.CurrentTaskPriority = worker.CurrentTaskBasePrio + extraPriority;
            }
            if (worker.NextTaskPriorityOccupant != FieldOccupantID.None)
            {
                float extraPriority = world.GetPriority(worker.NextTaskPriorityOccupant);
                worker.NextTaskPriority = worker.NextTaskBasePrio + extraPriority;
            }
        }
        NextStep = AssignJobsStep.AggregateEmploymentJobs;
    }

    /// <summary>
    /// Rebuilds FreeWorkers from every worker that WorkerSystem reports as free for scheduling,
    /// recording when and where each one will be done. It runs right before ProcessJobs and resets
    /// CurrentJobIndex, so processing starts at the highest-priority job.
    /// </summary>
    public static void AggregateAllFreeWorkers(World world)
    {
        FreeWorkers.Clear();
        foreach (Worker worker in world.Workers.Values)
        {
            // A worker waiting for a doctor may have all its tasks dropped first, which can make
            // it free for scheduling in this same pass.
            if (worker.WaitingForDoctor && WorkerSystem.ShouldCancelTaskWhileWaitingForDoctor(worker, world))
            {
                WorkerSystem.ClearAllTasks(worker, world);
            }
            if (WorkerSystem.IsFreeForSchedule(worker, world))
            {
                float remainingTime = WorkerSystem.CalculateRemainingTaskDurationAndPosition(worker, world, out Vector2 endPosition);
                // A pending food task is stacked on top of the current work: its duration is
                // added, and its end position replaces the current task's.
                if (worker.FoodTask != null)
                {
                    remainingTime += WorkerSystem.CalculateFoodTaskDurationAndPosition(worker, world, out endPosition);
                }
                FreeWorkers.Add(new FreeWorker
                {
                    Worker = worker,
                    RemainingTime = remainingTime,
                    EndPosition = endPosition
                });
            }
        }
        NextStep = AssignJobsStep.ProcessJobs;
        CurrentJobIndex = 0;
    }

    /// <summary>
    /// Adds one Employment job per missing worker at each enabled, undamaged building, stopping
    /// once the job count equals the number of unemployed workers. Example: with 3 unemployed
    /// workers, a building short 2 and a later one short 4 get 2 jobs and 1 job. Base priority is
    /// 6, so an occupant at priority 2 yields TotalPriority 8.
    /// </summary>
    public static void AggregateEmploymentJobs(World world)
    {
        EntityArrayIterator<FieldOccupant> occupantIter = WorldIterators.AllOccupants(world);
        int maxWorkerCounter = WorldUtil.GetUnemployedWorkerCount(world);
        int workerCounter = 0;

        while (occupantIter.Next())
        {
            // The cap is checked before each occupant as well as inside the inner loop, so the
            // scan ends as soon as it is reached.
            if (workerCounter >= maxWorkerCounter)
            {
                break;
            }
            FieldOccupant current = occupantIter.Current;
            if (current.Type != OccupantType.Building)
            {
                continue;
            }
            if (current.Disabled)
            {
                continue;
            }
            if (current.Cold->WasDamaged)
            {
                continue;
            }
            int targetWorkerCount = current.TargetWorkerCount;
            int workerCount = current.WorkerCount;
            // This is negative when a building has more workers than its target, and such
            // buildings are skipped like full ones.
            int jobCount = targetWorkerCount - workerCount;
            if (jobCount <= 0)
            {
                continue;
            }
            for (int i = 0; i < jobCount; i++)
            {
                if (workerCounter >= maxWorkerCounter)
                {
                    break;
                }
                Job job = new Job
                {
                    Position = current.Position,
                    BasePriority = 6f,
                    PriorityOccupant = current.ID,
                    TotalPriority = current.Cold->Priority+6,
                    JobType = JobType.Employment,
                };
                OpenJobs.Add(job);
                workerCounter++;
            }
        }

        NextStep = AssignJobsStep.AggregateContractJobs;
    }

    /// <summary>
    /// Adds a single Contract job for every enabled occupant with contractor work and at least one
    /// open position, however many positions are open. Base priority is 0.6. It rises to 1.3 for
    /// buildings being cleared, built or gathering material, or to 0.65 if such a building is a
    /// road. Example: a non-road building under construction at priority 3 gets TotalPriority 4.3.
    /// </summary>
    public static void AggregateContractJobs(World world)
    {
        EntityArrayIterator<FieldOccupant> occupantIter = WorldIterators.AllOccupants(world);

        while (occupantIter.Next())
        {
            FieldOccupant occupant = occupantIter.Current;
            Work work = occupant.Cold->Work;
            if (work.Type != WorkType.None &&
               work.EmploymentType == EmploymentType.Contractor &&
               work.OpenPositions > 0 &&
               occupant.Disabled == false)
            {
                float baseBoost = 0.6f;

                bool shouldBePrioritized = occupant.Type == OccupantType.Building &&
                                           (occupant.State == FieldOccupantState.CleanConstructionSite
                                            || occupant.State == FieldOccupantState.Construction
                                            || occupant.State == FieldOccupantState.MaterialGather);
                byte priority = occupant.Cold->Priority;
                FieldOccupantID occupantId = occupant.ID;
                // An occupant being deconstructed because a building is placed on top takes the
                // construction site's priority when that is higher, and it counts as prioritised.
                if (occupant.Settings.RemoveWhenPlacingBuildingOnTop &&
                    occupant.State == FieldOccupantState.Deconstruction &&
                    WorldUtil.IsConstructionSiteUnderOccupant(world, occupant, out FieldOccupantID constructionSiteOccupantId) &&
                    WorldUtil.GetFieldOccupant(world, constructionSiteOccupantId, out FieldOccupant constructionSiteOccupant))
                {
                    if (constructionSiteOccupant.Cold->Priority > priority)
                    {
                        priority = constructionSiteOccupant.Cold->Priority;
                    }
                    shouldBePrioritized = true;
                }

                if (shouldBePrioritized)
                {
                    if (occupant.HasFunction(BuildingFunction.Road))
                    {
                        baseBoost = 0.65f;
                    }
                    else
                    {
                        baseBoost = 1.3f;
                    }
                }

                Job job = new Job
                {
                    Position = occupant.Position,
                    TotalPriority = priority + baseBoost,
                    BasePriority = baseBoost,
                    PriorityOccupant = occupantId,
                    JobType = JobType.Contract,
                };
                OpenJobs.Add(job);
            }
        }
        NextStep = AssignJobsStep.AggregatePlantCollectionJobs;
        // Sets the resource step's start point. The plant step resets it again.
        CurrentResource = 0;
    }

    /// <summary>
    /// Adds one job per completed, output-producing plant that is marked for collection and whose
    /// collection job is not taken. Base priority is 0.5. If a construction site lies under the
    /// plant, the job inherits the site's higher priority, uses base 1.2 (0.6 for a road site) and
    /// becomes CollectPlantFromConstructionSite, which Construction, Harvest and General workers
    /// may take.
    /// </summary>
    public static void AggregatePlantCollectionJobs(World world)
    {
        EntityArrayIterator<FieldOccupant> occupantIter = WorldIterators.AllOccupants(world);
        while (occupantIter.Next())
        {
            FieldOccupant occupant = occupantIter.Current;
            if (occupant.State == FieldOccupantState.Complete &&
                occupant.HasFunction(PlantFunction.ResourceOutput) &&
                occupant.Cold->MarkedForCollection &&
                occupant.Cold->CollectionJobTaken == false)
            {
                float baseBoost = 0.5f;
                bool isSlow = false;
                byte priority = occupant.Cold->Priority;
                FieldOccupantID occupantId = occupant.ID;
                if (world.IsConstructionSiteUnderOccupant(occupant, out FieldOccupantID constructionSiteOccupantId) &&
                    world.GetFieldOccupant(constructionSiteOccupantId, out FieldOccupant constructionSiteOccupant))
                {
                    if (constructionSiteOccupant.Cold->Priority > priority)
                    {
                        priority = constructionSiteOccupant.Cold->Priority;
                    }
                    if (constructionSiteOccupant.HasFunction(BuildingFunction.Road))
                    {
                        baseBoost = 0.6f;
                    }
                    else
                    {
                        baseBoost = 1.2f;
                    }
                    isSlow = true;
                }

                Job job = new Job
                {
                    Position = occupant.Position,
                    TotalPriority = priority + baseBoost,
                    BasePriority = baseBoost,
                    PriorityOccupant = occupantId,
                    JobType = isSlow ? JobType.CollectPlantFromConstructionSite : JobType.PlantCollection,
                };
                OpenJobs.Add(job);
            }
        }
        NextStep = AssignJobsStep.AggregateResourceJobs;
        CurrentResource = 0;
    }

    /// <summary>
    /// For each resource ID, checks that resource's slot at every occupant's position and adds the
    /// jobs CreateFetchJobsForIdleWorkers builds, handling ten IDs per call. The counter is bumped
    /// before the test, so IDs r to r+9 run and the eleventh is saved as the resume point. Example:
    /// with 25 IDs, successive calls cover 0-9, 10-19 and 20-24.
    /// </summary>
    public static void AggregateResourceJobs(World world)
    {
        // Scratch buffer reused for every occupant. CreateFetchJobsForIdleWorkers caps its output
        // at this length and overwrites the buffer rather than clearing it.
        Job[] jobs = new Job[10];
        int counter = 0;

        for (int r = CurrentResource; r < world.ResourceSlots.Length; r++)
        {
            counter++;
            if (counter > 10)
            {
                NextStep = AssignJobsStep.AggregateResourceJobs;
                CurrentResource = r;
                return;
            }

            EntityArrayIterator<FieldOccupant> occupantIter = WorldIterators.AllOccupants(world);
            while (occupantIter.Next())
            {
                FieldOccupant occupant = occupantIter.Current;

                ResourceSlot* slot = world.ResourceSlot(new ResourceID(r), occupant.Position);
                // DistanceToNearestWorker in these jobs is measured against FreeWorkers as the
                // previous cycle left it, because AggregateAllFreeWorkers runs after this step. On
                // the first cycle after Init the list is empty and the distance is float.MaxValue.
                if (CreateFetchJobsForIdleWorkers(world, slot, occupant, jobs, out int jobCount))
                {
                    for (int i = 0; i < jobCount; i++)
                    {
                        Job job = jobs[i];
                        OpenJobs.Add(job);
                    }
                }
            }
        }
        NextStep = AssignJobsStep.AggregateAllWorkers;
        CurrentResource = 0;
    }

    /// <summary>
    /// Resume index into the priority-ordered snapshot of OpenJobs. The Command attribute registers
    /// it with the QFSW.QC console as process-jobs.
    /// </summary>
    [Command("process-jobs")]
    private static int CurrentJobIndex;

    /// <summary>
    /// Walks the jobs from highest priority down, giving each to the best eligible free worker,
    /// with at most 20 jobs per call. Nothing removes jobs from OpenJobs between these calls, so
    /// the rebuilt array keeps its order and CurrentJobIndex stays valid. Example: with 45 jobs and
    /// enough workers, calls handle indices 0-19, 20-39 and 40-44, and the last call returns the
    /// cycle to PreprocessWorkers.
    /// </summary>
    private static void ProcessJobs(World world)
    {
        // With manual job processing on in debug data, each call while jobs wait does nothing
        // until the debug flag is raised. The flag is cleared below, so one raise lets exactly one
        // call proceed.
        if (Game.Data.DebugData.ManualJobProcessing && OpenJobs.Count > 0)
        {
            if (!Game.Data.DebugData.ProcessJobs)
            {
                return;
            }
        }

        Game.Data.DebugData.ProcessJobs = false;

        // With nothing to match, the cycle ends at once and restarts from preprocessing.
        if (OpenJobs.Count <= 0 || FreeWorkers.Count <= 0)
        {
            NextStep = AssignJobsStep.PreprocessWorkers;
            CurrentJobIndex = 0;
            return;
        }

        int iterationCounter = 0;
        Job[] jobsArray = OpenJobs.ToArray();
        for (int i = CurrentJobIndex; i < jobsArray.Length; i++)
        {
            Job job = jobsArray[i];
            iterationCounter++;
            // The counter is bumped before the test, so 20 jobs are tried per call and the 21st
            // index is saved for the next call.
            if (iterationCounter > 20)
            {
                NextStep = AssignJobsStep.ProcessJobs;
                CurrentJobIndex = i;
                return;
            }
            // The chosen worker leaves FreeWorkers, so it receives at most one job this cycle. If
            // scheduling fails, it is appended again and can be picked for a later job.
            if (FindAndRemoveBestFreeWorker(world, job, out FreeWorker worker))
            {
                bool jobAssigned = AssignJobToWorker(world, job, worker);
                if (!jobAssigned)
                {
                    FreeWorkers.Add(worker);
                }
            }

            // When workers run out, NextStep stays on ProcessJobs. The next call finds FreeWorkers
            // empty and restarts the cycle through the check above.
            if (FreeWorkers.Count <= 0)
            {
                return;
            }
        }
        NextStep = AssignJobsStep.PreprocessWorkers;
        CurrentJobIndex = 0;
    }

    /// <summary>
    /// Turns a job into subtasks for the worker and schedules them. It returns false when the
    /// worker is dead, the occupant is missing or no longer qualifies, no source or storage is
    /// found, the amount is zero, or ScheduleTask refuses. Conditions from aggregation are checked
    /// again because processing can run several calls later.
    /// </summary>
    private static bool AssignJobToWorker(World world, Job job, FreeWorker freeWorker)
    {
        if (freeWorker.Worker.IsDead)
        {
            return false;
        }
        bool jobAssigned = false;

        // The walk target is the occupant's door as seen from the worker's current position, or
        // the bare cell if nothing is there. distanceToWorker is straight-line from where the
        // worker will finish, unlike the walk cost used to choose it.
        bool occupantFound = world.GetFieldOccupant(job.Position, out FieldOccupant occupant);
        Vector2 jobPosition = occupantFound
            ? occupant.CalculateDoorPosition(freeWorker.Worker.Position)
            : job.Position.ToVector2;
        float distanceToWorker = Vector2.Distance(freeWorker.EndPosition, jobPosition);
        switch (job.JobType)
        {
            case JobType.Employment:
                if (occupantFound)
                {
                    bool instantEmployment = occupant.Settings.Building.InstantEmployment;
                    List<SubTask> subTasks = new List<SubTask>();
                    // Instant employment skips the walk and passes a zero delay. Otherwise the
                    // worker walks over first and the delay is random between 0.5 and 1.
                    if (!instantEmployment)
                    {
                        subTasks.Add(SubTask.Move(freeWorker.Worker, occupant));
                    }
                    subTasks.Add(SubTask.StartEmployment(occupant,  instantEmployment ? 0f : Random.Range(0.5f, 1f), !instantEmployment));
                    jobAssigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, subTasks.ToArray(),
                        job.JobType, job.TotalPriority, job.BasePriority, job.PriorityOccupant, distanceToWorker);
                    if (jobAssigned)
                    {
                        occupant.AddWorker(freeWorker.Worker.ID);
                    }
                }
                break;
            case JobType.Contract:
                if (occupantFound)
                {
                    Work work = occupant.Cold->Work;
                    // Repeats the aggregation checks and also requires that the work is unfinished
                    // and that this worker is not already working on it.
                    if (!occupant.Disabled
                        && work.OpenPositions > 0
                        && work.EmploymentType == EmploymentType.Contractor
                        && work.Type != WorkType.None
                        && !work.Finished
                        && !work.IsWorkingHere(freeWorker.Worker.ID))
                    {
                        SubTask subTask = SubTask.Work(occupant.ID, work.Type);
                        SubTask[] subTasks = new[]
                        {
                            SubTask.Move(freeWorker.Worker, occupant),
                            subTask,
                        };
                        jobAssigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, subTasks,
                            job.JobType, job.TotalPriority, job.BasePriority, job.PriorityOccupant, distanceToWorker);
                    }
                }
                break;
            case JobType.PlantCollection:
            case JobType.CollectPlantFromConstructionSite:
                if (occupantFound)
                {
                    // Collection is a lifting work subtask at the plant's cell using the plant's
                    // collect animation. While the trailing WaitForFollowupTask is pending,
                    // FindAndRemoveBestFreeWorker offers this worker only jobs that let its
                    // current task be cancelled.
                    AnimationType animationType = occupant.Settings.Plant.Collectable.CollectAnimationType;
                    SubTask collectPlantTask = SubTask.Work(job.Position, WorkType.ConstructionLifting, animationType);
                    SubTask[] subTasks = new[]
                    {
                        SubTask.Move(freeWorker.Worker, occupant),
                        SubTask.StartPlantCollection(occupant),
                        collectPlantTask,
                        SubTask.WaitForFollowupTask()
                    };
                    jobAssigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, subTasks,
                        job.JobType, job.TotalPriority, job.BasePriority, job.PriorityOccupant, distanceToWorker);
                }
                break;
            case JobType.FetchResource:
            case JobType.FetchConstructionResource:
            {
                // For fetch jobs, the job's slot is the destination, and the nearest source
                // holding that resource is looked up now.
                bool foundResource = ResourceSystem.FindNearestResources(world, job.Position, job.ResourceSlotId, out ResourceSlot* sourceSlot, out GridPosition sourceSlotPosition);
                if (foundResource)
                {
                    ResourceSlot* destinationSlot = world.ResourceSlot(job.ResourceSlotId, job.ResourceSlotPosition);
                    // Example: a source holding 5, room for 3 and a carry amount of 2 moves 2.
                    int amount = Utilities.MathUtil.Min(sourceSlot->BucketResourceAmount, destinationSlot->BucketStorageAmount, destinationSlot->CarryAmount(freeWorker.Worker));
                    if (amount > 0)
                    {
                        if (occupantFound)
                        {
                            // When the receiving occupant is gathering material, the construction
                            // variant of the transport is built, which ends in a wait for a
                            // follow-up.
                            bool grabFromConstructionSite = occupant.State == FieldOccupantState.MaterialGather;
                            SubTask[] tasks = CreateTransportResourceTask(world, freeWorker.Worker, sourceSlotPosition, sourceSlot, job.Position, destinationSlot, (byte) amount, grabFromConstructionSite);
                            jobAssigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, tasks,
                                job.JobType, job.TotalPriority, job.BasePriority, job.PriorityOccupant, distanceToWorker);
                        }
                    }
                }
            }
            break;
            case JobType.MoveStacksFromConstructionSite:
                // Moves a resource stack off a construction site to the nearest free field. The
                // job's slot is the stack's own, and its full bucket amount is moved without any
                // carry cap.
                if (occupantFound && WorldUtil.FindNearestFreeField(world, occupant.Position, out GridPosition stackPosition))
                {
                    ResourceSlot* sourceSlot = world.ResourceSlot(job.ResourceSlotId, job.ResourceSlotPosition);
                    ResourceID resourceId = sourceSlot->ResourceID;
                    int amount = sourceSlot->BucketResourceAmount;
                    if (amount > 0)
                    {
                        // A new occupant ID is reserved and written into the target region before
                        // scheduling, so the field is marked as taken. If scheduling fails, both
                        // are undone below, clearing only cells that still hold this ID.
                        FieldOccupantID stackId = world.FieldOccupants.ReserveEntityID();
                        WorldUtil.SetOccupantIDInGridRegion(world, stackPosition,  resourceId.Setting.ResourceStackOccupant.Size, stackId);
                        
                        // The walk goes first to the old stack's door (jobPosition) and then to
                        // the free field's cell.
                        SubTask[] tasks = CreateDisplaceResourceTask(world, job.Position, occupant.ID, jobPosition, stackPosition.ToVector2, sourceSlot, amount, stackId);
                        jobAssigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, tasks, job.JobType, 
                            job.TotalPriority, job.BasePriority, job.PriorityOccupant, distanceToWorker);
                        if (jobAssigned == false)
                        {
                            WorldUtil.ResetOccupantIDInGridRegionIfMatch(world, stackPosition,  resourceId.Setting.ResourceStackOccupant.Size, stackId);
                            world.FieldOccupants.FreeEntityID(stackId);
                        }
                    }
                }
                break;
            case JobType.StoreResourceStacks:
            case JobType.EmptyOutputSlots:
            {
                // For storing and emptying, the job's slot is the source. The nearest storage with
                // room is found now, the amount is the minimum of room, held amount and carry
                // amount, and the trip starts at the job's cell.
                bool foundStorage = ResourceSystem.FindNearestResourceStorage(world, job.Position, job.ResourceSlotId, out ResourceSlot* destinationSlot, out GridPosition destinationSlotPosition);
                if (foundStorage)
                {
                    ResourceSlot* sourceSlot = world.ResourceSlot(job.ResourceSlotId, job.ResourceSlotPosition);
                    int amount = Mathf.Min(destinationSlot->BucketStorageAmount, sourceSlot->BucketResourceAmount, sourceSlot->CarryAmount(freeWorker.Worker));
                    if (amount > 0)
                    {
                        SubTask[] tasks = CreateTransportResourceTask(world, freeWorker.Worker, job.Position, sourceSlot, destinationSlotPosition, destinationSlot, (byte) amount);
                        jobAssigned = WorkerSystem.ScheduleTask(freeWorker.Worker, world, tasks,
                            job.JobType, job.TotalPriority, job.BasePriority, job.PriorityOccupant, distanceToWorker);
                    }
                }
            }
            break;
        }

        return jobAssigned;
    }

    /// <summary>
    /// Picks from FreeWorkers the eligible worker with the lowest estimated finish time and removes
    /// it from the list. A worker is eligible when it has the capability the job type needs,
    /// WorkerSystem still sees it as free, its worker type allows the job, and either its current
    /// task or its next-task slot can take the job.
    /// </summary>
    private static bool FindAndRemoveBestFreeWorker(World world, Job job, out FreeWorker bestWorker)
    {
        int bestWorkerIndex = -1;
        float bestWorkerTime = float.MaxValue;
        for (int i = 0; i < FreeWorkers.Count; i++)
        {
            FreeWorker freeWorker = FreeWorkers[i];

            bool allowed = true;

            // Resource jobs need a worker that can free-carry a positive amount from the job's
            // slot. Contract-style jobs need contract ability, and employment needs an employable,
            // unemployed worker.
            if (job.JobType == JobType.FetchResource ||
                job.JobType == JobType.EmptyOutputSlots ||
                job.JobType == JobType.FetchConstructionResource ||
                job.JobType == JobType.StoreResourceStacks
               )
            {
                ResourceSlot* sourceSlot = world.ResourceSlot(job.ResourceSlotId, job.ResourceSlotPosition);
                allowed &= freeWorker.Worker.Setting.CanPerformFreeCarry
                           && sourceSlot->CarryAmount(freeWorker.Worker) > 0;
            }
            else if (job.JobType == JobType.Contract ||
                     job.JobType == JobType.MoveStacksFromConstructionSite ||
                     job.JobType == JobType.PlantCollection ||
                     job.JobType == JobType.CollectPlantFromConstructionSite)
            {
                allowed &= freeWorker.Worker.Setting.CanPerformContractWork;
            }
            else if (job.JobType == JobType.Employment)
            {
                allowed &= freeWorker.Worker.Setting.CanBeEmployed && WorkerSystem.IsUnemployed(freeWorker.Worker, world);
            }
            // Checked again because a worker's state can change between AggregateAllFreeWorkers
            // and a later ProcessJobs call.
            allowed &= WorkerSystem.IsFreeForSchedule(freeWorker.Worker, world);

            bool enoughPriorityItem = false;
            bool enoughPriorityNext = false;

            // The current task is replaceable when WorkerSystem allows cancelling it for this
            // job's priority. With no current task, the slot is open unless a follow-up is
            // pending.
            if (freeWorker.Worker.Task != null)
            {
                if (WorkerSystem.CanTaskBeCancelledForHigherPrio(freeWorker.Worker, job.TotalPriority, job.PriorityOccupant))
                {
                    enoughPriorityItem = true;
                }
            }
            else
            {
                enoughPriorityItem = !freeWorker.Worker.HasFollowupTask && !freeWorker.Worker.HasTask(SubTaskType.WaitForFollowupTask);
            }

            // A queued next task is displaced only by a strictly higher TotalPriority and only
            // with no follow-up pending, using the priority refreshed in PreprocessWorkers.
            if (freeWorker.Worker.NextTask != null)
            {
                if (freeWorker.Worker.NextTaskPriority < job.TotalPriority && !freeWorker.Worker.HasFollowupTask &&
                    !freeWorker.Worker.HasTask(SubTaskType.WaitForFollowupTask))
                {
                    enoughPriorityNext = true;
                }
            }
            else
            {
                enoughPriorityNext = !freeWorker.Worker.HasFollowupTask && !freeWorker.Worker.HasTask(SubTaskType.WaitForFollowupTask);
            }

            allowed &= enoughPriorityItem || enoughPriorityNext;
            allowed &= IsAllowedToPerformJob(world, freeWorker.Worker, job.JobType);
            if (allowed)
            {
                // Uses the same door lookup as AssignJobToWorker but measures walk cost from the
                // worker's end position.
                bool occupantFound = world.GetFieldOccupant(job.Position, out FieldOccupant occupant);
                Vector2 jobPosition = occupantFound
                    ? occupant.CalculateDoorPosition(freeWorker.Worker.Position)
                    : job.Position.ToVector2;
                float distanceToWorker = WorkerSystem.GetWalkCost(world, freeWorker.EndPosition, jobPosition);
                // The rank is estimated finish time: the time still left on the queue plus travel
                // time at the worker's own speed (poisoned ground costing more).
                float time = distanceToWorker / freeWorker.Worker.GetMovementSpeed(world) + freeWorker.RemainingTime;
                // Strict less-than keeps the earlier worker on ties. Example: 4 remaining plus
                // cost 10 at speed 2 scores 9 and beats 0 remaining plus cost 20 at speed 2, which
                // scores 10.
                if (time < bestWorkerTime)
                {
                    bestWorkerTime = time;
                    bestWorkerIndex = i;
                }
            }
        }

        if (bestWorkerIndex == -1)
        {
            bestWorker = default;
            return false;
        }

        bestWorker = FreeWorkers[bestWorkerIndex];
        // Swap-remove: the last entry takes the chosen slot, so removal is constant time but the
        // list order changes.
        FreeWorkers[bestWorkerIndex] = FreeWorkers[FreeWorkers.Count - 1];
        FreeWorkers.RemoveAt(FreeWorkers.Count - 1);
        return true;
    }

    /// <summary>
    /// General workers may take every job type, Construction, Transport and Harvest workers each
    /// take a fixed subset, and any other worker type takes none. Employment is in no subset, so
    /// only General workers can take Employment jobs.
    /// </summary>
    public static bool IsAllowedToPerformJob(World world, Worker worker, JobType jobType)
    {
        WorkerJobType workerJobType = worker.GetWorkerType(world);
        switch (workerJobType)
        {
            case WorkerJobType.General:
                return true;
            case WorkerJobType.Construction:
                return jobType == JobType.Contract
                       || jobType == JobType.CollectPlantFromConstructionSite
                       || jobType == JobType.MoveStacksFromConstructionSite
                       || jobType == JobType.FetchConstructionResource;
            case WorkerJobType.Transport:
                return jobType == JobType.FetchResource
                       || jobType == JobType.StoreResourceStacks
                       || jobType == JobType.EmptyOutputSlots;
            case WorkerJobType.Harvest:
                return jobType == JobType.PlantCollection
                       || jobType == JobType.StoreResourceStacks
                       || jobType == JobType.CollectPlantFromConstructionSite
                       || jobType == JobType.MoveStacksFromConstructionSite;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns the straight-line distance from the point to the closest end position in
    /// FreeWorkers, or float.MaxValue when the list is empty. It feeds only the JobComparer
    /// tie-breaker.
    /// </summary>
    private static float GetDistanceToNearestWorker(Vector2 jobPosition)
    {
        float distance = float.MaxValue;
        for (int i = 0; i < FreeWorkers.Count; i++)
        {
            FreeWorker freeWorker = FreeWorkers[i];
            float workerDistance = (jobPosition - freeWorker.EndPosition).magnitude;
            if (workerDistance < distance)
            {
                distance = workerDistance;
            }
        }
        return distance;
    }

    /// <summary>
    /// Writes identical resource jobs for one slot into the buffer and returns true whenever
    /// CalculateFetchJobPriority yields a job type. Slots at NeverNeeded or lower get none. A
    /// construction-resource fetch gets one job per two free units, rounded up: 5 free gives 3,
    /// capped at the buffer's 10, and 0 free gives none while still returning true. Other types get
    /// one job.
    /// </summary>
    private static bool CreateFetchJobsForIdleWorkers(World world, ResourceSlot* slot, FieldOccupant occupant, Job[] jobs, out int jobCount)
    {
        jobCount = 0;
        if (slot->Priority <= ResourceSlotPriority.NeverNeeded)
        {
            return false;
        }
        float distanceToNearestWorker = GetDistanceToNearestWorker(occupant.CalculateCenterPosition());

        if (CalculateFetchJobPriority(world, slot, occupant, out float basePriority, out JobType jobType))
        {
            jobCount = 1;
            if (jobType == JobType.FetchConstructionResource)
            {
                int stackAmount = slot->FreeStorageAmount;
                jobCount = Mathf.CeilToInt(stackAmount / 2f);
            }
            jobCount = Mathf.Min(jobCount, jobs.Length);
            byte priority = occupant.Cold->Priority;
            FieldOccupantID occupantId = occupant.ID;
            // Inherits a higher construction-site priority in the same way AggregateContractJobs
            // does for occupants being replaced.
            if (occupant.Settings.RemoveWhenPlacingBuildingOnTop &&
                occupant.State == FieldOccupantState.Deconstruction &&
                world.IsConstructionSiteUnderOccupant(occupant, out FieldOccupantID constructionSiteOccupantId) &&
                world.GetFieldOccupant(constructionSiteOccupantId, out FieldOccupant constructionSiteOccupant) &&
                constructionSiteOccupant.Cold->Priority > priority)
            {
                priority = constructionSiteOccupant.Cold->Priority;
            }
            for (int i = 0; i < jobCount; i++)
            {
                Job job = new Job
                {
                    TotalPriority = basePriority + priority,
                    BasePriority = basePriority,
                    PriorityOccupant = occupantId,
                    Position = occupant.Position,
                    DistanceToNearestWorker = distanceToNearestWorker,
                    JobType = jobType,
                    ResourceSlotId = slot->ResourceID,
                    ResourceSlotPosition = slot->Position
                };
                jobs[i] = job;
            }
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Chooses the job type and base priority for a slot. An input slot with room becomes a fetch,
    /// otherwise an output slot holding resource becomes an emptying or stack job, otherwise there
    /// is no job. It returns true only when the global pool can serve the job: free resource for
    /// fetches, and free storage for emptying unless the occupant is slow.
    /// </summary>
    private static bool CalculateFetchJobPriority(World world, ResourceSlot* slot, FieldOccupant occupant,
        out float basePriority, out JobType jobType)
    {
        // Guards the usage factor below, which divides by Capacity.
        if (slot->Capacity == 0)
        {
            basePriority = 0f;
            jobType = JobType.None;
            return false;
        }

        // Fraction of capacity in use, counting FutureAmount: 3 of 6 gives 0.5.
        float usageFactor = (float)slot->FutureAmount / slot->Capacity;
        bool isSlow = occupant.State == FieldOccupantState.MaterialGather;
        bool isRoad = occupant.HasFunction(BuildingFunction.Road);
        float slowBonusFactor = 0f;
        // An input slot on an occupant gathering material starts with a 0.2 bonus.
        if (isSlow && slot->Input)
        {
            slowBonusFactor = 0.2f;
        }

        // A construction site on this occupant's field also makes it slow, and a road site makes
        // it count as a road.
        FieldOccupantID constructionOccupantID = world.Field(occupant.Position)->ConstructionSiteID;
        if (constructionOccupantID != FieldOccupantID.None)
        {
            isSlow = true;
            if (WorldUtil.GetFieldOccupant(world, constructionOccupantID, out FieldOccupant constructionOccupant)
                && constructionOccupant.HasFunction(BuildingFunction.Road))
            {
                isRoad = true;
            }
        }

        // Resource stacks ignore their fill level and use 1 when slow or 0.5 otherwise.
        if (occupant.Type == OccupantType.ResourceStack)
        {
            if (isSlow)
            {
                usageFactor = 1f;
            }
            else
            {
                usageFactor = 0.5f;
            }
        }
        // Slow occupants get a further 0.2, or 0.1 for roads, so a non-road material-gathering
        // input slot totals 0.4.
        if (isSlow)
        {
            if (isRoad == false)
            {
                slowBonusFactor += 0.2f;
            }
            else
            {
                slowBonusFactor += 0.1f;
            }
        }
        if (slot->Input && slot->BucketStorageAmount > 0)
        {
            // Example: usage 0.5 at Low or above gives (1 + 0.5) / 2 = 0.75, which becomes 1.15
            // with a 0.4 bonus. Below Low it gives (1 - 0.5) / 2 = 0.25 plus the bonus.
            basePriority = slot->Priority >= ResourceSlotPriority.Low ? 1f + usageFactor : 1f - usageFactor;
            basePriority = basePriority / 2f;
            basePriority = basePriority + slowBonusFactor;
            jobType = JobType.FetchResource;
            if (isSlow)
            {
                jobType = JobType.FetchConstructionResource;
            }
            return world.GlobalResources[(int) slot->ResourceID].FreeResourceAmount > 0;
        }
        // Reached only when the input branch did not apply, so a slot flagged both ways is treated
        // as output only once it has no room.
        if (slot->Output && slot->BucketResourceAmount > 0)
        {
            bool isProductionAutomatic = false;
            if (occupant.HasFunction(BuildingFunction.Production) &&
                occupant.State == FieldOccupantState.Complete &&
                FieldOccupantUtil.GetCurrentProductionItem(occupant, out BuildingProductionSettings.ProductionItem productionItem))
            {
                isProductionAutomatic = productionItem.ProductionAutomatic;
            }
            if (isProductionAutomatic)
            {
                slowBonusFactor += 0.1f;
            }
            // Example: usage 0.5 at Low or above gives (2 - 0.5) / 2 = 0.75, and below Low it
            // gives 0.5 / 2 = 0.25. Automatic production adds 0.1 to the bonus.
            basePriority = slot->Priority >= ResourceSlotPriority.Low ?  2f - usageFactor : usageFactor;
            basePriority = basePriority / 2f;
            basePriority = basePriority + slowBonusFactor;
            jobType = JobType.EmptyOutputSlots;
            if (occupant.Type == OccupantType.ResourceStack)
            {
                if (isSlow)
                {
                    jobType = JobType.MoveStacksFromConstructionSite;
                }
                else
                {
                    jobType = JobType.StoreResourceStacks;
                }
            }

            return isSlow || world.GlobalResources[(int) slot->ResourceID].FreeStorageAmount > 0;
        }
        basePriority = 0f;
        jobType = JobType.None;
        return false;
    }

    /// <summary>
    /// Builds a carry from the given slot to the nearest storage with room. It returns null when no
    /// storage is found or the minimum of room, held amount and carry amount is zero.
    /// </summary>
    public static SubTask[] CreateRemoveResourceTask(World world, Worker worker, ResourceSlot* sourceSlot, GridPosition sourcePosition)
    {
        bool foundStorage = ResourceSystem.FindNearestResourceStorage(world, sourcePosition, sourceSlot->ResourceID, out ResourceSlot* destinationSlot, out GridPosition destinationPosition);
        if (foundStorage)
        {
            int amount = Mathf.Min(destinationSlot->BucketStorageAmount, sourceSlot->BucketResourceAmount, sourceSlot->CarryAmount(worker));
            if (amount > 0)
            {
                return CreateTransportResourceTask(world, worker, sourcePosition, sourceSlot, destinationPosition, destinationSlot, amount);
            }
        }
        return null;
    }

    /// <summary>
    /// The reverse of CreateRemoveResourceTask: fills the given slot from the nearest source using
    /// the same three-way minimum as AssignJobToWorker, returning null when nothing can move.
    /// </summary>
    public static SubTask[] CreateFetchResourceTask(World world, Worker worker, ResourceSlot* destinationSlot, GridPosition destinationPosition)
    {
        bool foundResource = ResourceSystem.FindNearestResources(world, destinationPosition, destinationSlot->ResourceID, out ResourceSlot* sourceSlot, out GridPosition sourcePosition);
        if (foundResource)
        {
            int amount = Utilities.MathUtil.Min(sourceSlot->BucketResourceAmount, destinationSlot->BucketStorageAmount, destinationSlot->CarryAmount(worker));
            if (amount > 0)
            {
                return CreateTransportResourceTask(world, worker, sourcePosition, sourceSlot, destinationPosition, destinationSlot, amount);
            }
        }
        return null;
    }

    /// <summary>
    /// Produces walk, grab, walk, place. The source door is taken as seen from the worker and the
    /// destination door as seen from the source. The construction variant passes true to
    /// GrabResource and appends a WaitForFollowupTask.
    /// </summary>
    public static SubTask[] CreateTransportResourceTask(World world, Worker worker, GridPosition sourceSlotPosition, ResourceSlot* sourceSlot, GridPosition destinationSlotPosition, ResourceSlot* destinationSlot, int amount, bool grabConstructionResource = false)
    {
        Vector2 sourcePosition = sourceSlotPosition.ToVector2;
        if (WorldUtil.GetFieldOccupant(world, sourceSlotPosition, out FieldOccupant sourceOccupant))
        {
            sourcePosition = sourceOccupant.CalculateDoorPosition(worker.Position);
        }

        Vector2 destinationPosition = destinationSlotPosition.ToVector2;
        if (WorldUtil.GetFieldOccupant(world, destinationSlotPosition, out FieldOccupant destinationOccupant))
        {
            destinationPosition = destinationOccupant.CalculateDoorPosition(sourcePosition);
        }

        if (grabConstructionResource)
        {
            return new[]
            {
                SubTask.Move(sourcePosition),
                SubTask.GrabResource(world, sourceSlot, sourceSlotPosition, amount, true),
                SubTask.Move(destinationPosition),
                SubTask.PlaceResource(world, destinationSlot, destinationSlotPosition, amount),
                SubTask.WaitForFollowupTask()
            };
        }
        return new[]
        {
            SubTask.Move(sourcePosition),
            SubTask.GrabResource(world, sourceSlot, sourceSlotPosition, amount),
            SubTask.Move(destinationPosition),
            SubTask.PlaceResource(world, destinationSlot, destinationSlotPosition, amount)
        };
    }

    /// <summary>
    /// The resource is grabbed before the old stack is deleted. The new stack, carrying the
    /// reserved ID at the target cell, is spawned before the carried amount is discarded.
    /// </summary>
    public static SubTask[] CreateDisplaceResourceTask(World world, GridPosition sourceSlotPosition, FieldOccupantID resourceStackid, Vector2 sourceWalkPosition, Vector2 targetWalkPos, ResourceSlot* sourceSlot, int amount, FieldOccupantID stackId)
    {
        return new[]
        {
            SubTask.Move(sourceWalkPosition),
            SubTask.GrabResource(world, sourceSlot, sourceSlotPosition, amount),
            SubTask.Delete(resourceStackid),
            SubTask.Move(targetWalkPos),
            SubTask.SpawnResourceStack(new GridPosition(targetWalkPos), sourceSlot->ResourceID, amount, stackId),
            SubTask.DiscardResource(sourceSlot->ResourceID, amount),
        };
    }
}
