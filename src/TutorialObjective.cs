/*
 * Tutorial objectives, each a subclass that tests one condition on the World in IsFulfilled. The
 * base class wraps that test in WasFulfilled, which latches the first success unless CanReset is
 * set. Subclasses may override GetAmountText to show progress as "current / target", and WasFailed
 * to report that the objective can no longer be met. Several objectives keep runtime state in
 * their fields, such as baselines, cached UI lookups and latched flags, and polling IsFulfilled
 * advances that state. Many scan world.FieldOccupants through a filtered iterator and read
 * per-occupant data through the unsafe Cold pointer.
 */
using System;
using System.Linq;
using MSLib.Linq;
using UnityEngine;

#region Basic Objectives

public abstract class TutorialObjective : ITutorialObjective
{
    /// <summary>
    /// When true, WasFulfilled re-evaluates on every call, so the objective can drop back to
    /// unfulfilled. When false, the first success is kept in _fulfilled.
    /// </summary>
    public bool CanReset;

    public TranslationTerm ObjectiveTranslationTerm;

    public bool HasGamepadAlternative;
    public TranslationTerm GamepadObjective;
        
    /// <summary>
    /// Not serialized, so it starts false on each deserialization; otherwise only Reset clears it.
    /// </summary>
    [NonSerialized] private bool _fulfilled;
    
    public abstract bool IsFulfilled(World world);
        
    /// <summary>
    /// Init goes through the virtual Reset, so a subclass's Reset override also runs during Init.
    /// </summary>
    public virtual void Init() { Reset(); }
    public virtual void Reset() { _fulfilled = false; }

    /// <summary>
    /// With CanReset false, a single true result from IsFulfilled sticks. Later calls return true
    /// without polling the world, so subclasses that update state inside IsFulfilled stop being
    /// polled once latched.
    /// </summary>
    public bool WasFulfilled(World world)
    {
        if(CanReset) return IsFulfilled(world);
        if(_fulfilled) return true;

        _fulfilled = IsFulfilled(world);
        return _fulfilled;
    }

    /// <summary>
    /// By default an objective never fails.
    /// </summary>
    public virtual bool WasFailed(World world)
    {
        return false;
    }
    
    public string GetObjectiveText(World world)
    {
        // The device type is checked on every call, so the text follows the currently active input
        // device.
        if (HasGamepadAlternative && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            return GamepadObjective.ToString();
        }
        
        return ObjectiveTranslationTerm.ToString();
    }

    /// <summary>
    /// Empty by default; only subclasses with a count override it.
    /// </summary>
    public virtual string GetAmountText(World world)
    {
        return "";
    }
}
#endregion

#region Research Objectives

[Serializable]
public class TutorialObjectiveResearch : TutorialObjective
{
    public ResearchSetting Research;
    
    public bool FullfilledWhenSelected;
    
    public override bool IsFulfilled(World world)
    {
        // If set, merely selecting Research as the current research counts, as well as having it
        // unlocked.
        if (FullfilledWhenSelected)
        {
            return world.Research.CurrentResearch == Research || world.Research.IsUnlocked(Research);
        }

        return world.Research.IsUnlocked(Research);
    }
}
#endregion

#region Building Objectives

[Serializable]
public class TutorialObjectiveOccupant : TutorialObjective
{
    public OccupantAmount OccupantAmount;
    public bool FulfilledWhenPlaced;
    
    /// <summary>
    /// A null or empty occupant list is treated as already fulfilled.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        if (OccupantAmount.Occupants == null || OccupantAmount.Occupants.Length == 0) return true;

        int occupantAmount = 0;

        // Counts are summed over every listed setting, and a setting listed twice is counted
        // twice. For example, 2 matching occupants of one setting and 1 of another give 3, which
        // is then compared with Amount.
        foreach (var occupant in OccupantAmount.Occupants)
        {
            // With FulfilledWhenPlaced set, occupants still under construction count too;
            // otherwise only Complete ones do.
            occupantAmount += WorldUtil.GetFieldOccupantCount(world, o => o.Settings == occupant && (FulfilledWhenPlaced || o.State == FieldOccupantState.Complete));
        }
        
