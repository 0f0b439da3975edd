/*
 * Interaction state with no interactors whose handlers all do nothing, so clicks, negation and
 * hover outlining have no effect on the world while it is active.
 */
using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
    public class UiState : InteractionState
    {
        public UiState(RingmenuActions action) : base(Interactors.None, action)
        {
        }

        public override void HandleNegation(World world, bool negate)
        {
        }

        public override void Interaction(World world)
        {
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
        }
    }
}
