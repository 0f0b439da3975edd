/*
 * Detail section for a completed building that uses a tool. It shows the tool resource, its
 * productivity gain and a usage tooltip, and lets the player toggle tool use. Init builds the
 * texts and sets the checkbox from the stored flag. UpdateUi sends checkbox changes to
 * FieldOccupantSystem and colors the tool name by use and stock. ShouldBeVisible also caches the
 * tool check in _usesTool.
 */
using System;
using TMPro;
using UnityEngine;

public class ToolSection : DetailDisplaySectionOccupant
{
    public ResourceBox ToolDisplay;
    public ExposedButton Checkbox;
    public Color UsedColor, NotUsedColor, MissingResourceColor;
    public TextMeshProUGUI EfficiencyDisplay;
    public UITooltip UsageTooltip;

    private bool _usesTool;

    public override unsafe void Init(World world, FieldOccupant occupant) {
        var toolSetting = occupant.Settings.Building.Tool;

        ToolDisplay.InitCustomAmount(world, toolSetting.Tool.ResourceID);
        var efficiencyText = I2.Loc.LocalizationManager.GetTranslation("MainScene/DetailDisplay/Tools/Efficiency");
        var toolEfficiencyValue = occupant.Settings.Building.Tool.ToolProductivityGain;
        // The gain is a fraction shown as a whole percent; 0.25 becomes "25".
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref efficiencyText, "Amount", (toolEfficiencyValue*100).ToString("F0"));
        efficiencyText = I2.Loc.LocalizationManager.FixRTL_IfNeeded(efficiencyText);
        EfficiencyDisplay.text = efficiencyText;

        UsageTooltip.TooltipRequested = t => {
            var text = I2.Loc.LocalizationManager.GetTranslation("MainScene/DetailDisplay/Tools/UsagePerActionFertilize");
            // This is the number of actions one tool lasts. With a consumption of 0.3 per action,
            // 1/0.3 ≈ 3.33 floors to 3.
            var amount = Mathf.FloorToInt(1 / toolSetting.ToolConsumptionPerAction);
            I2.Loc.LocalizationManager.ApplyLocalizationParams(ref text, "ToolName", toolSetting.Tool.Name.ToString());
            I2.Loc.LocalizationManager.ApplyLocalizationParams(ref text, "ActionAmount", amount.ToString());
            text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(text);
            t.SetTooltip(text);
        };
        Checkbox.Toggle(occupant.Cold->ToolUsageEnabled);
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant) {
        var newIsToggled = Checkbox.IsToggled();
        // The system is called only when the checkbox differs from the stored flag, so an
        // unchanged checkbox does nothing each frame.
        if (newIsToggled != occupant.Cold->ToolUsageEnabled) {
            FieldOccupantSystem.ToggleToolUsage(world, occupant, newIsToggled);
        }
        var resource = world.GetResourceSlot(occupant.Position, occupant.Settings.Building.Tool.Tool.ResourceID);
        var resourceAmount = resource->Amount > 0;

        var usingTool = FieldOccupantUtil.UsesTool(occupant);
        // Not used gives NotUsedColor, used with an empty slot gives MissingResourceColor, and
        // used and in stock gives UsedColor. The efficiency text shows only in the last case.
        ToolDisplay.NameLabel.color = usingTool ? resourceAmount ? UsedColor : MissingResourceColor : NotUsedColor;
        EfficiencyDisplay.gameObject.SetActive(usingTool && resourceAmount);
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant) {
        _usesTool = occupant.Settings.Building.CanUseTool() && occupant.Settings.Building.Tool.UseTool;
        return occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete && _usesTool;
    }
}
