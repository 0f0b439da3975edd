/*
 * Controls a scavenging building's two buttons: the world map button while a mission runs, and a
 * decision button once a mission that ends in a decision has finished.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ScavengerSection : DetailDisplaySectionOccupant
{
    public ExposedButton ShowWorldMap;
    public ExposedButton OpenDecisonButton;

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete)
        {
            if (occupant.HasFunction(BuildingFunction.Scavenging))
            {
                return true;
            }
        }

        return false;
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        // inMission starts true and only turns false when the work is scavenging, that mission's
        // outcome has a decision enabled and the work is finished; idle buildings and missions
        // without a decision keep the map button.
        var inMission = true;
        if (occupant.Cold->Work.Type == WorkType.Scavenging)
        {
            if (Game.Settings.ScavengingMissions[occupant.Cold->ScavengingMissionId].Outcome.Decision.Enabled)
            {
                if (occupant.Cold->Work.Finished)
                    inMission = false;
            }

            // A press is only read here during scavenging work. Nothing happens when no active
            // event has this building's ID, and other windows are closed before the decision panel
            // opens.
            if (OpenDecisonButton.Pressed())
            {
                var decision = world.GlobalEvents.ActiveEvents.FirstOrDefault(c => c.ScavengingBuildingId == occupant.ID.ID);
                if (decision != null)
                {
                    UISystem.CloseAllOtherWindows(null, world);
                    UISystem.ShowDecisionPanel(world, decision);
                }
            }
        }

        OpenDecisonButton.SetActive(!inMission);
        ShowWorldMap.SetActive(inMission);

        if (ShowWorldMap.Pressed())
        {
            CameraMovementSystem.TransitionTo(world, CameraMode.Overview);
        }
    }
}
