/*
 * Shows the status of one scavenging building as an icon, two progress bars, a ready border and a
 * hover tooltip. Init stores the building ID, and UpdateUI looks it up every call. If the lookup
 * fails, the button destroys its own GameObject. Otherwise the first matching state in the
 * if-chain wins: scavenging work running, ready to scavenge, construction states, deconstruction,
 * complete but short of workers, complete with workers still on the way, and a fallback "disabled"
 * state. The method is unsafe because the building's work data is read through the Cold pointer.
 */
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScavengingPartyButton : MonoBehaviour
{
    public ExposedButton Button;

    public GameObject HoverTooltip;
    public TextMeshProUGUI TooltipText;
    
    public Image ReadyBorder;
    public Image MissionProgressBar;
    public Image ConstructionProgressBar;

    public Image StatusImage;
    public Sprite UnderConstructionSprite;
    public Sprite NotEnoughWorkerSprite;
    public Sprite MissionInProgressSprite;
    public Sprite ReadySprite;
    public Sprite WorkerOnWaySprite;
    public Sprite DecideSprite;

    private FieldOccupantID _scavengingBuildingId;

    public void Init(FieldOccupantID occupant)
    {
        _scavengingBuildingId = occupant;
    }
    
    public unsafe void UpdateUI(World world)
    {
        if (WorldUtil.GetFieldOccupant(world, _scavengingBuildingId, out var building))
        {
            string tooltipText = "";
            
            // A running scavenging job keeps the construction bar full and uses the mission bar
            // for job progress. A percentage of zero or below means the party has not arrived yet.
            if (building.Cold->Work.Type == WorkType.Scavenging)
            {
                StatusImage.enabled = true;
                StatusImage.sprite = MissionInProgressSprite;
                ConstructionProgressBar.fillAmount = 1.0f;
                MissionProgressBar.fillAmount = building.Cold->Work.Percentage;
                ReadyBorder.enabled = false;
                tooltipText = building.Cold->Work.Percentage <= 0
                    ? LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/OnTheWay")
                    : LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/InProgress");


                // A finished job whose outcome needs a postponable decision waits for the player;
                // the bar and tooltip switch to the decision countdown.
                if (building.Cold->Work.Percentage >= 1)
                {
                    var missionSettings = Game.Settings.ScavengingMissions[(int) building.Cold->ScavengingMissionId];
                    if (missionSettings.Outcome.Decision.Enabled && missionSettings.Outcome.Decision.Postponable)
                    {
                        // The pending decision is the active global event tied to this building's
                        // ID.
                        var globalDecision = world.GlobalEvents.ActiveEvents.FirstOrDefault(ed => ed.ScavengingBuildingId == building.ID);
                        if (globalDecision != null)
                        {
                            // The bar shows the remaining share of the decision window. For
                            // example, with a 60 s duration and 15 s elapsed it shows 1 − 15/60 =
                            // 0.75. Past the deadline it is clamped at 0 rather than going
                            // negative.
                            float decisionPercentage =
                                1.0f - (float)((world.Time.Time - globalDecision.StartTime) / missionSettings.Outcome.Decision.DecisionDuration);
                            MissionProgressBar.fillAmount = Mathf.Max(0, decisionPercentage);
                        }

                        tooltipText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/AwaitingDecision");
                        StatusImage.sprite = DecideSprite;

                        // Clicking while a decision is pending opens the decision panel for that
                        // event.
                        if (Button.Pressed())
                        {
                            UISystem.ShowDecisionPanel(world, globalDecision);
                        }
                    }
                }
            }
            else if(FieldOccupantSystem.IsReadyToScavenge(world, building))
            {
                StatusImage.enabled = true;
                StatusImage.sprite = ReadySprite;
                ReadyBorder.enabled = true;
                tooltipText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/Ready");
            }
            else if (building.State == FieldOccupantState.Construction || building.State == FieldOccupantState.Rebuilding ||
                     building.State == FieldOccupantState.CleanConstructionSite || building.State == FieldOccupantState.CleanConstructionSite)
            {
                StatusImage.enabled = true;
                // During construction-type states the construction bar reuses the building's work
                // percentage.
                ConstructionProgressBar.fillAmount = building.Cold->Work.Percentage;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                StatusImage.sprite = UnderConstructionSprite;
                // The term is fetched without RTL fixing, the building name is inserted, and then
                // the whole string is fixed once. This keeps the inserted name in the right order
                // in right-to-left languages.
                tooltipText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/UnderConstruction", false);
                LocalizationManager.ApplyLocalizationParams(ref tooltipText, "Building", building.Settings.Name.ToStringNoRTL());
                tooltipText = LocalizationManager.FixRTL_IfNeeded(tooltipText);
            }
            else if (building.State == FieldOccupantState.Deconstruction)
            {
                StatusImage.enabled = true;
                ConstructionProgressBar.fillAmount = 0;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                StatusImage.sprite = UnderConstructionSprite;
                tooltipText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/Deconstruction", false);
                LocalizationManager.ApplyLocalizationParams(ref tooltipText, "Building", building.Settings.Name.ToStringNoRTL());
                tooltipText = LocalizationManager.FixRTL_IfNeeded(tooltipText);
            }
            else if (building.State == FieldOccupantState.Complete && !building.Disabled && building.WorkerCount < building.Settings.Building.MinWorkerCount)
            {
                StatusImage.enabled = true;
                ConstructionProgressBar.fillAmount = 0;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                StatusImage.sprite = NotEnoughWorkerSprite;
                tooltipText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/NoWorkers");
            }
            else if (building.State == FieldOccupantState.Complete && !building.AreAllWorkersEmployed(world))
            {
                StatusImage.enabled = true;
                ConstructionProgressBar.fillAmount = 0;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                StatusImage.sprite = WorkerOnWaySprite;
                tooltipText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/OnTheWay");
            }
            else
            {
                // Everything else, such as a disabled building, hides the status icon and shows a
                // "disabled" tooltip naming the building.
                StatusImage.enabled = false;
                ConstructionProgressBar.fillAmount = 0;
                ReadyBorder.enabled = false;
                MissionProgressBar.fillAmount = 0;
                tooltipText = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Status/Disabled", false);
                LocalizationManager.ApplyLocalizationParams(ref tooltipText, "Building", building.Settings.Name.ToStringNoRTL());
                tooltipText = LocalizationManager.FixRTL_IfNeeded(tooltipText);
            }

            // The tooltip text is worked out every call but only shown while the button is
            // hovered.
            if (Button.IsHover())
            {
                HoverTooltip.SetActive(true);
                TooltipText.text = tooltipText;
            }
            else
            {
                HoverTooltip.SetActive(false);
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
