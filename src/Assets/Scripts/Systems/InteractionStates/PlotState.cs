/*
 * Interaction state for assigning or removing a building's plot cells with a dragged rectangle.
 * The selected building's radius circle decides which cells are eligible. Cells in both the
 * rectangle and the circle are given the building's ID, or, under negation, cleared if they belong
 * to it. While assigning, cells with buildings, border plants or non-removable food plants are
 * skipped, and other food plants the building doesn't use are marked for collection. The selection
 * is saved before a world reset and restored after it.
 */
using System.Collections.Generic;
using Assets.Scripts.HelperStructs;
using MSLib.Linq;
using UnityEngine;

namespace Assets.Scripts.Systems.InteractionStates
{
    public class PlotState : InteractionState
    {
        private bool _isNegative;

        private EntityID _oldSelection;

        public PlotState(RingmenuActions action) : base(Interactors.Plant, action, true, true, true, true)
        {
        }

        public override void HandleNegation(World world, bool negate)
        {
            // Stored for the next Interaction and for choosing the place or remove sound.
            _isNegative = negate;
        }

        public override void StateBeforeWorldReset(World world)
        {
            // Saved here and written back by StateAfterReset, so Interaction still finds the same
            // building after a world reset.
            _oldSelection = world.Input.SelectedEntity;
        }

        public override void StateAfterReset(World world)
        {
            world.Input.SelectedEntity = _oldSelection;
        }

        public override unsafe void Interaction(World world)
        {
            if (world.Input.IsUsingUI)
            {
                return;
            }

            if (!WorldUtil.GetFieldOccupant(world, world.Input.SelectedEntity, out FieldOccupant occupant))
            {
                return;
            }

            GridCircleIterator it = WorldIterators.GridCircle(world,
                occupant.Position,
                occupant.Settings.Size,
                occupant.Settings.Building.Radius,
                false);

            // The circle cells are copied into a list so each rectangle cell can be tested for
            // membership; List.Contains is linear, so cost grows with circle size times rectangle
            // size.
            List<GridPosition> plotPositions = new List<GridPosition>();

            foreach (GridPosition pos in it)
            {
                plotPositions.Add(pos);
            }

            GridRect rect = GridPosition.CalculateRect(world.Input.StartSelection, world.Input.EndSelection);

            foreach (GridPosition pos in WorldIterators.GridRect(world, rect))
            {
                if (plotPositions.Contains(pos))
                {
                    // Buildings with a customizable plot limited to certain field types reject
                    // cells of any other type, in both assign and remove mode.
                    if (occupant.Settings.Building.HasCustomizablePlot && occupant.Settings.Building.SpecifyFieldTypes && !occupant.Settings.Building.FieldTypes.Contains(Game.Settings.Fields[(int)world.Field(pos)->Type]))
                    {
                        continue;
                    }

                    // Cells under a construction site are never changed, in either mode.
                    if (world.Field(pos)->ConstructionSiteID != FieldOccupantID.None)
                    {
                        continue;
                    }

                    // Occupant checks apply only when assigning, and only to cells not already in
                    // this building's plot.
                    if (!_isNegative && WorldUtil.GetFieldOccupant(world, pos, out FieldOccupant oc) && world.Field(pos)->PlotID != occupant.ID)
                    {
                        if (oc.Type == OccupantType.Building)
                        {
                            continue;
                        }

                        if (oc.Type == OccupantType.Plant)
                        {
                            if (oc.HasFunction(PlantFunction.BorderPlant))
                            {
                                continue;
                            }

                            if (oc.HasFunction(PlantFunction.FoodPlant))
                            {
                                // A food plant that may not be removed blocks its cell.
                                if (!oc.Settings.RemoveWhenPlacingBuildingOnTop)
                                {
                                    continue;
                                }

                                bool markForCollection = true;
                                // A plantation keeps plants of its currently selected seed, and a
                                // collector keeps plants it collects. Any other food plant is
                                // marked for collection, but its cell still joins the plot.
                                if (occupant.Settings.Building.HasFunction(BuildingFunction.Plantation) 
                                    && occupant.Settings.Building.Plantation.PlantSettings[occupant.Cold->Plantation_SeedIndex].Occupant.ID == oc.Settings.ID)
                                {
                                    markForCollection = false;
                                }
                                if (occupant.Settings.Building.HasFunction(BuildingFunction.Collection)
                                    && occupant.Settings.Building.Collection.CollectTargets.Any(ps => ps.ID == oc.Settings.ID))
                                {
                                    markForCollection = false;
                                }

                                if (markForCollection)
                                {
                                    FieldOccupantSystem.MarkForCollection(world, oc);
                                }
                            }
                        }
                    }

                    Field* field = world.Field(pos);

                    if (!_isNegative)
                    {
                        field->PlotID = occupant.ID;
                    }
                    else if (field->PlotID == occupant.ID)
                    {
                        // Removal only clears cells owned by this building, so other buildings'
                        // plot cells stay intact.
                        field->PlotID = FieldOccupantID.None;
                    }
                }
            }

            if (!_isNegative)
            {
                // HasPlot is set even if no cell was assigned, and removal never clears it here.
                occupant.Cold->HasPlot = true;
            }
        }

        public override void PlayInteractionSound(World world)
        {
            AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.RemovePlotSound : Game.Settings.AudioSettings.PlacePlotSound, Vector3.zero);
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
        }
    }
}
