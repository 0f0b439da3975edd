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
}
