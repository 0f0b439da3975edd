using System.Linq;
using UnityEngine;

public static unsafe partial class FieldOccupantSystem
{
    /// <summary>
    /// Lets employees go while the building has more than its target (none while it is disabled
    /// or not complete); dead employees leave the list. New employees come from employment jobs.
    /// </summary>
    private static void UpdateBuildingWorkers(World world, FieldOccupant occupant)
    {
        for (int i = occupant.WorkerCount - 1; i >= 0; i--)
        {
            var id = occupant.Cold->Workers[i];
            if (!world.GetWorker(id, out var worker) || worker.IsDead)
                occupant.RemoveWorker(id);
        }

        int target = occupant.Disabled || occupant.State != FieldOccupantState.Complete ? 0 : occupant.TargetWorkerCount;
        while (occupant.WorkerCount > target)
        {
            var id = occupant.Cold->Workers[occupant.WorkerCount - 1];
            if (world.GetWorker(id, out var worker))
                EndEmployment(world, occupant, worker);
            else
                occupant.RemoveWorker(id);
        }
    }

    /// <summary>
    /// A mine's employee works its Mining work, each cycle bringing one unit of the deposit under
    /// it into the output (FieldOccupantUtil.CompleteMining); a cycle is started when none runs
    /// and stone is left in the ground. With the output full of mined stone the employee carries
    /// some out first, as a production building's does. Null when there is nothing to mine.
    /// </summary>
    public static SubTask[] StartMiningOrCreateJob(World world, FieldOccupant occupant, Worker worker)
    {
        if (!occupant.HasFunction(BuildingFunction.Mining) || !occupant.Cold->MiningEnabled)
        {
            return null;
        }

        if (!FieldOccupantUtil.FindDeposit(world, occupant, out var deposit))
        {
            occupant.Cold->MiningEnabled = false;
            UpdateBuildingResourceSlots(world, occupant);
            return null;
        }

        if (occupant.Cold->Work.Type == WorkType.None)
        {
            if (deposit.Cold->Work.Required < 1f)
            {
                return null;
            }

            var slot = ResourceSystem.GetResourceSlot(world, occupant.Position, deposit.Settings.Plant.Mining.MiningResource.ResourceID);
            if (slot->FreeResourceAmount >= slot->Capacity)
            {
                return JobSystem.CreateRemoveResourceTask(world, worker, slot, occupant.Position);
            }

            occupant.AddEmploymentWork(WorkType.Mining, occupant.Settings.Building.Mining.MiningDuration, occupant.Settings.Building.MaxWorkerCount, WorkUpdateType.Time);
        }

        return new[]
        {
            SubTask.MoveHiddenIfNecessary(worker, occupant),
            SubTask.Work(occupant.ID, WorkType.Mining)
        };
    }

    /// <summary>
    /// A gatherer's employee gathers inside for GatherDuration, then GatherResources adds the
    /// yield to the output; with an output too full for a yield it carries some out first.
    /// </summary>
    public static SubTask[] CreateGatheringJob(World world, FieldOccupant occupant, Worker worker)
    {
        if (!occupant.HasFunction(BuildingFunction.Gathering) || !occupant.Cold->GatheringEnabled)
        {
            return null;
        }

        var gathering = occupant.Settings.Building.Gathering;
        foreach (var resource in gathering.GatherResources)
        {
            var slot = ResourceSystem.GetResourceSlot(world, occupant.Position, resource.Resource.ResourceID);
            if (slot->FreeStorageAmount < resource.Max)
            {
                return JobSystem.CreateRemoveResourceTask(world, worker, slot, occupant.Position);
            }
        }

        return new[]
        {
            SubTask.MoveHiddenIfNecessary(worker, occupant),
            SubTask.GatherResource(occupant, gathering.GatherDuration)
        };
    }

