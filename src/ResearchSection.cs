/*
 * Shows the research state for a completed research building: the current research, the first
 * queued one, the knowledge amount, and a button that opens the tech tree.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResearchSection : DetailDisplaySectionOccupant
{
    public ExposedButton OpenResearchButton;
    public TextMeshProUGUI CurrentResearch;
    public TextMeshProUGUI FutureResearch;
    public TextMeshProUGUI KnowledgeAmount;
    public Color DefaultTextColor;
    public Color NoResearchWarningColor;

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete)
        {
            if (occupant.HasFunction(BuildingFunction.Research))
            {
                return true;
            }
        }

        return false;
    }

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        if (OpenResearchButton.Pressed())
        {
            UISystem.ShowTechTree(world);
        }

        // Both names fall back to the same no-research text, when nothing is current or the future
        // queue is empty.
        CurrentResearch.text = world.Research.CurrentResearch != null
            ? world.Research.CurrentResearch.GetName()
            : LocalizationManager.GetTranslation("MainScene/TopBar/ResearchDetails/NoResearch");
        HelperMethods.SetLocalizedString(FutureResearch, world.Research.FutureResearch.Count > 0
            ? world.Research.FutureResearch[0].GetName()
            : LocalizationManager.GetTranslation("MainScene/TopBar/ResearchDetails/NoResearch"));
        KnowledgeAmount.text = world.Research.KnowledgeAmount.ToString();
        // The knowledge amount switches to the warning color while current research has not
        // started, including when none is set.
        KnowledgeAmount.color = world.Research.CurrentResearchStarted ? DefaultTextColor : NoResearchWarningColor;
    }
}
