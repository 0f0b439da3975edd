/*
 * Building deconstruction tool with three mutually exclusive category filters. Each Toggle method
 * remembers its flag, clears every filter through ResetFilters, and re-adds its own predicate only
 * if it was off, so the static flags mirror which OR filter the current state holds. Hover
 * outlines the buildings in the selected rectangle that pass the tool conditions. The interaction
 * marks each outlined one via MarkForDestruction and, when no filter or negation is active, clears
 * the plot of every field in the selection.
 */
using System;
using UnityEngine;
using Assets.Scripts.Systems;

namespace Assets.Scripts.Systems.InteractionStates
{
  public class DeconstructionState : OccupantState
  {
    public static bool Constructions { get; private set; }
    public static bool Houses { get; private set; }
    public static bool Roads { get; private set; }

    /// <summary>
    /// Example: with Houses on, toggling Roads resets Houses and installs DeconstructRoads;
    /// toggling Roads again finds old true, resets, and leaves every filter off.
    /// </summary>
    public static void ToggleConstructionsFilter(World world)
    {
      bool old = Constructions;
      ResetFilters(world);
      if (!old)
      {
        Constructions = true;
        // Static method groups produce equal delegates each time, so the duplicate check in
        // AddOrFilter and later RemoveFilter calls recognise this predicate.
        world.StateManager.AddOrFilter(DeconstructConstructions);
      }
    }

    public static void ToggleHousesFilter(World world)
    {
      bool old = Houses;
      ResetFilters(world);
      if (!old)
      {
        Houses = true;
        world.StateManager.AddOrFilter(DeconstructHouses);
      }
    }

    public static void ToggleRoadsFilter(World world)
    {
      bool old = Roads;
      ResetFilters(world);
      if (!old)
      {
        Roads = true;
        world.StateManager.AddOrFilter(DeconstructRoads);
      }
    }

    /// <summary>
    /// Goes through the state manager, which clears the OR list and the input's NegationActive flag
    /// only when the current state is an occupant state; the static flags are cleared regardless.
    /// </summary>
    public static void ResetFilters(World world)
    {
      world.StateManager.ResetOrFilter(world);
      Constructions = false;
      Houses = false;
      Roads = false;
    }

    public DeconstructionState(RingmenuActions action) : base(Interactors.Building, action, Game.Settings.InteractionModeSettings.DestructionToolDefaultColor, Game.Settings.InteractionModeSettings.ReverseDestructionToolColor, true) { }

    protected override bool GetGeneralToolCondition(FieldOccupant occupant)
    {
      // Buildings on a mission are excluded in both normal and negative mode.
      return (occupant.Type == OccupantType.Building && !FieldOccupantUtil.IsOnMission(occupant));
    }

    protected override bool GetPositiveToolCondition(FieldOccupant occupant)
    {
      // In negative mode this is inverted, so only buildings already in deconstruction or not
      // deconstructible get outlined.
      return (WorldUtil.CanBeDeconstructed(occupant) && !(occupant.State == FieldOccupantState.Deconstruction));
    }

    public override void MarkHoverOccupantsForDragging(World world)
    {
      var rect = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
      var startPosition = rect.start;
      var endPosition = rect.end;

      OccupantRectIterator rectIterator = WorldIterators.BuildingRect(world, startPosition, endPosition);

      foreach (var occupant in rectIterator)
      {
        // When endPosition.SqrDistance equals 2, outlining passes singleOccupant and skips the
        // OR/AND filter query.
        OutlineOccupant(occupant, _isNegative, endPosition.SqrDistance == 2);
      }
    }

    protected override void MultipleObjectInteraction(World world)
    {
      var rect = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
      var startPosition = rect.start;
      var endPosition = rect.end;
      OccupantRectIterator rectIterator = WorldIterators.BuildingRect(world, startPosition, endPosition);

      foreach (var occupant in rectIterator)
      {
        DoInteraction(world, occupant);
      }
    }

    protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
    {
      //if the user targeted a plant we'll take the building with is on the same field (e.g. a road on soil)
      if (occupant.Type == OccupantType.Plant)
      {
        if (WorldUtil.GetFieldOccupant(world, world.Input.Hover, OccupantType.Building, out FieldOccupant building))
        {
          occupant = building;
          //if we found a valid occupant we have to mark it as outlined, otherwise the interaction will be ignored while the multi object occupant is not (as we provide the rect from the hover cursor)
          OutlineOccupant(occupant, _isNegative, true);
        }
      }
      DoInteraction(world, occupant);
    }

    public override void PlayInteractionSound(World world)
    {
      AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.BuildingUndeconstructionSound : Game.Settings.AudioSettings.BuildingDeconstructionSound, Vector3.zero);
    }

    private unsafe void DoInteraction(World world, FieldOccupant occupant)
    {
      if (occupant.Hot->ShowOutline)
      {
        // The third argument is true only for buildings in the Complete state.
        FieldOccupantSystem.MarkForDestruction(world, occupant, occupant.State == FieldOccupantState.Complete);
      }
    }

    public override unsafe void Interaction(World world)
    {
      base.Interaction(world);
      if (!GetIsFilterActive()) // if any filter is active next tick logic will take care of that
      {
        // Only in non-negative mode does every field in the rectangle lose its plot, including
        // fields whose building was not outlined.
        var selection = GridPosition.CalculateRect(world.Input.StartSelection, world.Input.EndSelection);
        foreach (var field in WorldIterators.GridRect(world, selection))
        {
          Field* p = world.Field(field);
          if (!_isNegative)
            p->PlotID = FieldOccupantID.None;
        }
      }
    }

    /// <summary>
    /// Uses the same state list as DisEnableState.EnableConstruction: construction, site cleaning,
    /// damaged and material gathering.
    /// </summary>
    private static bool DeconstructConstructions(FieldOccupant occupant)
    {
      return occupant.State == FieldOccupantState.Construction || occupant.State == FieldOccupantState.CleanConstructionSite || occupant.State == FieldOccupantState.Damaged || occupant.State == FieldOccupantState.MaterialGather;
    }

    private static bool DeconstructHouses(FieldOccupant occupant)
    {
      return occupant.Settings.Building.HasFunction(BuildingFunction.Housing);
    }

    private static bool DeconstructRoads(FieldOccupant occupant)
    {
      return occupant.Settings.Building.HasFunction(BuildingFunction.Road);
    }

    /// <summary>
    /// Entering the tool starts with no filters, so flags from an earlier visit do not carry over.
    /// </summary>
    public override void StateEnter(World world)
    {
      base.StateEnter(world);
      ResetFilters(world);
    }
  }
}
