using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the buttons that act on the creature (horn commands, missions, the route at a
/// crossroad): a button with a description and a cooldown shown as a fill.
/// </summary>
public abstract class AnimalInteractionButton : MonoBehaviour
{
    public ExposedButton Button;
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI DescriptionLabel;
    /// <summary>
    /// Runs from 1 at the start of a cooldown down to 0 when the button is usable again.
    /// </summary>
    public Image Fill;

    protected double _startTime;
    protected float _cooldown;

    /// <summary>
    /// Starts a cooldown of the given length at startTime (game time). Forcing also redraws the
    /// fill at once instead of with the next update.
    /// </summary>
    public void SetOnCoolDown(double startTime, float cooldown, bool force)
    {
        _startTime = startTime;
        _cooldown = cooldown;
        if (force && Game.Data.World != null)
        {
            UpdateFill(Game.Data.World);
        }
    }

    public bool IsOnCooldown(World world)
    {
        return world.Time.Time - _startTime < _cooldown;
    }

    public virtual float GetButtonWidth()
    {
        return GetComponent<RectTransform>().rect.width;
    }

    /// <summary>
    /// Data refresh that runs even while the button is hidden.
    /// </summary>
    public virtual void UpdateData(World world)
    {
    }

    public virtual void UpdateUi(World world, params ResourceAggregator[] aggregators)
    {
        UpdateFill(world);
    }

    private void UpdateFill(World world)
    {
        if (Fill == null)
        {
            return;
        }

        Fill.fillAmount = _cooldown > 0 && IsOnCooldown(world)
            ? 1f - Mathf.Clamp01((float) (world.Time.Time - _startTime) / _cooldown)
            : 0f;
    }
}
