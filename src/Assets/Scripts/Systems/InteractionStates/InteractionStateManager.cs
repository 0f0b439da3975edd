/*
 * Holds one InteractionState per InteractionMode and tracks the current mode. Init must run first:
 * before it the dictionary is empty, so ChangeInteractionMode returns at once and lookups throw
 * KeyNotFoundException. Switching calls StateLeave on the old state and StateEnter on the new one.
 * The filter and negation methods forward to the current state only when it is an OccupantState,
 * and do nothing otherwise.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Systems.InteractionStates
{
  public class InteractionStateManager
  {
    private readonly Dictionary<InteractionMode, InteractionState> _states = new Dictionary<InteractionMode, InteractionState>();
    /// <summary>
    /// Starts at the enum's default value, without StateEnter having run for it.
    /// </summary>
    private InteractionMode _current;

    internal InteractionState GetState(InteractionMode mode)
    {
      return _states[mode];
    }

    /// <summary>
    /// Dictionary.Add throws on a second call because the keys already exist. Several states share
    /// the same GeneralActions instance.
    /// </summary>
    public void Init(World world)
    {
      var settings = Game.Settings.InteractionModeSettings;
      GeneralActions g = new GeneralActions(settings.GeneralRingMenu);
      InformationActions i = new InformationActions(settings.InformationRingMenu);
      HarvestFilterActions h = new HarvestFilterActions(settings.HarvestRingMenu);
      PriorityFilterActions p = new PriorityFilterActions(settings.PriorityRingMenu);
      DeconstructionFilterActions d = new DeconstructionFilterActions(settings.DeconstructionRingMenu);
      DisEnableActions de = new DisEnableActions(settings.DisEnableRingMenu);
      RepairFilterActions r = new RepairFilterActions(settings.RepairRingMenu);
      _states.Add(InteractionMode.Standard, new StandardState(g, i));
      _states.Add(InteractionMode.CollectionTool, new HarvestState(h));
      _states.Add(InteractionMode.Priority, new PriorityState(p));
      _states.Add(InteractionMode.DestructionTool, new DeconstructionState(d));
      _states.Add(InteractionMode.PlacePlot, new PlotState(g));
      _states.Add(InteractionMode.PlaceBuilding, new PlaceBuildingState(g));
      _states.Add(InteractionMode.PlaceRoad, new PlaceRoadState(g));
      _states.Add(InteractionMode.DisableTool, new DisEnableState(de));
      _states.Add(InteractionMode.RepairTool, new RepairState(r));
      _states.Add(InteractionMode.UI, new UiState(g));
    }

    internal RingmenuActions GetActionSet()
    {
      return _states[_current].RingmenuAction;
    }

    public void ChangeInteractionMode(World world, InteractionMode newmode)
    {
      // Requesting the current mode again is a no-op, so no leave/enter pair runs.
      if (_states.Count == 0 || newmode == _current) return;
      // StateLeave runs before newmode is validated; for an unknown mode only a warning is logged
      // and _current keeps the old value.
      _states[_current].StateLeave(world);
      if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        UISystem.SetToolTip(string.Empty);
      if (_states.ContainsKey(newmode))
      {
        _current = newmode;
        _states[newmode].StateEnter(world);
        world.Input.State = newmode;
      }
      else
      {
        UnityEngine.Debug.LogWarning("Invalid State Switch");
      }
      // Forced camera movement is cleared on every switch that gets past the early return, valid
      // or not.
      CameraMovementSystem.RemoveForcedMoving(world);
    }

    public InteractionState GetCurrentState()
    {
      return _states[_current];
    }

    public InteractionMode GetCurrentMode()
    {
      return _current;
    }

    public void ToggleNegateFilter(World world)
    {
      OccupantState state = _states[_current] as OccupantState;
      if (state != null)
      {
        // The input flag and the state's _isNegative are flipped together; non-occupant states
        // leave the flag unchanged.
        world.Input.NegationActive = !world.Input.NegationActive;
        state.HandleNegation(world, world.Input.NegationActive);
      }
    }

    public void AddAndFilter(Func<FieldOccupant, bool> filter)
    {
      OccupantState state = _states[_current] as OccupantState;
      if (state != null)
      {
        state.AddAndFilter(filter);
      }
    }

    public void AddOrFilter(Func<FieldOccupant, bool> filter)
    {
      OccupantState state = _states[_current] as OccupantState;
      if (state != null)
      {
        state.AddOrFilter(filter);
      }
    }

    internal void RemoveFilter(Func<FieldOccupant, bool> filter)
    {
      OccupantState state = _states[_current] as OccupantState;
      if (state != null)
      {
        state.RemoveFilter(filter);
      }
    }

    public void ResetOrFilter(World world)
    {
      OccupantState state = _states[_current] as OccupantState;
      if (state != null)
      {
        // Only OR filters are cleared; AND filters such as the harvest fully-grown check stay
        // installed.
        state.ResetOrFilter();
        world.Input.NegationActive = false;
      }
    }
  }
}
