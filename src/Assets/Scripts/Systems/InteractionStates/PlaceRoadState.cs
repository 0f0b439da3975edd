/*
 * Interaction state for laying a road along the path computed between the selection's start and
 * end cells. Cells that already hold the same road setting are skipped, and the road sound plays
 * at the origin.
 */
using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
    public class PlaceRoadState : InteractionState
    {
        public PlaceRoadState(RingmenuActions action) : base(Interactors.Building, action, false, false, false, true)
        {
        }

        public override void HandleNegation(World world, bool negate)
        {
        }

        public override void Interaction(World world)
        {
            if (world.Input.IsOverUI)
            {
                return;
            }

            OccupantSettings settings = world.Input.SelectedBuildableOccupant;
            GridPosition[] roadPositions = GridPosition.CalculateRoadPositions(world, world.Input.StartSelection, world.Input.EndSelection);

            foreach (GridPosition pos in roadPositions)
            {
                // Cells already holding this exact road setting are skipped. Every other cell gets
                // a placement attempt whose result is ignored, so one blocked cell does not stop
                // the rest of the road.
                if (!WorldUtil.CheckOccupant(world, pos, occupant => occupant.HasFunction(BuildingFunction.Road) && occupant.Settings == settings))
                {
                    FieldOccupantSystem.TryPlacingOccupant(world, settings, pos);
                }
            }
        }

        public override void PlayInteractionSound(World world)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.PlaceRoadSound, Vector3.zero);
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
        }
    }
}
