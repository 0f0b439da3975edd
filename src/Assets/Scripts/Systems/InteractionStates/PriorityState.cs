/*
 * Occupant tool that sets priority on one clicked occupant or on every occupant in the dragged
 * rectangle. Priorities run from Normal (0) to Highest (3). Entering the state selects High and
 * clears negation, and negation switches the applied value to Normal. Only occupants that use
 * priority and are currently outlined are changed, so outlining decides what a selection affects.
 * The sound played matches the selected priority.
 */
using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
    public class PriorityState : OccupantState
    {
        /// <summary>
        /// Copy of the selected priority, taken in HandleNegation and used by
        /// GetPositiveToolCondition.
        /// </summary>
        private byte _currentPriority;

        public const byte Highest = 3;

        public const byte Higher = 2;

        public const byte High = 1;

        public const byte Normal = 0;

        public PriorityState(RingmenuActions action) : base(InteractorHelper.Occupants(), action, Game.Settings.InteractionModeSettings.AddPriorityColor, Game.Settings.InteractionModeSettings.RemovePriorityColor, true)
        {
        }

        protected override void MultipleObjectInteraction(World world)
        {
            (GridPosition start, GridPosition end) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);

            OccupantRectIterator it = WorldIterators.OccupantRect(world, start, end);
            foreach (FieldOccupant occupant in it)
            {
                DoInteraction(world, occupant);
            }
        }

        protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
        {
            DoInteraction(world, occupant);
        }

        private unsafe void DoInteraction(World world, FieldOccupant occupant)
        {
            if (FieldOccupantUtil.UsesPriority(occupant))
            {
                // Occupants without an outline are left unchanged even inside the rectangle.
                if (occupant.Hot->ShowOutline)
                {
                    byte prio = world.Input.SelectedPriority;
                    occupant.SetPriority(world, prio);
                }
            }
        }

        public override void PlayInteractionSound(World world)
        {
            AudioSettings settings = Game.Settings.AudioSettings;

            // A value outside 0 to 3 plays no sound.
            switch (world.Input.SelectedPriority)
            {
                case Normal:
                    AudioSystem.PlaySoundEffect(settings.PriorityNoneSound, Vector3.zero);
                    break;
                case High:
                    AudioSystem.PlaySoundEffect(settings.PriorityHighSound, Vector3.zero);
                    break;
                case Higher:
                    AudioSystem.PlaySoundEffect(settings.PriorityHigherSound, Vector3.zero);
                    break;
                case Highest:
                    AudioSystem.PlaySoundEffect(settings.PriorityHighestSound, Vector3.zero);
                    break;
            }
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            (GridPosition start, GridPosition end) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);

            OccupantRectIterator it = WorldIterators.OccupantRect(world, start, end);

            foreach (FieldOccupant occupant in it)
            {
                // The drag preview outlines every occupant in the rectangle, passing the negation
                // flag to choose the outline style.
                OutlineOccupant(occupant, _isNegative, false);
            }
        }

        public override void HandleNegation(World world, bool negate)
        {
            base.HandleNegation(world, negate);

            // Under negation Normal is applied, which clears priority; otherwise the last positive
            // priority chosen is restored.
            world.Input.SelectedPriority = negate ? Normal : world.Input.PositivePriority;
            _currentPriority = world.Input.SelectedPriority;
        }

        protected override unsafe bool GetPositiveToolCondition(FieldOccupant occupant)
        {
            if (!_isNegative)
            {
                // With High (1) selected, an occupant already at High gives false and one at
                // Higher (2) gives true. In negative mode the condition is true only for occupants
                // at Normal.
                return occupant.Cold->Priority != _currentPriority;
            }
            else
            {
                return occupant.Cold->Priority == Normal;
            }
        }

        protected override bool GetGeneralToolCondition(FieldOccupant occupant)
        {
            return FieldOccupantUtil.UsesPriority(occupant);
        }

        public override void StateEnter(World world)
        {
            base.StateEnter(world);

            SetPrio(world, PriorityState.High);
        }

        public static void SetPrio(World world, byte prio)
        {
            // Only PositivePriority changes here; SelectedPriority takes it over in HandleNegation
            // when negation is off.
            world.Input.NegationActive = false;
            world.Input.PositivePriority = prio;
        }
    }
}
