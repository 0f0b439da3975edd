/*
 * Provides the repair tool for buildings. The base state is given the building interactor, the
 * ring-menu action and the repair and don't-repair colors. General and positive conditions decide
 * which occupants count, and dragging outlines buildings in the selected rectangle. On
 * interaction, each outlined building is either set to MaterialGather or, with negation active,
 * has its construction cancelled. Three static flags record which category filter is on. The
 * filters are mutually exclusive, because every toggle first resets the StateManager's or-filter
 * and all flags, and entering the state resets them as well.
 */
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

public class RepairState : OccupantState
{
    /// <summary>
    /// Static, so the flags are shared across instances and read directly by RepairFilter.
    /// </summary>
    public static bool Production { get; private set; }
    public static bool Houses { get; private set; }
    public static bool Food { get; private set; }

    public RepairState(RingmenuActions action) : base(Interactors.Building, action,
        Game.Settings.InteractionModeSettings.RepairColor, Game.Settings.InteractionModeSettings.DontRepairColor, true)
    {
    }

    protected unsafe override bool GetGeneralToolCondition(FieldOccupant occupant)
    {
        // Only buildings whose cold data records earlier damage are considered at all.
        return occupant.Type == OccupantType.Building && occupant.Cold->WasDamaged;
    }

    protected override bool GetPositiveToolCondition(FieldOccupant occupant)
    {
        // Positive handling applies to occupants whose state is currently Damaged.
        return occupant.State == FieldOccupantState.Damaged && occupant.State != FieldOccupantState.Complete;
    }

    public override void MarkHoverOccupantsForDragging(World world)
    {
        // Converts the two selection corners into a start cell and a size, then outlines every
        // building in that rectangle.
        var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
        var rectIter = WorldIterators.BuildingRect(world, start, size);
        foreach (var occupant in rectIter)
            OutlineOccupant(occupant, _isNegative, size.SqrDistance == 2);
    }

    protected override void MultipleObjectInteraction(World world)
    {
        var (start, size) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
        var rectIter = WorldIterators.BuildingRect(world, start, size);
        foreach (var occupant in rectIter)
            DoInteraction(world, occupant);
    }

    protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
    {
        DoInteraction(world, occupant);
    }

    public override void PlayInteractionSound(World world)
    {
        AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.DontRepairBuildingSound : Game.Settings.AudioSettings.RepairBuildingSound, Vector3.zero);
    }

    private unsafe void DoInteraction(World world, FieldOccupant occupant)
    {
        // Only outlined occupants are acted on, so the outline marking done during hover and drag
        // decides what gets repaired.
        if (!occupant.Hot->ShowOutline)
            return;

        if (_isNegative)
            FieldOccupantSystem.CancelConstruction(world, occupant);
        else
            FieldOccupantSystem.ApplyState(world, occupant, FieldOccupantState.MaterialGather);
    }

    public override void Interaction(World world)
    {
        base.Interaction(world);
    }

    private static bool RepairProductionBuildings(FieldOccupant occupant)
    {
        return occupant.Type == OccupantType.Building && (occupant.Settings.Building.BuildCategory == BuildingCategory.RawResources ||
                                                          occupant.Settings.Building.BuildCategory == BuildingCategory.RefinedResources);
    }

    private static bool RepairHouses(FieldOccupant occupant)
    {
        // Selects buildings whose settings include the housing function.
        return occupant.Settings.Building.HasFunction(BuildingFunction.Housing);
    }

    private static bool RepairFoodBuildings(FieldOccupant occupant)
    {
        return occupant.Type == OccupantType.Building && occupant.Settings.Building.BuildCategory == BuildingCategory.Food;
    }

    public override void StateEnter(World world)
    {
        base.StateEnter(world);
        // Each entry into the tool starts with no category filter.
        ResetFilters(world);
    }

    public static void ToggleProductionFilter(World world)
    {
        // The old value is kept because ResetFilters clears it. Pressing the active filter turns
        // it off, and pressing another switches over; for example, with Houses on, pressing
        // Production clears Houses and then sets Production.
        var og = Production;
        ResetFilters(world);
        if (!og)
        {
            Production = true;
            world.StateManager.AddOrFilter(RepairProductionBuildings);
        }
    }

    public static void ToggleHousesFilter(World world)
    {
        var og = Houses;
        ResetFilters(world);
        if (!og)
        {
            Houses = true;
            world.StateManager.AddOrFilter(RepairHouses);
        }
    }

    public static void ToggleFoodFilter(World world)
    {
        var og = Food;
        ResetFilters(world);
        if (!og)
        {
            Food = true;
            world.StateManager.AddOrFilter(RepairFoodBuildings);
        }
    }

    public static void ResetFilters(World world)
    {
        // Clears the registered or-filters together with the flags so that the two stay in step.
        world.StateManager.ResetOrFilter(world);
        Production = false;
        Houses = false;
        Food = false;
    }
}