        return ConditionHelper.Compare(occupantAmount, OccupantAmount.ComparisonType, OccupantAmount.Amount);
    }
    
    /// <summary>
    /// Uses the same counting as IsFulfilled. With Amount of 0 or below, only the count is shown,
    /// e.g. "3"; otherwise it shows "3 / 5". An empty list displays "0" even though IsFulfilled
    /// returns true.
    /// </summary>
    public override string GetAmountText(World world)
    {
        var occupantAmount = 0;

        if (OccupantAmount.Occupants != null)
        {
            foreach (var occ in OccupantAmount.Occupants)
            {
                occupantAmount += WorldUtil.GetFieldOccupantCount(world, o => o.Settings == occ && (FulfilledWhenPlaced || o.State == FieldOccupantState.Complete));
            }
        }
        
        if (OccupantAmount.Amount <= 0)
        {
            return $"{occupantAmount}";
        }
        
        return $"{occupantAmount} / {OccupantAmount.Amount}";
    }
}
#endregion

#region Resource Objectives

[Serializable]
public class TutorialObjectiveResource : TutorialObjective
{
    public ResourceAmount ResourceAmount;

    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
    
    /// <summary>
    /// Checks the current available stock, not the amount produced, so spending resources can make
    /// this false again when CanReset is set.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        return ConditionHelper.Compare(ResourceSystem.GetAvailableResourceAmount(world, ResourceAmount.Resource.ResourceID),
            ComparisonType, ResourceAmount.Amount);
    }
    
    public override string GetAmountText(World world)
    {
        var resourceAmount = ResourceSystem.GetAvailableResourceAmount(world, ResourceAmount.Resource.ResourceID);
        
        return $"{resourceAmount} / {ResourceAmount.Amount}";
    }
}
#endregion

[Serializable]
public class TutorialObjectiveResourceProduce : TutorialObjective
{
    public ResourceAmount ResourceAmount;

    /// <summary>
    /// These four fields are runtime-only progress state that Reset clears.
    /// </summary>
    [NonSerialized] private bool _init;
    [NonSerialized] private int  _currentAmount;
    /// <summary>
    /// Accumulated positive change in free stock since the baseline was taken.
    /// </summary>
    [NonSerialized] private int  _totalAmount;
    [NonSerialized] private bool _hasBaseline;

    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;

    public override void Init()
    {
        // base.Init calls this class's Reset, which clears _init, so _init must be set after the
        // base call or counting would never start.
        base.Init();

        _init = true;
    }

    public override void Reset()
    {
        base.Reset();

        _init = false;
        _currentAmount = 0;
        _totalAmount = 0;
        _hasBaseline = false;
    }

    /// <summary>
    /// Only increases between consecutive polls are added; drops are ignored. For example, with a
    /// baseline of 10, later polls reading 14, 12 and 15 give totals of 4, 4 and 7.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        var res = world.GlobalResources[(int) ResourceAmount.Resource.ResourceID];

        // Before Init nothing is recorded, so production during that time never counts.
        if (!_init) return false;
        
        var prevAmount = _currentAmount;
        _currentAmount = res.FreeResourceAmount;

        if (!_hasBaseline)
        {
            // The first poll after Init only records the starting stock.
            _hasBaseline = true;
            prevAmount = _currentAmount;
        }

        var diff = _currentAmount - prevAmount;
        
        if(diff > 0) _totalAmount += diff;

        return ConditionHelper.Compare(_totalAmount, ComparisonType, ResourceAmount.Amount);
    }
    
    public override string GetAmountText(World world)
    {
        // Reads only the accumulated total, so it shows 0 until IsFulfilled has been polled after
        // Init.
        return $"{_totalAmount} / {ResourceAmount.Amount}";
    }
}
#region Mission Objectives

