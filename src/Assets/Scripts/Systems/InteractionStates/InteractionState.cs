using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
  /// <summary>
  /// The tool modes share this base; the flags are fixed once the state is built.
  /// </summary>
  public abstract class InteractionState
  {
    public RingmenuActions RingmenuAction;
    public readonly Interactors Interactors;
    public readonly bool HasNegationState;
    public readonly bool ToggleNegationState;
    public readonly bool SingleClickMode;
    public readonly bool IgnoreMouseDrag = true;

    /// <summary>
    /// The default is no negation, with single click mode on and mouse drag ignored.
    /// </summary>
    protected InteractionState(Interactors interactors, RingmenuActions actions) : this(interactors, actions, false, false, true, true) { }

    protected InteractionState(Interactors interactors, RingmenuActions actions, bool hasNegationState, bool toggleState, bool singleClickMode, bool ignoreMouseDrag = true)
    {
      RingmenuAction = actions;
      Interactors = interactors;
      HasNegationState = hasNegationState;
      ToggleNegationState = toggleState;
      SingleClickMode = singleClickMode;
      IgnoreMouseDrag = ignoreMouseDrag;
    }

    public abstract void HandleNegation(World world, bool negate);

    public abstract void Interaction(World world);

    public abstract void MarkHoverOccupantsForDragging(World world);

    public abstract void MarkHoverOccupantsForSingleClick(World world);

    /// <summary>
    /// Gets called when the interaction state gets entered
    /// </summary>
    public virtual void StateEnter(World world)
    {
    }

    /// <summary>
    /// Gets called when the interaction state gets left
    /// </summary>
    public virtual void StateLeave(World world)
    {
    }

    /// <summary>
    /// Gets called before the world gets resetted
    /// </summary>
    public virtual void StateBeforeWorldReset(World world)
    {
      /*nothing by default*/
    }

    /// <summary>
    /// Gets called after the world got resetted
    /// </summary>
    public virtual void StateAfterReset(World world)
    {
      /*nothing by default*/
    }

    public virtual void PlayInteractionSound(World world)
    {
      /*nothing by default*/
    }

    /// <summary>
    /// Unlike the other hooks, this one plays the generic cancelled-tool sound by default.
    /// </summary>
    public virtual void PlayCancelSound(World world)
    {
      AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.CancelledToolSound, Vector3.zero);
    }
  }
}
