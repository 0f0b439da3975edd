/*
 * Shows a progress bar for an occupant's current work. It is hidden for no work, standby,
 * production, and research while no research is active. Research shows the global research
 * percentage instead of the occupant's. Animal missions show the mission title, with a preparing
 * message until progress starts. Finished scavenging missions whose decision is enabled and
 * postponable show an awaiting-decision message.
 */
using UnityEngine;

public class WorkProgressSection : DetailDisplaySectionOccupant
{
    public ProgressBar Progress;

    public override unsafe bool ShouldBeVisible(World world,  FieldOccupant occupant) {
        if (occupant.Cold->Work.Type == WorkType.Research && world.Research.CurrentResearch == null) {
            return false;
        }
        return occupant.Cold->Work.Type != WorkType.None
                                           && occupant.Cold->Work.Type != WorkType.Standby
                                           && occupant.Cold->Work.Type != WorkType.Production;
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant) {
        // The fraction is scaled and truncated, so 0.456 becomes 45.
        var percentage = (int)(occupant.Cold->Work.Percentage*100);
        if (occupant.Cold->Work.Type == WorkType.Research) {
            percentage = (int)(world.Research.ResearchPercentage*100);
        }

        var text = occupant.Cold->Work.Type.ToLocalizedString();
        if (occupant.Cold->Work.Type == WorkType.AnimalMission) {
            var mission = Game.Settings.AnimalMissions[(int) occupant.Cold->AnimalMissionId];
            text = mission.Title.ToString();
            if (percentage <= 0) {
                Progress.UpdateUi(text, 100, percentage,
                    I2.Loc.LocalizationManager
                        .GetTranslation("MainScene/AnimalView/PrepareMission"));
                return;
            }

            // This changes world state as well as the display. The first update that sees progress
            // above zero starts a delayed cooldown at the current time and clears its delay flag
            // and requester. Clearing Delayed keeps this from running again.
            if (world.Animal.AnimalMissionCooldowns[(int) mission.ID].Delayed) {
                //mission granted, so trigger now
                world.Animal.AnimalMissionCooldowns[(int) mission.ID].StartTime = world.Time.Time;
                world.Animal.AnimalMissionCooldowns[(int) mission.ID].Delayed = false;
                world.Animal.AnimalMissionCooldowns[(int) mission.ID].Requester = FieldOccupantID.None;
            }
        }

        // In this branch text is still the localized work type name, because only the
        // animal-mission branch replaces it.
        if (occupant.Cold->Work.Type == WorkType.Scavenging && percentage >= 100) {
            var mission = Game.Settings.ScavengingMissions[(int) occupant.Cold->ScavengingMissionId];
            if (mission.Outcome.Decision.Enabled && mission.Outcome.Decision.Postponable) {
                Progress.UpdateUi(text, 100, percentage,
                    I2.Loc.LocalizationManager
                        .GetTranslation("MainScene/Scavenging/AwaitingDecision"));
                return;
            }
        }
        
        Progress.UpdateUi(text, 100, percentage);
    }
}