[Serializable]
public class TutorialObjectiveScavengingMission : TutorialObjective
{
    /// <summary>
    /// Passes once any complete building with the scavenging function holds a ScavengingMissionId
    /// of zero or more.
    /// </summary>
    public override unsafe bool IsFulfilled(World world)
    {
        var iter = world.FieldOccupants.GetIterator(o => o.Type == OccupantType.Building 
                                                         && o.State == FieldOccupantState.Complete 
                                                         && o.HasFunction(BuildingFunction.Scavenging));
        
        while (iter.Next())
        {
            if(iter.Current.Cold->ScavengingMissionId >= 0) return true;
        }
        
        return false;
    }
}

[Serializable]
public class TutorialObjectiveAnimalMission : TutorialObjective
{
    public AnimalMission Mission;
    
    /// <summary>
    /// Passes once any complete mission-giving building holds the mission whose ID matches
    /// Mission.ID.
    /// </summary>
    public override unsafe bool IsFulfilled(World world)
    {
        var iter = world.FieldOccupants.GetIterator(o => o.Type == OccupantType.Building 
                                                         && o.State == FieldOccupantState.Complete 
                                                         && o.HasFunction(BuildingFunction.AnimalMissionGiver));
        
        while (iter.Next())
        {
            if(iter.Current.Cold->AnimalMissionId == Mission.ID) return true;
        }
        
        return false;
    }
}
#endregion

#region Plot Objectives

[Serializable]
public class TutorialObjectivePlot : TutorialObjective
{
    public OccupantSettings Occupant;
    
    /// <summary>
    /// The iterator narrows to complete buildings whose settings allow a customizable plot. The
    /// loop then requires the configured Occupant type and an existing plot on that same building.
    /// </summary>
    public override unsafe bool IsFulfilled(World world)
    {
        var iter = world.FieldOccupants.GetIterator(o => o.Type == OccupantType.Building 
                                                         && o.State == FieldOccupantState.Complete 
                                                         && o.Settings.Building.HasCustomizablePlot);
        
        while (iter.Next())
        {
            if(iter.Current.Settings == Occupant && iter.Current.Cold->HasPlot) return true;
        }
        
        return false;
    }
}
#endregion

#region Animal Objectives

[Serializable]
public class TutorialObjectiveHornCommand : TutorialObjective
{
    public bool Any;
    public AnimalHornCommand HornCommand;
    
    /// <summary>
    /// With Any set, any horn command other than Undefined counts. Otherwise the last command must
    /// match the configured command's movement state.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        return Any 
            ? world.Animal.LastHornCommand != AnimalMovementState.Undefined 
            : world.Animal.LastHornCommand == HornCommand.DesiredMovementState;
    }
}

[Serializable]
public class TutorialObjectiveTutorial : TutorialObjective
{
    public TutorialSetting Tutorial;
    
    public override bool IsFulfilled(World world)
    {
        return world.Tutorial.IsTutorialCleared(world, Tutorial);
    }
}
#endregion

#region Worker Objectives

[Serializable]
public class TutorialObjectiveWorkers : TutorialObjective
{
    public int Workers;
    
    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
    
    /// <summary>
    /// Counts every entry in world.Workers, with no filter on dead workers, unlike
    /// TutorialObjectiveWorkerType.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        return ConditionHelper.Compare(world.Workers.Count, ComparisonType, Workers);
    }
    
    public override string GetAmountText(World world)
    {
        return $"{world.Workers.Count} / {Workers}";
    }
}
#endregion

#region Productivity Objectives

[Serializable]
public class TutorialObjectiveHappiness : TutorialObjective
{
    /// <summary>
    /// 0 -> 1
    /// </summary>
    public float Happiness;
    
    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
    
