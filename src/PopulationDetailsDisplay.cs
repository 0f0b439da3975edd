/*
 * Init hides the drop-down. UpdateUi refills the labels from the world's last counted workers, and
 * only while the drop-down is shown.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Top-bar drop-down with the worker counts: total, working, idle, and the colony's productivity.
/// </summary>
public class PopulationDetailsDisplay : CloseableUIComponent
{
    public TextMeshProUGUI TotalLabel;
    public TextMeshProUGUI WorkingLabel;
    public TextMeshProUGUI IdleLabel;
    public TextMeshProUGUI ProductivityLabel;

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

        int total = world.LastTotalWorkerCount;
        int idle = world.LastIdleWorkerCount;
        TotalLabel.text = total.ToString();
        // Working is total minus idle, floored at 0. For example, 10 total and 3 idle gives 7.
        WorkingLabel.text = Mathf.Max(0, total - idle).ToString();
        IdleLabel.text = idle.ToString();
        // Productivity is a fraction shown as a whole percent, so 0.854 shows as 85%.
        ProductivityLabel.text = $"{world.Productivity.TrueProductivity * 100f:F0}%";
    }
}
