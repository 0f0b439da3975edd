/*
 * Default interaction state. A click selects the hovered entity, stops running click sounds and
 * plays those of the selected occupant's click sounds whose conditions hold. The hovered and
 * selected occupants are outlined. Its ring-menu actions can be swapped between the general set
 * and an information set.
 */
using Assets.Scripts.HelperStructs;
using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
    public class StandardState : InteractionState
    {
        private InformationActions _infos;

        private RingmenuActions _general;

        public StandardState(RingmenuActions action, RingmenuActions infos) : base(InteractorHelper.AllInteractors(), action, false, false, true, false)
        {
            _general = action;
            // The as cast keeps infos only if it is InformationActions; otherwise _infos is null.
            _infos = infos as InformationActions;
        }

        public override void HandleNegation(World world, bool negate)
        {
        }

        public void SwitchRingmenuActions()
        {
            // Toggles by reference: any action other than the general set switches back to it.
            if (RingmenuAction == _general)
            {
                RingmenuAction = _infos;
            }
            else
            {
                RingmenuAction = _general;
            }
        }

        public override void Interaction(World world)
        {
            // Clicking the already-selected entity does nothing, so its sounds don't restart, and
            // clicks are ignored while any pop-up is open.
            if (world.Input.MouseClick 
                && world.Input.SelectedEntity != world.Input.HoverEntity
                && !PopUpComponent.AnyPopUpOpen())
            {
                world.Input.SelectedEntity = world.Input.HoverEntity;

                AudioSystem.StopAllClickSounds();

                if (WorldUtil.GetFieldOccupant(world, world.Input.SelectedEntity, out FieldOccupant selected))
                {
                    // Every sound whose condition holds plays, so one click can start several
                    // sounds at the occupant's position.
                    foreach (OccupantSoundEffectSetting se in selected.Settings.ClickSoundEffects)
                    {
                        if (se.ConditionSetting.IsValid(selected))
                        {
                            AudioSystem.PlayClickSoundEffect(se.SoundEffect, selected.Position.ToWorldPosition);
                        }
                    }
                }
            }
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
        }

        public override unsafe void MarkHoverOccupantsForSingleClick(World world)
        {
            if (WorldUtil.GetFieldOccupant(world, world.Input.HoverEntity, out FieldOccupant occupant))
            {
                occupant.Hot->ShowOutline = true;
            }

            if (WorldUtil.GetFieldOccupant(world, world.Input.SelectedEntity, out FieldOccupant selected))
            {
                selected.Hot->ShowOutline = true;
            }
        }
    }
}
