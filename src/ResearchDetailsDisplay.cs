/*
 * Shows a read-only panel of research status: current and next research, progress, worker count,
 * speed and knowledge. UpdateUi rewrites every field each frame, but only while shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResearchDetailsDisplay : CloseableUIComponent
{
    public TextMeshProUGUI CurrentResearch;
    public TextMeshProUGUI Percentage;

    public TextMeshProUGUI FutureResearch;
    public TextMeshProUGUI CurrentScientists;

    public TextMeshProUGUI CurrentEfficiency;
    public TextMeshProUGUI KnowledgeAmount;

    public Color DefaultTextColor;
    public Color NoResearchWarningColor;

    #region Lifecycle

    /// <summary>
    /// Init does nothing beyond hiding the panel.
    /// </summary>
    public override void Init(World world)
    {
        Show(false);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
        {
            return;
        }

        CurrentResearch.text = world.Research.CurrentResearch != null
            ? world.Research.CurrentResearch.GetName()
            : I2.Loc.LocalizationManager.GetTranslation("MainScene/TopBar/ResearchDetails/NoResearch");
        // ResearchPercentage is a fraction; for example, 0.456 becomes 45.6, and F0 rounds it to
        // "46%".
        Percentage.text = world.Research.CurrentResearch != null
            ? (world.Research.ResearchPercentage * 100f).ToString("F0") + "%"
            : I2.Loc.LocalizationManager.GetTranslation("MainScene/TopBar/ResearchDetails/NoResearch");

        // Only the first queued future research is shown; an empty queue shows the no-research
        // text.
        HelperMethods.SetLocalizedString(FutureResearch, world.Research.FutureResearch.Count > 0
            ? world.Research.FutureResearch[0].GetName()
            : I2.Loc.LocalizationManager.GetTranslation("MainScene/TopBar/ResearchDetails/NoResearch"));

        var numWorkers = ResearchSystem.GetNumberOfResearchWorkers(world);
        CurrentScientists.text = numWorkers.ToString();
        CurrentEfficiency.text = $"{world.Research.ResearchSpeed * 100:F0}%";
        KnowledgeAmount.text = world.Research.KnowledgeAmount.ToString();
        // Knowledge turns to the warning colour while current research has not started.
        KnowledgeAmount.color = world.Research.CurrentResearchStarted ? DefaultTextColor : NoResearchWarningColor;
    }

    /// <summary>
    /// This overload only toggles the GameObject's active state and takes no world.
    /// </summary>
    public override void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    #endregion
}