    /// <summary>
    /// TrueProductivity is compared directly with Happiness, so both are on the 0 to 1 scale.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        return ConditionHelper.Compare(world.Productivity.TrueProductivity, ComparisonType, Happiness);
    }
    
    public override string GetAmountText(World world)
    {
        // The current value is floored and the target rounded by F0. For example, 0.737 shows as
        // 73 and a target of 0.8 shows as 80, giving "73 / 80".
        var happiness = Mathf.FloorToInt(world.Productivity.TrueProductivity * 100);
        
        return $"{happiness} / {Happiness * 100:F0}";
    }
}
#endregion

#region Time Objectives

/// <summary>
/// Time not to be confused with duration. This is used to check for a certain amount of time have passed
/// Duration is used for temporary objectives
/// </summary>
[Serializable]
public class TutorialObjectivePlaytime : TutorialObjective
{
    public float Days;
    
    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
    
    public override bool IsFulfilled(World world)
    {
        // Elapsed days are fractional here, e.g. 900 seconds at 600 seconds per day is 1.5 days.
        // The text, however, shows world.Time.Days.
        return ConditionHelper.Compare(world.Time.Time / Game.Settings.SecondsPerDay, ComparisonType, Days);
    }
    
    public override string GetAmountText(World world)
    {
        return $"{world.Time.Days} / {Days}";
    }
}
#endregion

#region Animal Objectives
[Serializable]
public class TutorialObjectiveAnimalStat : TutorialObjective
{
    public AnimalStatCondition Condition;
    
    public override bool IsFulfilled(World world)
    {
        return Condition.IsValid(world);
    }
    
    public override string GetAmountText(World world)
    {
        // The current value is read from the animal's stats indexed by the condition's stat ID,
        // next to the condition's threshold.
        return $"{world.Animal.Stats[Condition.AnimalStat.ID]} / {Condition.Value}";
    }
}
#endregion

#region Camera Objectives

[Serializable]
public class TutorialObjectiveView : TutorialObjective
{
    public CameraMode TargetView;
    
    public override bool IsFulfilled(World world)
    {
        // True only while a camera transition toward TargetView is in progress; WasFulfilled's
        // latch keeps the result when CanReset is false.
        return world.CameraMovement.IsInCameraTransition && world.CameraMovement.TargetCameraMode == TargetView;
    }
}
#endregion

#region BiomeEvent Objectives

[Serializable]
public class TutorialObjectiveBiomeEvent : TutorialObjective
{
    public bool AnyWithDecision;
    public BiomeEventSetting Event;
    
    public override bool IsFulfilled(World world)
    {
        // The null check must come first because the later terms dereference CurrentBiomeEvent.
        // The event must also be initialised and have its decision enabled.
        if (AnyWithDecision)
        {
            // We have a biome event with a decision
            return world.BiomeTrack.CurrentBiomeEvent != null
                   && world.BiomeTrack.EventInitialised
                   && world.BiomeTrack.CurrentBiomeEvent.Event.Decision.Enabled;
        }
        
        return world.BiomeTrack.CurrentBiomeEvent == Event && world.BiomeTrack.EventInitialised;
    }
}
#endregion

#region Camera Objectives

[Serializable]
public class TutorialObjectiveMoveCamera : TutorialObjective
{
    private bool    _started;
    private Vector3 _previosGroundPosition;
    
    /// <summary>
    /// The first poll after loading records the ground position, and any later poll that sees a
    /// different position passes. _started is not cleared by Reset, so after a Reset the comparison
    /// still uses the position recorded earlier.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        // Polls before loading has finished return false without recording a position.
        if(!Game.Data.FinishedLoading) return false;
        
        if (!_started)
        {
            _previosGroundPosition = world.CameraMovement.GroundPosition;
            _started = true;
        }
        
        var currentPos = world.CameraMovement.GroundPosition;

        if (currentPos != _previosGroundPosition)
        {
            return true;
        }
        else _previosGroundPosition = currentPos;

        return false;
    }
}

[Serializable]
public class TutorialObjectivePause : TutorialObjective
{
    public override bool IsFulfilled(World world)
    {
        if(!Game.Data.FinishedLoading) return false;

        // Both flags must be set, so the pause must be both active and manual.
        return world.Time.IsPaused && world.Time.IsManuallyPaused;
    }
}
#endregion