    /// <summary>
    /// One share of each gather resource, Min..Max times the gathering efficiency the building's
    /// panel shows (the part of its area that holds its AreaOccupants), into the output; a
    /// fractional yield is rounded up by chance, so 0% gathers nothing.
    /// </summary>
    public static void GatherResources(World world, FieldOccupant occupant)
    {
        var gathering = occupant.Settings.Building.Gathering;
        var efficiency = WorldUtil.GetGatheringEfficiencyInRadius(world, occupant, occupant.Settings.Building.Radius,
            o => gathering.AreaOccupants.Contains(o.Settings), out _);
        foreach (var resource in gathering.GatherResources)
        {
            var amount = Mathf.FloorToInt(Random.Range(resource.Min, resource.Max + 1) * efficiency + Random.value);
            ResourceSystem.GetResourceSlot(world, occupant.Position, resource.Resource.ResourceID)->AddResources(world, amount);
        }
    }

    /// <summary>
    /// A collecting building's employee collects the nearest grown CollectTarget in its radius
    /// (on its plot where it has one) that nobody else collects; the harvest is then carried in
    /// (CreateStoreHarvestTask).
    /// </summary>
    public static SubTask[] CreateCollectionJob(World world, FieldOccupant occupant, Worker worker)
    {
        if (!occupant.HasFunction(BuildingFunction.Collection) || !occupant.Cold->CollectionEnabled)
        {
            return null;
        }

        var targets = occupant.Settings.Building.Collection.CollectTargets;
        var found = false;
        var nearest = default(FieldOccupant);
        foreach (var cell in WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius, true))
        {
            if ((occupant.Cold->HasPlot && world.Field(cell)->PlotID != occupant.ID) || !world.GetFieldOccupant(cell, out var plant)
                || plant.State != FieldOccupantState.Complete || plant.Cold->CollectionJobTaken || !targets.Contains(plant.Settings)
                || (plant.Cold->Work.Type == WorkType.Growth && !plant.Cold->Work.Finished))
            {
                continue;
            }

            if (!found || (plant.CalculateCenterPosition() - worker.Position).sqrMagnitude < (nearest.CalculateCenterPosition() - worker.Position).sqrMagnitude)
            {
                nearest = plant;
                found = true;
            }
        }

        if (!found)
        {
            return null;
        }

