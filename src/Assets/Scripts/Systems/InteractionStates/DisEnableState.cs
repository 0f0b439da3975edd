/*
 * Tool that disables or re-enables buildings. Hover outlines the buildings in the selected
 * rectangle that can be disabled, are not on a mission and match the tool condition; the
 * interaction then flips each outlined one through FieldOccupantSystem.EnableOccupant. Two
 * mutually exclusive OR filters, one for construction-phase buildings and one for resource
 * producers, are toggled the same reset-then-add way as the deconstruction filters, with static
 * flags mirroring them.
 */
using UnityEngine;
using Func = System.Func<FieldOccupant, bool>;

namespace Assets.Scripts.Systems.InteractionStates
{
  public class DisEnableState : OccupantState
  {
    public static bool Construction { get; private set; }
    public static bool Production { get; private set; }

    /// <summary>
    /// Toggling an active filter turns it off; toggling an inactive one first clears the other.
    /// </summary>
    public static void ToggleConstructionFilter(World world)
    {
      bool old = Construction;
      ResetAllFilter(world);
      if (!old)
      {
        Construction = true;
        world.StateManager.AddOrFilter(EnableConstruction);
      }
    }

    public static void ToggleProductionFilter(World world)
    {
      bool old = Production;
      ResetAllFilter(world);
      if (!old)
      {
        Production = true;
        world.StateManager.AddOrFilter(EnableResourceProduction);
      }
    }

    public static void ResetAllFilter(World world)
    {
      world.StateManager.ResetOrFilter(world);
      Construction = false;
      Production = false;
    }

    /// <summary>
    /// Uses the two-color base constructor, so hasNegation defaults to true; DisableColor is the
    /// normal outline and EnableColor the negative one.
    /// </summary>
    public DisEnableState(RingmenuActions actions) : base(Interactors.Building, actions, Game.Settings.InteractionModeSettings.DisableColor, Game.Settings.InteractionModeSettings.EnableColor) { }

    protected override bool GetGeneralToolCondition(FieldOccupant occupant)
    {
      return occupant.Type == OccupantType.Building && FieldOccupantUtil.CanBeDisabled(occupant) && BuildingInteractable(occupant);
    }

    protected override bool GetPositiveToolCondition(FieldOccupant occupant)
    {
      // Normal mode outlines enabled buildings; negative mode, through the XOR in IsWithinFilter,
      // outlines disabled ones.
      return !occupant.Disabled;
    }

    protected override void MultipleObjectInteraction(World world)
    {
      var rect = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
      var start = rect.start;
      var end = rect.end;
      OccupantRectIterator rectIterator = WorldIterators.BuildingRect(world, start, end);

      foreach (var occupant in rectIterator)
      {
        DoInteraction(world, occupant);
      }
    }

    public override void MarkHoverOccupantsForDragging(World world)
    {
      var rect = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
      var startPosition = rect.start;
      var endPosition = rect.end;

      OccupantRectIterator rectIterator = WorldIterators.BuildingRect(world, startPosition, endPosition);

      foreach (var occupant in rectIterator)
      {
        OutlineOccupant(occupant, _isNegative, endPosition.SqrDistance == 2);
      }
    }

    protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
    {
      DoInteraction(world, occupant);
    }

    private bool BuildingInteractable(FieldOccupant occupant)
    {
      return !(FieldOccupantUtil.IsOnMission(occupant));
    }

    private unsafe void DoInteraction(World world, FieldOccupant occupant)
    {
      // Mission status is checked again at interaction time, not only when outlining.
      if (occupant.Hot->ShowOutline && BuildingInteractable(occupant))
      {
        // Passing the current Disabled value makes the flag true for disabled buildings and false
        // for enabled ones.
        FieldOccupantSystem.EnableOccupant(world, occupant, occupant.Disabled);
      }
    }

    public override void PlayInteractionSound(World world)
    {
      // Negative mode acts on disabled buildings, hence the enable sound.
      AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.EnableBuildingSound : Game.Settings.AudioSettings.DisableBuildingSound, Vector3.zero);
    }

    /// <summary>
    /// Only buildings whose build category is raw or refined resources pass.
    /// </summary>
    private static bool EnableResourceProduction(FieldOccupant occupant)
    {
      return occupant.Type == OccupantType.Building &&
        (occupant.Settings.Building.BuildCategory == BuildingCategory.RawResources ||
          occupant.Settings.Building.BuildCategory == BuildingCategory.RefinedResources);
    }

    private static bool EnableConstruction(FieldOccupant occupant)
    {
      return occupant.State == FieldOccupantState.Construction || occupant.State == FieldOccupantState.CleanConstructionSite || occupant.State == FieldOccupantState.Damaged || occupant.State == FieldOccupantState.MaterialGather;
    }

    /// <summary>
    /// Entering the tool clears both filters and their flags.
    /// </summary>
    public override void StateEnter(World world)
    {
      base.StateEnter(world);
      ResetAllFilter(world);
    }
  }
}
