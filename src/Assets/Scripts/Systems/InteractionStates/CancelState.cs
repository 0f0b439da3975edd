/*
 * Tool state that removes pending destruction and collection marks. Hover outlines qualifying
 * occupants in the selected rectangle, and the interaction then unmarks each occupant that carries
 * an outline. It targets the resource-stack interactor and is built without a negation state.
 */
using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
  public class CancelState : OccupantState
  {
    /// <summary>
    /// The four-argument base constructor supplies white as the negative outline color, and the
    /// final false turns hasNegation off.
    /// </summary>
    public CancelState(RingmenuActions action) : base(InteractorHelper.Occupants(), action, Game.Settings.InteractionModeSettings.CancelToolActiveColor, false) { }

    protected override bool GetGeneralToolCondition(FieldOccupant occupant)
    {
      return WorldUtil.CanBeCancelled(occupant);
    }

    /// <summary>
    /// With negation off, negative ^ true is true, so IsWithinFilter depends only on the general
    /// condition and, for drags, on any active filters.
    /// </summary>
    protected override bool GetPositiveToolCondition(FieldOccupant occupant)
    {
      // Cancel has no positive functionality
      return true;
    }

    public override void MarkHoverOccupantsForDragging(World world)
    {
      var rect = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
      GridPosition startPosition = rect.start;
      GridPosition endPosition = rect.end;

      OccupantRectIterator rectIterator = WorldIterators.OccupantRect(world, startPosition, endPosition);

      foreach (var occupant in rectIterator)
      {
        OutlineOccupant(occupant, _isNegative);
      }
    }

    protected override void MultipleObjectInteraction(World world)
    {
      var rect = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
      GridPosition startPosition = rect.start;
      GridPosition endPosition = rect.end;
      OccupantRectIterator rectIterator = WorldIterators.OccupantRectCheckEveryField(world, startPosition, endPosition);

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
      AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.CancelSound, Vector3.zero);
    }

    /// <summary>
    /// The outline set during hover acts as the selection: only outlined occupants are touched, and
    /// passing false clears both the destruction and the collection mark.
    /// </summary>
    private unsafe void DoInteraction(World world, FieldOccupant occupant)
    {
      if (occupant.Hot->ShowOutline)
      {
        FieldOccupantSystem.MarkForDestruction(world, occupant, false);
        FieldOccupantSystem.MarkForCollection(world, occupant, false);
      }
    }
  }
}