        nearest.Cold->CollectionJobTaken = true;
        return new[]
        {
            SubTask.Move(worker, nearest),
            SubTask.StartPlantCollection(nearest),
            SubTask.Work(nearest.Position, WorkType.Collect, nearest.Settings.Plant.Collectable.CollectAnimationType),
            SubTask.WaitForFollowupTask()
        };
    }

    /// <summary>
    /// Where a collecting building's employee carries a stack of its harvest: into the building's
    /// output of that resource, else (a plantation keeps no output of its seed) to the nearest
    /// storage. Other workers only carry stacks that transports may take.
    /// </summary>
    public static SubTask[] CreateStoreHarvestTask(World world, Worker worker, ResourceSlot* stack, GridPosition stackPosition)
    {
        if (!world.GetFieldOccupant(worker.Employer, out var employer) || !employer.HasFunction(BuildingFunction.Collection))
        {
            return stack->BucketResourceAmount > 0 ? JobSystem.CreateRemoveResourceTask(world, worker, stack, stackPosition) : null;
        }

        var destinationPosition = employer.Position;
        var destination = ResourceSystem.GetResourceSlot(world, destinationPosition, stack->ResourceID);
        if ((!destination->Output || destination->FreeStorageAmount <= 0)
            && !ResourceSystem.FindNearestResourceStorage(world, stackPosition, stack->ResourceID, out destination, out destinationPosition))
        {
            return null;
        }

        var amount = Mathf.Min(stack->FreeResourceAmount, destination->FreeStorageAmount, stack->CarryAmount(worker));
        return amount > 0 ? JobSystem.CreateTransportResourceTask(world, worker, stackPosition, stack, destinationPosition, destination, amount) : null;
    }

    /// <summary>
    /// A plantation's employee works on the nearest plant of its plot still being planted, else
    /// puts the chosen seed's plant on the nearest free cell of its plot (with the seed from the
    /// building's input when the seed requires it, fetched first when missing) and plants it.
    /// </summary>
    public static SubTask[] CreatePlantationJob(World world, FieldOccupant occupant, Worker worker)
    {
        if (!occupant.HasFunction(BuildingFunction.Plantation) || !occupant.Cold->PlantationEnabled || !occupant.Cold->HasPlot)
        {
            return null;
        }

        var item = occupant.Settings.Building.Plantation.PlantSettings[occupant.Cold->Plantation_SeedIndex];
        var found = false;
        var nearest = default(GridPosition);
        foreach (var cell in WorldIterators.GridCircle(world, occupant.Position, occupant.Settings.Size, occupant.Settings.Building.Radius, true))
        {
            if (world.Field(cell)->PlotID != occupant.ID)
            {
                continue;
            }

            if (world.GetFieldOccupant(cell, out var plant) && plant.State == FieldOccupantState.Construction
                && plant.Cold->Work.Type == WorkType.Plantation && !plant.Cold->Work.Finished && plant.Cold->Work.OpenPositions > 0)
            {
                return new[] { SubTask.Move(plant.Position.ToVector2), SubTask.Work(plant.ID, WorkType.Plantation) };
            }

            if (WorldUtil.IsGridRegionFree(world, cell, item.Occupant.Size, item.Occupant.Region)
                && (!found || (cell.ToVector2 - worker.Position).sqrMagnitude < (nearest.ToVector2 - worker.Position).sqrMagnitude))
            {
                nearest = cell;
                found = true;
            }
        }

        if (!found)
        {
            return null;
        }

        var work = SubTask.Work(nearest, WorkType.Plantation, AnimationType.Work);
        if (!item.RequireSeedResource)
        {
            return new[] { SubTask.Move(nearest.ToVector2), SubTask.SpawnOccupant(occupant, nearest), work };
        }

        var seedSlot = ResourceSystem.GetResourceSlot(world, occupant.Position, item.Seed.Resource.ResourceID);
        if (seedSlot->FreeResourceAmount < item.Seed.Amount)
        {
            return JobSystem.CreateFetchResourceTask(world, worker, seedSlot, occupant.Position);
        }

        return new[]
        {
            SubTask.Move(worker, occupant),
            SubTask.GrabResource(world, seedSlot, occupant.Position, item.Seed.Amount),
            SubTask.Move(nearest.ToVector2),
            SubTask.SpawnOccupant(occupant, nearest),
            SubTask.DiscardResource(item.Seed.Resource.ResourceID, item.Seed.Amount),
            work
        };
    }

    /// <summary>
    /// Puts the plantation's chosen seed's plant on its plot's cell, where an employee then does
    /// its Plantation work (UpdateState_Plant completes it). False when the cell is no longer
    /// free or no longer on the plot.
    /// </summary>
    public static bool PlantSeed(World world, FieldOccupantID plantationId, GridPosition cell)
    {
        if (!world.GetFieldOccupant(plantationId, out var plantation) || world.Field(cell)->PlotID != plantation.ID)
        {
            return false;
        }

        var plantationSettings = plantation.Settings.Building.Plantation;
        var settings = plantationSettings.PlantSettings[plantation.Cold->Plantation_SeedIndex].Occupant;
        if (!WorldUtil.IsGridRegionFree(world, cell, settings.Size, settings.Region))
        {
            return false;
        }

        var plant = WorldUtil.CreateFieldOccupantInstantly(world, new FieldOccupantCreation
        {
            Settings = settings,
            Position = cell,
            State = FieldOccupantState.Construction,
            SeedFromId = true
        });
        plant.AddEmploymentWork(WorkType.Plantation, plantationSettings.PlantationDuration, 1, WorkUpdateType.Time);
        return true;
    }
}
