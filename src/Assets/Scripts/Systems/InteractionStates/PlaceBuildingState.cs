/*
 * Interaction state for placing the selected buildable occupant on the hovered grid cell. After a
 * successful click placement it returns to standard mode, unless Special2 is held or a
 * gamepad-triggered placement set the multibuilding flag. While hovering a gathering building with
 * a radius, it shows a localized tooltip with the gathering efficiency at that spot. Leaving the
 * state clears the exclusive tooltip.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
    public class PlaceBuildingState : InteractionState
    {
        private bool _multibuilding;

        public PlaceBuildingState(RingmenuActions action) : base(Interactors.Building, action, true, true, true, true)
        {
        }

        public override void HandleNegation(World world, bool negate)
        {
            if (negate && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            {
                // On gamepad, negation places at once while keeping the state. The flag blocks the
                // switch to standard mode, and MouseClick is faked so Interaction's click check
                // passes. Negation is cleared afterwards.
                _multibuilding = true;

                world.Input.MouseClick = true;

                Interaction(world);

                world.Input.NegationActive = false;
            }
        }

        public override void StateLeave(World world)
        {
            base.StateLeave(world);

            UISystem.SetExclusiveToolTip(false);
        }

        public override void Interaction(World world)
        {
            if (world.Input.IsUsingUI || world.Input.IsOverUI || !world.Input.MouseClick)
            {
                return;
            }

            OccupantSettings occupant = world.Input.SelectedBuildableOccupant;
            GridPosition hover = world.Input.Hover;

            // A failed placement returns here and leaves _multibuilding untouched; it is reset
            // only after a successful placement.
            if (!FieldOccupantSystem.TryPlacingOccupant(world, occupant, hover))
            {
                return;
            }

            if (!UISystem.GetButton(GameActions.Action.Special2).Pressed() && !_multibuilding)
            {
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
            }

            _multibuilding = false;
        }

        public override void PlayInteractionSound(World world)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.BuildingPlacementSound, world.Input.Hover.ToWorldPosition);
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
            OccupantSettings occupant = world.Input.SelectedBuildableOccupant;
            if (occupant != null)
            {
                if (occupant.Building.HasRadius()
                    && occupant.Building.HasFunction(BuildingFunction.Gathering))
                {
                    UISystem.SetExclusiveToolTip(true);

                    // Only occupants listed in the building's gathering area occupants count
                    // toward the efficiency.
                    float gatherEfficiency = WorldUtil.GetPlainGatheringEfficiencyInRadius(world, world.Input.Hover, occupant, occupant.Building.Radius,
                        predicate: o => occupant.Building.Gathering.AreaOccupants.Contains(o.Settings));

                    string text = LocalizationManager.GetTermTranslation($"MainScene/BuildingMenu/GatheringEfficiencyTooltip");
                    // The efficiency is a fraction. For example, 0.756 becomes 75.6, which "##0"
                    // formats as "76".
                    LocalizationManager.ApplyLocalizationParams(ref text, "Value", (gatherEfficiency * 100).ToString("##0"));

                    text = LocalizationManager.FixRTL_IfNeeded(text);

                    UISystem.SetToolTip(text);
                }
            }
        }
    }
}
