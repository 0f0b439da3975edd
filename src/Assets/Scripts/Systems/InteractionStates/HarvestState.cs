/*
 * Harvest tool for plants. Hover outlines harvestable plants in the selected rectangle, and the
 * interaction sets the collection mark of each outlined one, or clears it in negative mode. Tree,
 * crop and stone are mutually exclusive OR filters. The fully-grown check is a separate AND filter
 * whose on/off value lives in GameSettings, so every toggle and StateEnter re-applies it after the
 * reset removes it.
 */
using UnityEngine;
using Func = System.Func<FieldOccupant, bool>;

namespace Assets.Scripts.Systems.InteractionStates
{
  public class HarvestState : OccupantState
  {
    public HarvestState(RingmenuActions action) : base(Interactors.Plant, action, Game.Settings.InteractionModeSettings.HarvestingToolHarvestColor, Game.Settings.InteractionModeSettings.HarvestingToolRemoveHarvestColor) { }

    protected override void MultipleObjectInteraction(World world)
    {
      var rect = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
      var startPosition = rect.start;
      var endPosition = rect.end;
      OccupantRectIterator rectIterator = WorldIterators.PlantRect(world, startPosition, endPosition);

      foreach (var occupant in rectIterator)
      {
        DoInteraction(world, occupant);
      }
    }

    protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
    {
      DoInteraction(world, occupant);
    }

    public override void PlayInteractionSound(World world)
    {
      AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.HarvestUnselectSound : Game.Settings.AudioSettings.HarvestSelectSound, Vector3.zero);
    }

    private unsafe void DoInteraction(World world, FieldOccupant occupant)
    {
      if (occupant.Hot->ShowOutline)
      {
        FieldOccupantSystem.MarkForCollection(world, occupant, !_isNegative);
      }
    }

    public override void MarkHoverOccupantsForDragging(World world)
    {
      var rect = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
      var startPosition = rect.start;
      var endPosition = rect.end;

      OccupantRectIterator rectIterator = WorldIterators.PlantRect(world, startPosition, endPosition);

      foreach (var occupant in rectIterator)
      {
        OutlineOccupant(occupant, _isNegative, endPosition.SqrDistance == 2);
      }
    }

    protected override unsafe bool GetPositiveToolCondition(FieldOccupant occupant)
    {
      // Normal mode targets plants that are neither marked nor already taken by a collection job;
      // negative mode targets the rest.
      return !occupant.Cold->MarkedForCollection && !occupant.Cold->CollectionJobTaken;
    }

    protected override bool GetGeneralToolCondition(FieldOccupant occupant)
    {
      // Plants with an Uninitialized plant type never qualify.
      return WorldUtil.CanBeHarvested(occupant) && occupant.Settings.Plant.PlantType != PlantFilterType.Uninitialized;
    }

    /// <summary>
    /// Filters are rebuilt on entry: OR filters are cleared and the fully-grown filter is restored
    /// from the saved setting.
    /// </summary>
    public override void StateEnter(World world)
    {
      ResetAllFilters(world);
      SetFullyGrown(world);
    }


    /// <summary>
    /// Plants without ExcludeGrowth always pass. Those with it pass only if their life cycle has no
    /// growth or they are Poison; for example, an ExcludeGrowth Crop with HasGrowth true is
    /// rejected.
    /// </summary>
    private static bool HarverstFullyGrownPlant(FieldOccupant occupant)
    {
      return occupant.HasFunction(PlantFunction.ExcludeGrowth) ? 
        (occupant.HasFunction(PlantFunction.ExcludeGrowth) && occupant.Settings.Plant.LifeCycle.HasGrowth == false) 
        || occupant.Settings.Plant.PlantType == PlantFilterType.Poison 
        : true;
    }

    private static bool HarverstCropPlant(FieldOccupant occupant)
    {
      return occupant.Settings.Plant.PlantType == PlantFilterType.Crop;
    }

    private static bool HarverstStonePlant(FieldOccupant occupant)
    {
      return occupant.Settings.Plant.PlantType == PlantFilterType.Stone;
    }

    private static bool HarverstTreePlant(FieldOccupant occupant)
    {
      return occupant.Settings.Plant.PlantType == PlantFilterType.Tree;
    }

    public static bool Tree { get; private set; }

    public static bool Crops { get; private set; }

    public static bool Stone { get; private set; }

    public static bool FullyGrown { get; private set; }

    /// <summary>
    /// Example: with Crops on, toggling Tree clears Crops, re-applies the fully-grown filter from
    /// the saved setting, then adds the tree filter; a second toggle leaves only the fully-grown
    /// filter.
    /// </summary>
    public static void ToggleTreeFilter(World world)
    {
      bool old = Tree;
      ResetAllFilters(world);
      SetFullyGrown(world);
      if (!old)
      {
        Tree = true;

        world.StateManager.AddOrFilter(HarverstTreePlant);
      }
    }

    public static void ToggleCropsFilter(World world)
    {
      bool old = Crops;
      ResetAllFilters(world);
      SetFullyGrown(world);
      if (!old)
      {
        Crops = true;
        world.StateManager.AddOrFilter(HarverstCropPlant);
      }
    }

    public static void ToggleStoneFilter(World world)
    {
      bool old = Stone;
      ResetAllFilters(world);
      SetFullyGrown(world);
      if (!old)
      {
        Stone = true;

        world.StateManager.AddOrFilter(HarverstStonePlant);
      }
    }

    /// <summary>
    /// The flipped value is saved only when it differs from the setting; SetFullyGrown then reads
    /// the setting back, so the setting, not the static flag, decides the result.
    /// </summary>
    public static void ToggleFullGrownFilter(World world)
    {
      FullyGrown = !FullyGrown;
      if (GameSettings.Instance.FilterOnlyFullyGrownPlantsEnabled != HarvestState.FullyGrown) {
        GameSettings.Instance.FilterOnlyFullyGrownPlantsEnabled = HarvestState.FullyGrown;
        GameSettings.Instance.SaveSettings();
      }
      SetFullyGrown(world);
    }

    /// <summary>
    /// Overwrites FullyGrown from GameSettings on each call; the AND list ignores a duplicate add,
    /// so repeated calls keep one copy.
    /// </summary>
    public static void SetFullyGrown(World world)
    {
      FullyGrown = GameSettings.Instance.FilterOnlyFullyGrownPlantsEnabled;
      if (FullyGrown)
      {
        world.StateManager.AddAndFilter(HarverstFullyGrownPlant);
      }
      else
      {
        world.StateManager.RemoveFilter(HarverstFullyGrownPlant);
      }
    }

    /// <summary>
    /// Also removes the fully-grown AND filter, which is why the toggles and StateEnter follow this
    /// with SetFullyGrown.
    /// </summary>
    public static void ResetAllFilters(World world)
    {
      world.StateManager.ResetOrFilter(world);
      Tree = false;
      Crops = false;
      Stone = false;
      world.StateManager.RemoveFilter(HarverstFullyGrownPlant);
    }
  }
}