#region Ui Element Objectives

[Serializable]
public class TutorialObjectiveUiComponent : TutorialObjective
{
    public string UiComponentReference;
    
    private CloseableUIComponent _uiComponent;
    
    /// <summary>
    /// Resolves UiComponentReference by reflection as a public field of the UI root's runtime type,
    /// then caches the CloseableUIComponent it finds.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        if (_uiComponent == null)
        {
            var reference = Game.SceneReferences.UIRoot.GetType().GetField(UiComponentReference)?.GetValue(Game.SceneReferences.UIRoot);

            // If the field is missing, null or not a CloseableUIComponent, the objective counts as
            // fulfilled. Nothing is cached, so the lookup and error log repeat on every poll.
            if (!(reference is CloseableUIComponent uiComponent))
            {
                Debug.LogError($"UiRoot doesn't have a reference to {UiComponentReference}");
                return true;
            }

            _uiComponent = uiComponent;
        }

        return _uiComponent.IsShown();
    }
}
#endregion

#region Building Objectives

[Serializable]
public class TutorialObjectiveBuildingWorkerCount : TutorialObjective
{
    public OccupantSettings BuildingType;
    public int WorkerCount;
    /// <summary>
    /// No initializer, so it starts at the enum's zero value rather than EqualOrGreaterThan as in
    /// the other objectives.
    /// </summary>
    public ENumberComparisonType ComparisonType;

    public override bool IsFulfilled(World world)
    {
        var iter = world.FieldOccupants.GetIterator(o => o.Type == OccupantType.Building 
                                                         && o.State == FieldOccupantState.Complete 
                                                         && o.Settings == BuildingType);
        
        // One building meeting the condition is enough; counts are not summed across buildings.
        while (iter.Next())
        {
            if (ConditionHelper.Compare(iter.Current.TargetWorkerCount, ComparisonType, WorkerCount)) return true;
        }
        
        return false;
    }
}

[Serializable]
public class TutorialObjectiveBuildingPause : TutorialObjective
{
    public OccupantSettings BuildingType;
    public bool IsPaused;

    public override bool IsFulfilled(World world)
    {
        var iter = world.FieldOccupants.GetIterator(o => o.Type == OccupantType.Building 
                                                         && o.State == FieldOccupantState.Complete 
                                                         && o.Settings == BuildingType);
        
        while (iter.Next())
        {
            // With IsPaused false this passes as soon as any complete building of the type is
            // running.
            if (iter.Current.Disabled == IsPaused) return true;
        }
        
        return false;
    }
}
#endregion

#region Worker Objectives

[Serializable]
public class TutorialObjectiveWorkerType : TutorialObjective
{
    public WorkerJobType JobType;
    public int Amount;
    public bool WorkerPostOnly;

    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
    
    /// <summary>
    /// Counts living workers for which GetFreeWorkerJobType succeeds with a matching job type. When
    /// WorkerPostOnly is set, the worker must also use a worker post.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        var count = 0;
        
        foreach (var worker in world.Workers.Values)
        {
            if(!worker.IsDead && WorkerSystem.GetFreeWorkerJobType(worker, world, out var jobType, out var useWorkerPost) && jobType == JobType && (!WorkerPostOnly || useWorkerPost)) count++;
        }
        
        return ConditionHelper.Compare(count, ComparisonType, Amount);
    }
    
    /// <summary>
    /// Repeats IsFulfilled's counting loop, so both must be changed together to keep text and check
    /// consistent.
    /// </summary>
    public override string GetAmountText(World world)
    {
        var count = 0;
        
        foreach (var worker in world.Workers.Values)
        {
            if(!worker.IsDead && WorkerSystem.GetFreeWorkerJobType(worker, world, out var jobType, out var useWorkerPost) && jobType == JobType && (!WorkerPostOnly || useWorkerPost)) count++;
        }
        
        return $"{count} / {Amount}";
    }
}
#endregion

