/*
 * Base for tools that act on field occupants. Hover passes set Hot->ShowOutline and an outline
 * color on occupants that IsWithinFilter accepts, and subclasses then act only on occupants with
 * ShowOutline set, so outlining is the selection step. A click with equal start and end selection
 * goes to SingleObjectInteraction, preferring the hovered entity over the hovered field's
 * occupant. Anything else, including a click on nothing, goes to MultipleObjectInteraction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
  public abstract class OccupantState : InteractionState
  {
    /// <summary>
    /// Set only through HandleNegation; it selects the negative outline color and inverts the
    /// positive condition.
    /// </summary>
    protected bool _isNegative = false;

    private Color32 _outlineColor;
    private Color32 _outlineColorNegative;

    protected abstract bool GetPositiveToolCondition(FieldOccupant occupant);

    protected abstract bool GetGeneralToolCondition(FieldOccupant occupant);

    protected abstract void SingleObjectInteraction(World world, FieldOccupant occupant);

    protected abstract void MultipleObjectInteraction(World world);

    protected List<Func<FieldOccupant, bool>> _orFilters;
    protected List<Func<FieldOccupant, bool>> _andFilters;

    /// <summary>
    /// Colors are stored as Color32 via RenderSystem with an alpha argument of 1; the toggle,
    /// single-click and ignore-drag flags are fixed to true.
    /// </summary>
    protected OccupantState(Interactors interactors, RingmenuActions action, Color outline, Color outlineNegativ, bool hasNegation = true) : base(interactors, action, hasNegation, true, true, true)
    {
      _outlineColor = RenderSystem.ConvertColorToColor32(outline, 1);
      _outlineColorNegative = RenderSystem.ConvertColorToColor32(outlineNegativ, 1);
      _orFilters = new List<Func<FieldOccupant, bool>>();
      _andFilters = new List<Func<FieldOccupant, bool>>();
    }

    protected OccupantState(Interactors interactors, RingmenuActions action, Color outline, bool hasNegation = true) : this(interactors, action, outline, Color.white, hasNegation) { }

    public override void HandleNegation(World world, bool negate)
    {
      _isNegative = negate;
    }

    public override void Interaction(World world)
    {
      if (world.Input.StartSelection == world.Input.EndSelection)
      {
        FieldOccupant p;
        if (WorldUtil.GetFieldOccupant(world, world.Input.HoverEntity, out p))
        {
          SingleObjectInteraction(world, p);
          return;
        }
        if (WorldUtil.GetFieldOccupant(world, world.Input.Hover, out p))
        {
          SingleObjectInteraction(world, p);
          return;
        }
      }
      MultipleObjectInteraction(world);
    }

    public override void MarkHoverOccupantsForSingleClick(World world)
    {
      FieldOccupant occupant;

      // A click on an entity outlines it with singleOccupant true, so active filters are bypassed.
      if (world.Input.StartSelection == world.Input.EndSelection && WorldUtil.GetFieldOccupant(world, world.Input.HoverEntity, out occupant))
      {
        OutlineOccupant(occupant, _isNegative, true);
        // The gamepad cursor is switched to Hover unless it is already in Action.
        if (Game.Settings.GamepadCursorSettings.GetModState() != GamepadCursorSettings.CursorState.Action)
          Game.Settings.GamepadCursorSettings.SetModState(GamepadCursorSettings.CursorState.Hover);
      }
      else
      {
        MarkHoverOccupantsForDragging(world);
      }
    }

    public void ResetOrFilter()
    {
      _orFilters.Clear();
    }

    /// <summary>
    /// Delegates built from the same static method compare equal, so re-adding a predicate is
    /// ignored.
    /// </summary>
    public void AddOrFilter(Func<FieldOccupant, bool> filter)
    {
      if (!_orFilters.Contains(filter))
      {
        _orFilters.Add(filter);
      }
    }

    public void AddAndFilter(Func<FieldOccupant, bool> filter)
    {
      if (!_andFilters.Contains(filter))
      {
        _andFilters.Add(filter);
      }
    }

    public void RemoveFilter(Func<FieldOccupant, bool> filter)
    {
      _orFilters.Remove(filter);
      _andFilters.Remove(filter);
    }

    public override void StateLeave(World world)
    {
      base.StateLeave(world);
      world.Input.NegationActive = false;
    }

    /// <summary>
    /// OR filters start from true only when their list is empty, and any match then sets the
    /// result; afterwards every AND filter must pass. Example: OR [tree] with AND [fully grown]
    /// accepts only fully-grown trees. Every predicate is evaluated, with no short-circuit.
    /// </summary>
    private bool QueryFilter(FieldOccupant occupant)
    {
      if (GetIsFilterActive())
      {
        bool result = _orFilters.Count == 0;
        foreach (var filter in _orFilters)
        {
          result |= filter(occupant);
        }
        foreach (var filter in _andFilters)
        {
          result &= filter(occupant);
        }
        return result;
      }
      else
      {
        return true;
      }
    }

    public bool GetIsFilterActive()
    {
      return _orFilters.Count > 0 || _andFilters.Count > 0;
    }

    /// <summary>
    /// ^ binds tighter than &amp;&amp;, so this reads General &amp;&amp; (negative ^ Positive),
    /// plus QueryFilter for drags: normal mode needs the positive condition true, and negative mode
    /// needs it false.
    /// </summary>
    public bool IsWithinFilter(FieldOccupant occupant, bool negative, bool singleOccupant = false)
    {
      //in case of hover we want to make sure that every available occupant is hiefghlighted disregarging other stuff on the same field
        if (singleOccupant)
        return GetGeneralToolCondition(occupant) && negative ^ GetPositiveToolCondition(occupant);
      else
        return GetGeneralToolCondition(occupant) && negative ^ GetPositiveToolCondition(occupant) && QueryFilter(occupant);
    }

    /// <summary>
    /// Only ever sets ShowOutline to true; nothing in this method clears it.
    /// </summary>
    protected unsafe void OutlineOccupant(FieldOccupant occupant, bool negative, bool singleOccupant = false)
    {
      if (IsWithinFilter(occupant, negative, singleOccupant))
      {
        occupant.Hot->ShowOutline = true;
        occupant.Hot->OutlineColor = negative ? _outlineColorNegative : _outlineColor;
      }
    }
  }
}
