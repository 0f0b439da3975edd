/*
 * Offers a button on horn towers and on mission-giving buildings that are not shown in strategy
 * view, which moves the camera to the animal view and opens the interaction display on the
 * building's mission category.
 */
using UnityEngine.UI;

public class ShowAnimalButtonSection : DetailDisplaySectionOccupant
{
    public ExposedButton ShowAnimalInteractions;

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete)
        {
            // && binds tighter than ||, so a horn tower qualifies regardless of
            // ShowInStrategyView.
            if (occupant.HasFunction(BuildingFunction.HornTower) || occupant.HasFunction(BuildingFunction.AnimalMissionGiver) && !occupant.Settings.Building.Mission.ShowInStrategyView)
            {
                return true;
            }
        }

        return false;
    }

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        if (ShowAnimalInteractions.Pressed())
        {
            CameraMovementSystem.TransitionTo(world, CameraMode.Animal);
            Game.SceneReferences.UIRoot.AnimalInteractionDisplay.SetFocus(world, true, true);
            Game.SceneReferences.UIRoot.AnimalInteractionDisplay.SelectCategory(world, occupant.Settings.Building.Mission.Category);
        }
    }
}