#region BiomeStats Objectives

[Serializable]
public class TutorialObjectiveBiome : TutorialObjective
{
    public BiomeSetting Biome;
    
    public override bool IsFulfilled(World world)
    {
        return world.BiomeTrack.CurrentBiome == Biome;
    }
}

[Serializable]
public class TutorialObjectivePlantation : TutorialObjective
{
    public OccupantSettings BuildingType;
    public OccupantSettings PlantationOccupant;
    /// <summary>
    /// Looks up the plant at each matching building's Plantation_SeedIndex and passes if any one
    /// plants PlantationOccupant. The index must lie within that building's PlantSettings array,
    /// otherwise the lookup throws.
    /// </summary>
    public override unsafe bool IsFulfilled(World world)
    {
        var iter = world.FieldOccupants.GetIterator(o => o.Type == OccupantType.Building 
                                                         && o.State == FieldOccupantState.Complete 
                                                         && o.Settings == BuildingType);
        
        while (iter.Next())
        {
            var occ = iter.Current;
            if (occ.Settings.Building.Plantation.PlantSettings[occ.Cold->Plantation_SeedIndex].Occupant == PlantationOccupant) return true;
        }
        
        return false;
    }
        
    
}
#endregion

#region Decisions Objectives
[Serializable]
public class TutorialObjectiveDecision : TutorialObjective
{
    /// <summary>
    /// Passes while some active event has its decision made and its runtime is still within the
    /// decision window.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        foreach (var eventData in world.GlobalEvents.ActiveEvents)
        {
            if (eventData.DecisionMade && eventData.GetRuntime(world) <= eventData.Config.Decision.DecisionDuration) return true;
        }
        return false;
    }

    /// <summary>
    /// Fails once every active event has run past its decision window. All returns true on an empty
    /// sequence, so with no active events this also reports failure.
    /// </summary>
    public override bool WasFailed(World world)
    {
        return world.GlobalEvents.ActiveEvents.All(e => e.GetRuntime(world) > e.Config.Decision.DecisionDuration);
    }
}

[Serializable]
public class TutorialObjectiveKnowledge : TutorialObjective
{
    public int KnowledgeAmount;
    
    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
    
    /// <summary>
    /// Adds the cost of a started current research to the stored knowledge. For example, 40 stored
    /// plus a started research costing 60 gives 100.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        var knowledge = world.Research.KnowledgeAmount;

        if (world.Research.CurrentResearch != null && world.Research.CurrentResearchStarted)
        {
            knowledge += world.Research.CurrentResearch.KnowledgeCost;
        }
        
        return ConditionHelper.Compare(knowledge, ComparisonType, KnowledgeAmount);
    }
    
    /// <summary>
    /// Same sum as IsFulfilled, shown against KnowledgeAmount.
    /// </summary>
    public override string GetAmountText(World world)
    {
        var knowledge = world.Research.KnowledgeAmount;

        if (world.Research.CurrentResearch != null && world.Research.CurrentResearchStarted)
        {
            knowledge += world.Research.CurrentResearch.KnowledgeCost;
        }
        
        return $"{knowledge} / {KnowledgeAmount}";
    }
}
#endregion

#region Waypoints Objectives
[Serializable]
public class TutorialObjectiveWaypointApproach : TutorialObjective
{
    public override bool IsFulfilled(World world)
    {
        return world.WorldMap.NextWaypointWarningShown;
    }
}

[Serializable]
public class TutorialObjectiveWaypoint : TutorialObjective
{
    /// <summary>
    /// True while the time since the last direction command is under the north button's cooldown.
    /// For example, with a cooldown of 30, a time of 100 and a last command at 80, the gap of 20
    /// passes.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        var cooldown = Game.SceneReferences.UIRoot.WorldMapLocationDisplay.DirectionButton.CommandNorth.Cooldown;
        
