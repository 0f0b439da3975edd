/*
 * Each ScheduleEvent overload packs a setting's id, its configuration, the event kind and a seed
 * into a GlobalEventData, and Add appends it to world.GlobalEvents.ActiveEvents. Update goes over
 * a copy of that list. For each event, UpdateEvent runs the immediate effects on the first pass,
 * then the decision, then each delayed step in a fixed order. Effects that roll dice each build
 * their own System.Random from the event's seed, so the same seed gives the same sequence of rolls
 * for workers, picks and placements. The static set of opened decisions is shared by every world
 * and loses an event when Update removes it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts events (from settings, biome events, creature and scavenging missions) and runs them:
/// each enabled step of the event's configuration happens once, after its delay, and sets its
/// flag on the GlobalEventData; steps without a flag happen on the first update. An event is
/// removed when GlobalEventData.HasFinished says all its steps are done. A decision that is not
/// answered in time takes its first possible answer.
/// </summary>
public static class GlobalEventSystem
{
    // Decisions that cannot be postponed are opened once per event (not saved: reopened after loading).
    private static readonly HashSet<GlobalEventData> _openedDecisions = new HashSet<GlobalEventData>();

    #region Scheduling

    /// <summary>
    /// Returns null for a null setting, so follow-up lists and decision answers can hold empty
    /// entries without a check by the caller.
    /// </summary>
    public static GlobalEventData ScheduleEvent(World world, GlobalEventSetting setting)
    {
        if (setting == null)
        {
            return null;
        }
        return Add(world, new GlobalEventData(world, EGlobalEventType.GlobalEvent, setting.ID, setting.Configuration, NewSeed()));
    }

    public static GlobalEventData ScheduleEvent(World world, BiomeEventSetting setting)
    {
        if (setting == null)
        {
            return null;
        }
        return Add(world, new GlobalEventData(world, EGlobalEventType.BiomeEvent, setting.ID, setting.Event, NewSeed()));
    }

    public static GlobalEventData ScheduleEvent(World world, AnimalMission mission)
    {
        if (mission == null)
        {
            return null;
        }
        return Add(world, new GlobalEventData(world, EGlobalEventType.AnimalMission, mission.ID, mission.Outcome, NewSeed()));
    }

    /// <summary>
    /// Draws a fresh seed; the overload that takes a seed ties the outcome to a location instead.
    /// </summary>
    public static GlobalEventData ScheduleEvent(World world, ScavengingMission mission, FieldOccupantID scavengingBuilding)
    {
        return ScheduleEvent(world, mission, scavengingBuilding, NewSeed());
    }

    /// <summary>
    /// The seed of the mission's location, so the outcome matches what the location promised.
    /// </summary>
    public static GlobalEventData ScheduleEvent(World world, ScavengingMission mission, FieldOccupantID scavengingBuilding, int seed)
    {
        if (mission == null)
        {
            return null;
        }
        GlobalEventData data = new GlobalEventData(world, EGlobalEventType.ScavengingMission, mission.ID, mission.Outcome, seed);
        // The building is kept so AffectWorkers can limit scavenger-only effects to the workers it
        // employs.
        data.ScavengingBuildingId = scavengingBuilding;
        return Add(world, data);
    }

    private static GlobalEventData Add(World world, GlobalEventData data)
    {
        // Parts are filled before the event joins the list, so no step of the first UpdateEvent
        // sees a null decision or occupant spawn part.
        FillMissingParts(data);
        world.GlobalEvents.ActiveEvents.Add(data);
        return data;
    }

    /// <summary>
    /// Settings read without the decision or occupant spawn part leave it null; an absent part
    /// is a disabled one. Also needed after loading, which takes the configuration from the
    /// settings again.
    /// </summary>
    private static void FillMissingParts(GlobalEventData data)
    {
        if (data.Config.Decision == null)
        {
            data.Config.Decision = new DecidableEvent();
        }
        if (data.Config.SpawnOccupants == null)
        {
            data.Config.SpawnOccupants = new SpawnOccupantsEffect();
        }
    }

    private static int NewSeed()
    {
        // This is UnityEngine.Random, whose integer Range excludes the upper bound, so seeds run
        // from 0 to int.MaxValue - 1.
        return Random.Range(0, int.MaxValue);
    }

    #endregion

    #region Running

    public static void Update(World world)
    {
        // While paused, no step runs and no event is removed as finished.
        if (world.Time.IsPaused)
        {
            return;
        }
        List<GlobalEventData> events = world.GlobalEvents.ActiveEvents;
        // Steps may schedule further events; those run from the next frame on.
        GlobalEventData[] running = events.ToArray();
        foreach (GlobalEventData data in running)
        {
            FillMissingParts(data);
            UpdateEvent(world, data);
            // A finished event also leaves the opened-decision set, so the static set does not
            // keep events that are gone.
            if (data.HasFinished(world))
            {
                events.Remove(data);
                _openedDecisions.Remove(data);
            }
        }
    }

    private static void UpdateEvent(World world, GlobalEventData data)
    {
        EventConfiguration config = data.Config;
        // Each delayed step compares this runtime with its own delay.
        float runtime = data.GetRuntime(world);

        // Immediate effects run only before UpdatedOnce is set at the end of this method, so they
        // happen once per event.
        if (!data.UpdatedOnce)
        {
            ApplyImmediateEffects(world, data);
        }

        // The decision is settled before the popup step, so a decision that times out on this pass
        // is already made and the popup will not open its panel.
        UpdateDecision(world, data, runtime);

        if (config.ShowNotification.Enabled && !data.NotificationShown && runtime >= config.ShowNotification.Delay)
        {
            // The flag is set even when no notification is assigned, so the step still counts as
            // done.
            data.NotificationShown = true;
            if (config.ShowNotification.Notification != null)
            {
                UISystem.ShowNotification(world, config.ShowNotification.Notification, data.Data.GetLocalizationParameters());
            }
        }

        if (config.ShowPopup.Enabled)
        {
            UpdatePopup(world, data, runtime);
        }

        if (config.EarthQuake.Enabled && !data.EarthQuakeTriggered && runtime >= config.EarthQuake.Delay)
        {
            data.EarthQuakeTriggered = true;
            EarthQuakeEffect quake = config.EarthQuake;
            // The custom setting is used only when it is asked for and assigned. Otherwise the
            // default for the quake type is used, indexed by the enum value.
            EarthquakeSetting setting = quake.UseCustomSetting && quake.Setting != null
                ? quake.Setting
                : Game.Settings.Environment.DefaultQuakeSettings[(int)quake.QuakeType];
            AnimalSystem.InitiateQuake(world, quake.QuakeType, setting, quake.Force, quake.PlayAnimation);
        }

        if (config.SpawnWorkers.Enabled && !data.WorkersSpawned && runtime >= config.SpawnWorkers.Delay)
        {
            data.WorkersSpawned = true;
            SpawnWorkers(world, data);
        }

        // Receiving and losing goods have no delay check. They happen on the first update in which
        // their flag is clear.
        if (config.ReceiveResources.Enabled && !data.ResourceReceived)
        {
            data.ResourceReceived = true;
            ReceiveResources(world, data);
        }

        if (config.LoseResources.Enabled && !data.ResourceRemoved)
        {
            data.ResourceRemoved = true;
            LoseResources(world, data);
        }

        if (config.SpawnOccupants != null && config.SpawnOccupants.Enabled && !data.OccupantsSpawned && runtime >= config.SpawnOccupants.Delay)
        {
            // Both spawn flags are set before spawning, and only once the delay has passed.
            data.OccupantSpawnInitialized = true;
            data.OccupantsSpawned = true;
            SpawnOccupants(world, data);
        }

        // Marks the first pass as done, which keeps ApplyImmediateEffects from running again.
        data.UpdatedOnce = true;
    }

    /// <summary>
    /// Steps without their own flag: knowledge, workers affected, follow-up events, creature
    /// stats and status effects.
    /// </summary>
    private static void ApplyImmediateEffects(World world, GlobalEventData data)
    {
        EventConfiguration config = data.Config;
        if (config.ReceiveKnowledge.Enabled)
        {
            world.Research.KnowledgeAmount += data.Data.ReceivedKnowledgeAmount;
        }
        if (config.LoseKnowledge.Enabled)
        {
            world.Research.KnowledgeAmount = Mathf.Max(0, world.Research.KnowledgeAmount - data.Data.LostKnowledgeAmount);
        }
        if (config.AffectWorkers.Enabled)
        {
            AffectWorkers(world, data);
        }
        if (config.TriggerEvents.Enabled && config.TriggerEvents.Events != null)
        {
            foreach (GlobalEventSetting follow in config.TriggerEvents.Events)
            {
                ScheduleEvent(world, follow);
            }
        }
        if (config.AnimalStatChange.Enabled && config.AnimalStatChange.Changes != null)
        {
            foreach (AnimalStatChangeSetting change in config.AnimalStatChange.Changes)
            {
                if (change != null && change.Stat != null)
                {
                    change.Apply(world);
                }
            }
        }
        if (config.ApplyStatusEffects.Enabled && config.ApplyStatusEffects.Effects != null)
        {
            foreach (ApplyStatusEffectSetting effect in config.ApplyStatusEffects.Effects)
            {
                if (effect.StatusEffect != null)
                {
                    StatusEffectSystem.AddStatusEffect(world, effect.StatusEffect);
                }
            }
        }
        if (config.RemoveStatusEffects.Enabled && config.RemoveStatusEffects.Effects != null)
        {
            foreach (ApplyStatusEffectSetting effect in config.RemoveStatusEffects.Effects)
            {
                if (effect.StatusEffect != null)
                {
                    StatusEffectSystem.RemoveStatusEffect(world, effect.StatusEffect);
                }
            }
        }
    }

    private static void UpdateDecision(World world, GlobalEventData data, float runtime)
    {
        DecidableEvent decision = data.Config.Decision;
        // Nothing is left to do once the decision has been answered or has timed out.
        if (decision == null || !decision.Enabled || data.DecisionMade)
        {
            return;
        }
        // With DecisionDuration 30, any pass at runtime 30 or later takes the first answer whose
        // requirements hold. If none holds, nothing is scheduled, but the decision still counts as
        // made.
        if (runtime >= decision.DecisionDuration)
        {
            // Time is up: the first answer that can be taken is taken.
            data.DecisionMade = true;
            if (decision.Answers != null)
            {
                foreach (EventDecision answer in decision.Answers)
                {
                    if (answer != null && answer.AreRequirementsFullfilled(world))
                    {
                        ScheduleEvent(world, answer.Outcome);
                        break;
                    }
                }
            }
            return;
        }
        // A decision that cannot be postponed opens here on its first pending pass; the set keeps
        // it from reopening every frame. A postponable one opens only through a decision popup.
        if (!decision.Postponable && !_openedDecisions.Contains(data))
        {
            _openedDecisions.Add(data);
            UISystem.ShowDecisionPanel(world, data);
        }
    }

    /// <summary>
    /// An info popup is the event's notification shown to the player; the camera step then turns
    /// to the requested view or to the first occupant of the given kind.
    /// </summary>
    private static void UpdatePopup(World world, GlobalEventData data, float runtime)
    {
        ShowPopup popup = data.Config.ShowPopup;
        if (!data.PopupShown && runtime >= popup.Delay)
        {
            data.PopupShown = true;
            // The panel opens only while the decision is enabled and still pending. The event is
            // recorded in the set, so UpdateDecision will not open it again.
            if (popup.PopupType == EPopupType.Decision && data.Config.Decision != null && data.Config.Decision.Enabled && !data.DecisionMade)
            {
                _openedDecisions.Add(data);
                UISystem.ShowDecisionPanel(world, data);
            }
        }
        // With Delay 5 and MovementDelay 2, the camera moves at runtime 7. Without
        // ChangeCameraMovement, the flag is set at runtime 5 and nothing moves.
        if (data.PopupShown && !data.CameraMovementTriggered && runtime >= popup.Delay + (popup.ChangeCameraMovement ? popup.MovementDelay : 0f))
        {
            data.CameraMovementTriggered = true;
            if (popup.ChangeCameraMovement)
            {
                MoveCamera(world, popup);
            }
        }
    }

    private static void MoveCamera(World world, ShowPopup popup)
    {
        // The first occupant in index order whose settings are that exact object wins. When there
        // is none, the camera mode change below is used instead.
        if (popup.MoveToOccupant != null)
        {
            for (int i = 0; i < world.FieldOccupants.Count; i++)
            {
                FieldOccupant occupant = world.FieldOccupants.GetByIndex(i);
                if (occupant.Settings == popup.MoveToOccupant)
                {
                    CameraMovementSystem.MoveCameraTowardsOccupant(world, occupant.ID);
                    return;
                }
            }
        }
        // The transition is started only when the current mode differs from the target.
        if (world.CameraMovement.CameraMode != popup.CameraTarget)
        {
            CameraMovementSystem.TransitionTo(world, popup.CameraTarget);
        }
    }

    #endregion

    #region Effects

    private static void SpawnWorkers(World world, GlobalEventData data)
    {
        SpawnWorkersEffect spawn = data.Config.SpawnWorkers;
        WorkerSetting setting = spawn.Worker;
        // Without a worker setting nobody spawns, though WorkersSpawned is already set by the
        // caller.
        if (setting == null)
        {
            return;
        }
        // One generator is shared by the three groups in this order: healthy, hungry with hunger
        // 1, then poisoned with poison 1. Each group's positions therefore depend on the rolls
        // taken by the groups before it.
        System.Random random = new System.Random(data.Seed);
        SpawnWorkerGroup(world, data, setting, spawn.Region, data.Data.HealthyWorkerSpawnAmount, random, 0, 0);
        SpawnWorkerGroup(world, data, setting, spawn.Region, data.Data.HungryWorkerSpawnAmount, random, 1, 0);
        SpawnWorkerGroup(world, data, setting, spawn.Region, data.Data.PoisonedWorkerSpawnAmount, random, 0, 1);
    }

    private static void SpawnWorkerGroup(World world, GlobalEventData data, WorkerSetting setting, AnimalRegionType region, int count,
        System.Random random, byte hunger, byte poison)
    {
        for (int i = 0; i < count; i++)
        {
            // A region that is absent or has no positions ends this group's loop at once.
            if (!RandomRegionPosition(world, region, random, out GridPosition position))
            {
                return;
            }
            Worker worker = WorldUtil.CreateWorker(world, setting, position.ToVector2, world.BiomeTrack.CurrentBiome);
            // A worker that could not be created is skipped without retrying, so fewer than count
            // may appear.
            if (worker == null)
            {
                continue;
            }
            // Called for every new worker, with 0 for the groups that are not poisoned.
            WorkerSystem.SetPoison(world, worker, poison);
            // For example, with an interval of 60 seconds and time 500, a worker with hunger 1
            // gets LastMealTime 440.
            if (hunger > 0)
            {
                // Hungry newcomers last ate one upkeep interval ago.
                worker.LastMealTime = world.Time.Time - Game.Settings.UpkeepSettings.UpkeepIntervalInSeconds * hunger;
                worker.Hunger = hunger;
            }
            WorkerSystem.TryAssignRandomMoveTask(worker, world, 2f);
        }
    }

    /// <summary>
    /// Received goods go into storages with room, the nearest to the village's middle first; what
    /// does not fit is put down as stacks there.
    /// </summary>
    private static unsafe void ReceiveResources(World world, GlobalEventData data)
    {
        ChangeResource change = data.Config.ReceiveResources;
        if (change.Resources == null || data.Data.AddedResourceAmounts == null)
        {
            return;
        }
        // Integer halves: a 101 by 80 grid gives the center (50, 40).
        GridPosition center = new GridPosition(world.GridWidth / 2, world.GridHeight / 2);
        // Resources and amounts are paired by index, and the loop stops at the shorter list.
        for (int i = 0; i < change.Resources.Count && i < data.Data.AddedResourceAmounts.Count; i++)
        {
            ResourceSetting resource = change.Resources[i].Resource;
            int amount = data.Data.AddedResourceAmounts[i];
            if (resource == null || amount <= 0)
            {
                continue;
            }
            // The search repeats after each fill because the slot just filled may now be full. For
            // example, 30 units going into slots that take 20 and then 10 are used up in two
            // passes.
            while (amount > 0 && ResourceSystem.FindNearestResourceStorage(world, center, resource.ResourceID, out ResourceSlot* slot, out _))
            {
                int added = slot->AddResources(world, amount);
                // A slot that accepts nothing would be found again endlessly, so the loop stops
                // here and the rest becomes stacks.
                if (added <= 0)
                {
                    break;
                }
                amount -= added;
            }
            if (amount > 0)
            {
                WorldUtil.CreateResourceStacks(world, center, resource.ResourceID, amount, Priority.High);
            }
        }
    }

    /// <summary>
    /// Lost goods are taken from whatever offers them (storages, outputs, stacks), up to the
    /// amount; reserved goods stay.
    /// </summary>
    private static unsafe void LoseResources(World world, GlobalEventData data)
    {
        ChangeResource change = data.Config.LoseResources;
        if (change.Resources == null || data.Data.LostResourceAmounts == null)
        {
            return;
        }
        // Resources and amounts are paired by index, as in ReceiveResources.
        for (int i = 0; i < change.Resources.Count && i < data.Data.LostResourceAmounts.Count; i++)
        {
            ResourceSetting resource = change.Resources[i].Resource;
            int amount = data.Data.LostResourceAmounts[i];
            if (resource == null)
            {
                continue;
            }
            // Occupants are visited in index order until the amount is used up. Any part that no
            // slot can give is simply not taken.
            for (int o = 0; o < world.FieldOccupants.Count && amount > 0; o++)
            {
                FieldOccupant occupant = world.FieldOccupants.GetByIndex(o);
                ResourceSlot* slot = world.ResourceSlot(resource.ResourceID, occupant.Position);
                // Only output slots count, and only their unreserved amount. For example, losing
                // 15 where the first slot offers 10 and the second offers 8 takes 10, then 5.
                int take = Mathf.Min(amount, slot->Output ? slot->FreeResourceAmount : 0);
                // A failed removal leaves the amount unchanged and moves on to the next occupant.
                if (take > 0 && slot->TryRemoveUnreservedResources(world, take))
                {
                    amount -= take;
                }
            }
        }
    }

    private static void AffectWorkers(World world, GlobalEventData data)
    {
        AffectWorker affect = data.Config.AffectWorkers;
        List<Worker> candidates = new List<Worker>();
        foreach (Worker worker in world.Workers.Values)
        {
            if (worker.IsDead)
            {
                continue;
            }
            // With OnlyAffectScavengers, only living workers employed by the event's scavenging
            // building qualify. Without such a building, no worker does.
            if (affect.OnlyAffectScavengers && (data.ScavengingBuildingId == FieldOccupantID.None || worker.Employer != data.ScavengingBuildingId))
            {
                continue;
            }
            candidates.Add(worker);
        }
        System.Random random = new System.Random(data.Seed);
        // Never more than the candidates at hand; a configured amount of zero or less affects
        // nobody.
        int count = Mathf.Min(data.Data.WorkerAffectAmount, candidates.Count);
        for (int i = 0; i < count; i++)
        {
            // Picks are made without replacement, so no worker is affected twice by one event.
            int index = random.Next(candidates.Count);
            Worker worker = candidates[index];
            candidates.RemoveAt(index);
            switch (affect.Effect)
            {
                case AffectWorker.EWorkerAffectType.Kill:
                    // A death counts as a scavenging death only for scavenger-only effects.
                    WorkerSystem.KillWorker(world, worker, affect.OnlyAffectScavengers ? EWorkerDeathReason.Scavenging : EWorkerDeathReason.None);
                    break;
                case AffectWorker.EWorkerAffectType.Poison:
                    WorkerSystem.SetPoison(world, worker, (byte)(worker.Poison + 1));
                    break;
                case AffectWorker.EWorkerAffectType.MakeHungry:
                    // Hunger rises by one, up to 2, and the last meal is moved back by that many
                    // intervals. For example, hunger 1 becomes 2, with LastMealTime two intervals
                    // before now.
                    worker.Hunger = (byte)Mathf.Min(2, worker.Hunger + 1);
                    worker.LastMealTime = world.Time.Time - Game.Settings.UpkeepSettings.UpkeepIntervalInSeconds * worker.Hunger;
                    break;
            }
        }
    }

    private static void SpawnOccupants(World world, GlobalEventData data)
    {
        OccupantSpawnSetting[] spawns = data.Config.SpawnOccupants.Occupants;
        if (spawns == null)
        {
            return;
        }
        // A fresh generator from the same seed the other effects use.
        System.Random random = new System.Random(data.Seed);
        foreach (OccupantSpawnSetting spawn in spawns)
        {
            if (spawn.Occupant == null)
            {
                continue;
            }
            // The count is rolled per entry from its range, using the event's generator.
            int count = spawn.Count.Random(random);
            for (int i = 0; i < count; i++)
            {
                // A few places are tried for each occupant; it is left out when none fits.
                for (int tries = 0; tries < 10; tries++)
                {
                    // A region with no positions drops this occupant without further tries.
                    if (!RandomRegionPosition(world, spawn.Region, random, out GridPosition position))
                    {
                        break;
                    }
                    // The footprint must be free and off any plot within the region. The occupant
                    // is then placed as nature.
                    if (WorldUtil.IsGridRegionFreeAndNoPlot(world, position, spawn.Occupant.Size, spawn.Region, false))
                    {
                        WorldUtil.CreateFieldOccupant(world, spawn.Occupant, position, FieldOccupantState.AsNature);
                        break;
                    }
                }
            }
        }
    }

    private static bool RandomRegionPosition(World world, AnimalRegionType region, System.Random random, out GridPosition position)
    {
        position = default;
        // Regions are indexed by the enum value; a missing array or an index past its end yields
        // no position.
        if (world.AnimalRegions == null || (int)region >= world.AnimalRegions.Length)
        {
            return false;
        }
        GridPosition[] positions = world.AnimalRegions[(int)region].Positions;
        if (positions == null || positions.Length == 0)
        {
            return false;
        }
        // Every position in the region is equally likely.
        position = positions[random.Next(positions.Length)];
        return true;
    }

    #endregion
}
