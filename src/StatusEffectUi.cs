using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Top-bar icon of one active status effect with its name and, for timed effects, the time left.
/// </summary>
public class StatusEffectUi : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI TimeLabel;
    public GamepadTooltip GamepadTooltip;

    public StatusEffect Effect { get; private set; }

    /// <summary>
    /// True while the player looks at the effect's tooltip (mouse over it or gamepad selection).
    /// </summary>
    public bool ToolTipShown { get; private set; }

    public void Init(World world, StatusEffect effect)
    {
        Effect = effect;
        name = effect.Setting.name;
        Icon.sprite = effect.Setting.Icon;
        HelperMethods.SetLocalizedString(NameLabel, effect.Setting.Name.ToString());
        if (GamepadTooltip != null && GamepadTooltip.ToolTip != null)
        {
            GamepadTooltip.ToolTip.SetTooltip(effect.Setting.Description.ToString());
        }
        UpdateUi(world);
    }

    public void UpdateUi(World world)
    {
        var time = Effect.Setting.Time;
        if (time.Enabled)
        {
            float duration = time.TimeInDays ? time.Days * Game.Settings.SecondsPerDay : time.Seconds;
            float left = Mathf.Max(0f, duration - (float) (world.Time.Time - Effect.StartTime));
            TimeLabel.text = TimeSystem.GetTimeString(left);
            TimeLabel.gameObject.SetActive(true);
        }
        else
        {
            TimeLabel.gameObject.SetActive(false);
        }

        bool selected = GamepadTooltip != null && EventSystem.current != null &&
                        EventSystem.current.currentSelectedGameObject == GamepadTooltip.gameObject;
        ToolTipShown = selected || this.IsHover(world);
    }
}
