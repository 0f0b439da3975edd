using UnityEngine;

/// <summary>
/// Runs the research: a chosen research starts once its knowledge cost can be paid, then the
/// workers working in research buildings advance it (ResearchSpeed is their summed
/// productivity, 1 for one worker at normal productivity; ResearchSpeed itself counts every
/// researcher employed there, so it also shows what a next research would get). A finished research unlocks its
/// buildings and the next queued one follows.
/// </summary>
public static class ResearchSystem
{
    public static void StartResearch(World world, ResearchSetting research)
    {
        ResearchState state = world.Research;
        if (research == null || state.IsUnlocked(research) || state.CurrentResearch == research)
        {
            return;
        }
        // A research whose cost was paid is given back when another one replaces it.
        if (state.CurrentResearch != null && state.CurrentResearchStarted)
        {
            state.KnowledgeAmount += state.CurrentResearch.KnowledgeCost;
        }
        state.FutureResearch.Remove(research);
        state.CurrentResearch = research;
        state.CurrentResearchStarted = false;
        state.ResearchProgress = 0f;
        state.ShouldShowPopup = false;
        TryPayResearch(state);
    }

    public static void Update(World world)
    {
        ResearchState state = world.Research;
        // A queued research starts once its required research is done.
        ResearchSetting queued = state.CurrentResearch == null ? state.FutureResearch.Find(state.IsReadyToBeResearched) : null;
        if (queued != null)
        {
            StartResearch(world, queued);
        }
        if (state.CurrentResearch != null && !state.CurrentResearchStarted)
        {
            TryPayResearch(state);
        }

        bool researching = state.CurrentResearch != null && state.CurrentResearchStarted;
        float speed = 0f;
        for (int i = 0; i < world.FieldOccupants.Count; i++)
        {
            FieldOccupant occupant = world.FieldOccupants.GetByIndex(i);
            if (!IsResearchBuilding(occupant))
            {
                continue;
            }
            speed += UpdateResearchBuilding(world, occupant, researching);
        }
        state.ResearchSpeed = GetNumberOfResearchWorkers(world) * world.Productivity.EffectiveProductivity;

        // A new research building or a finished research asks the player for the next research.
        if (state.ShouldShowPopup && state.CurrentResearch == null && GetNumberOfResearchBuildingss(world) > 0)
        {
            state.ShouldShowPopup = false;
            UISystem.ShowResearchPopup(world, true);
        }

        if (!researching || world.Time.IsPaused)
        {
            return;
        }
        state.ResearchProgress += world.Time.DeltaTime * speed;
        if (state.ResearchProgress >= state.CurrentResearch.GetDuration())
        {
            CompleteResearch(world, state);
        }
    }

    /// <summary>
    /// Keeps the building's employed research work running while a research is under way (and
    /// removes it otherwise); returns what its working researchers add to the speed.
    /// </summary>
    private static unsafe float UpdateResearchBuilding(World world, FieldOccupant occupant, bool researching)
    {
        Work* work = &occupant.Cold->Work;
        bool usable = researching && occupant.State == FieldOccupantState.Complete && !occupant.Disabled && !occupant.Cold->WasDamaged;
        if (!usable)
        {
            if (work->Type == WorkType.Research)
            {
                occupant.ClearWork();
            }
            return 0f;
        }
        if (work->Type == WorkType.None || (work->Type == WorkType.Research && work->Finished))
        {
            // The work only keeps the researchers busy; its length does not limit the research.
            occupant.AddEmploymentWork(WorkType.Research, world.Research.CurrentResearch.GetDuration(),
                Mathf.Max(1, (int)occupant.Settings.Building.MaxWorkerCount), WorkUpdateType.Time);
        }
        if (work->Type != WorkType.Research)
        {
            return 0f;
        }
        return work->WorkerCount * world.Productivity.EffectiveProductivity;
    }

    private static void TryPayResearch(ResearchState state)
    {
        if (state.CurrentResearch != null && !state.CurrentResearchStarted && state.KnowledgeAmount >= state.CurrentResearch.KnowledgeCost)
        {
            state.KnowledgeAmount -= state.CurrentResearch.KnowledgeCost;
            state.CurrentResearchStarted = true;
        }
    }

    private static void CompleteResearch(World world, ResearchState state)
    {
        ResearchSetting done = state.CurrentResearch;
        state.ToggleResearch(done.ID, true);
        state.CurrentResearch = null;
        state.CurrentResearchStarted = false;
        state.ResearchProgress = 0f;
        state.FutureResearch.Remove(done);
        // With nothing queued that can start, the player is asked to choose the next research.
        ResearchSetting next = state.FutureResearch.Find(state.IsReadyToBeResearched);
        state.ShouldShowPopup = next == null;
        if (next != null)
        {
            StartResearch(world, next);
        }
    }

    /// <summary>
    /// Living workers employed in completed research buildings.
    /// </summary>
    public static int GetNumberOfResearchWorkers(World world)
    {
        int count = 0;
        foreach (Worker worker in world.Workers.Values)
        {
            if (!worker.IsDead && world.GetFieldOccupant(worker.Employer, out FieldOccupant employer) && IsResearchBuilding(employer)
                && employer.State == FieldOccupantState.Complete)
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Completed research buildings.
    /// </summary>
    public static int GetNumberOfResearchBuildingss(World world)
    {
        int count = 0;
        for (int i = 0; i < world.FieldOccupants.Count; i++)
        {
            FieldOccupant occupant = world.FieldOccupants.GetByIndex(i);
            if (IsResearchBuilding(occupant) && occupant.State == FieldOccupantState.Complete)
            {
                count++;
            }
        }
        return count;
    }

    private static bool IsResearchBuilding(FieldOccupant occupant)
    {
        return occupant.Type == OccupantType.Building && occupant.HasFunction(BuildingFunction.Research);
    }
}