        return world.Time.Time - world.Animal.LastCommandDirectionTime < cooldown;
    }
}
#endregion

#region Time Scale Objectives
[Serializable]
public class TutorialObjectiveTimeScale : TutorialObjective
{
    public int TimeScale;
    
    public override bool IsFulfilled(World world)
    {
        return world.Time.SelectedTimeScale == TimeScale;
    }
}
#endregion

#region Worker Poisoning Objectives
[Serializable]
public class TutorialObjectiveWorkersPoisoned : TutorialObjective
{
    public int Workers;
    
    public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
    
    /// <summary>
    /// Counts workers whose Poison is above zero; the pairs come from the workers dictionary, hence
    /// w.Value.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        return ConditionHelper.Compare(world.Workers.Count(w => w.Value.Poison > 0), ComparisonType, Workers);
    }
    
    public override string GetAmountText(World world)
    {
        return $"{world.Workers.Count(w => w.Value.Poison > 0)} / {Workers}";
    }
} 
#endregion

[Serializable]
public class TutorialObjectivePriority : TutorialObjective
{
    /// <summary>
    /// The iterator has no filter, so every field occupant is checked, and any with a priority
    /// above zero passes.
    /// </summary>
    public override unsafe bool IsFulfilled(World world)
    {
        var iter = world.FieldOccupants.GetIterator();
        
        while (iter.Next())
        {
            if (iter.Current.Cold->Priority > 0) return true;
        }
        
        return false;
    }
}

[Serializable]
public class TutorialObjectiveBiomePoison : TutorialObjective
{
    public override bool IsFulfilled(World world)
    {
        // Each amount is cast to int before the test, and either air or ground above zero passes.
        return (int)world.BiomeTrack.CurrentBiome.PoisonAmountAir > 0 || (int)world.BiomeTrack.CurrentBiome.PoisonAmountGround > 0;
    }
}

[Serializable]
public class TutorialObjectiveBiomePoisonToolTip : TutorialObjective
{
    public override bool IsFulfilled(World world)
    {
        return Game.SceneReferences.UIRoot.TopBarDisplay.BiomeDetails.ToxicityToolTipShown(world);
    }
}

[Serializable]
public class TutorialObjectiveStatusEffect : TutorialObjective
{
    public bool Any;
    public StatusEffectSetting StatusEffect;

    public override bool IsFulfilled(World world)
    {
        return Any 
            ? world.StatusEffects.ActiveEffects.Count > 0 
            : world.StatusEffects.ActiveEffects.Any(e => e.Setting == StatusEffect);
    }
}

[Serializable]
public class TutorialObjectiveStatusEffectToolTip : TutorialObjective
{

    /// <summary>
    /// Passes if any StatusEffectUi under the top bar's status-effect parent has its tooltip shown;
    /// children without that component are skipped.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        foreach (Transform child in Game.SceneReferences.UIRoot.TopBarDisplay.StatusEffectParent)
        {
            var ui = child.GetComponent<StatusEffectUi>();
            if (!(ui == null || !ui.ToolTipShown)) return true;
        }
        
        return false;
    }

    /// <summary>
    /// Reports failure whenever no status effect is active, so the tooltip cannot be shown.
    /// </summary>
    public override bool WasFailed(World world)
    {
        return world.StatusEffects.ActiveEffects.Count <= 0;
    }
}

[Serializable]
public class TutorialObjectiveMinimize : TutorialObjective
{
    /// <summary>
    /// Asks each TutorialUi child whether this objective instance was met by minimizing; children
    /// without a TutorialUi are skipped.
    /// </summary>
    public override bool IsFulfilled(World world)
    {
        foreach (Transform child in Game.SceneReferences.UIRoot.SideInformationHolder.TutorialHolderTransfrom)
        {
            var ui = child.GetComponent<TutorialUi>();
            if (!(ui == null) && ui.MinimizedObjectiveFulfilled(this)) return true;
        }

        return false;
    }
}
