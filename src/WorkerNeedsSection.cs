/*
 * Shows need fulfillment bars for a living worker once the population reaches the first need
 * level. Init prepares the displays and fills them at once. UpdateUi hides needs that are missing
 * from the world's current need dictionary and shows the rest, clamped to their threshold.
 */
using UnityEngine;

public class WorkerNeedsSection : DetailDisplaySectionWorker
{
    [Utilities.EnumArray(typeof(NeedType))]
    public NeedDisplay[] NeedUiElements;

    public Color WarningColor;
    public Color DefaultColor;

    public override void Init(World world,  Worker worker) {
        base.Init(world, worker);
        // Only NeedType values 0 to 2 are shown, so NeedUiElements must hold at least three
        // entries.
        for (int i = 0; i < 3; i++) {
            NeedUiElements[i].Init();
        }
        UpdateUi(world, worker);
    }

    public override bool ShouldBeVisible(World world,  Worker worker) {
        if (worker.IsDead) {
            return false;
        }
        var levels = Game.Settings.UpkeepSettings.NeedLevels;
        if (levels == null || levels.Length == 0) {
            return false;
        }
        // With a last worker count of 10 and a first-level population of 10 the section is
        // visible; at 9 it stays hidden.
        return world.LastTotalWorkerCount >= levels[0].Population;
    }

    public override void UpdateUi(World world,  Worker worker) {
        var allNeeds = world.GetCurrentNeedDictionary();
        for (int i = 0; i < 3; i++) {
            var needType = (NeedType) i;
            NeedFulfillmentSetting need = null;
            if (allNeeds.ContainsKey(needType)) {
                need = allNeeds[needType];
            }
            if (need == null) {
                NeedUiElements[i].gameObject.SetActive(false);
                continue;
            }

            var max = WorkerSystem.GetNeedStatus(world, worker, needType);
            NeedUiElements[i].gameObject.SetActive(true);
            // With a threshold of 5, a status of 7 shows 5 of 5 in DefaultColor, and a status of 3
            // shows 3 of 5 in WarningColor.
            NeedUiElements[i].SetStatus(Mathf.Clamp(max, 0, need.ThresholdToFulfill), need.ThresholdToFulfill);
            NeedUiElements[i].StatusLabel.color = max >= need.ThresholdToFulfill ? DefaultColor : WarningColor;
        }
    }
}
