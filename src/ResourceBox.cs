using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One resource with its name and an amount: a fixed amount (costs, recipes), the colony-wide
/// stock (resource bar) or what a worker carries. The fill shows how much of a requirement is met.
/// </summary>
public class ResourceBox : MonoBehaviour
{
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI AmountLabel;
    public Image Icon;
    public Image Fill;
    public GamepadTooltip GamepadTooltip;

    public Color DefaultAmountColor = Color.white;
    public Color MissingAmountColor = Color.red;

    public ResourceID ResourceId { get; private set; }

    private int _shownAmount = int.MinValue;

    private void SetResource(ResourceID resourceId)
    {
        ResourceId = resourceId;
        var setting = Game.Settings.Resources[resourceId.ID];
        HelperMethods.SetLocalizedString(NameLabel, setting.Name.ToString());

        var tooltip = GetComponent<UITooltip>();
        if (tooltip == null && GamepadTooltip != null)
        {
            tooltip = GamepadTooltip.ToolTip;
        }
        if (tooltip != null)
        {
            tooltip.SetTooltip(setting.Name.ToString());
        }

        if (Fill != null)
        {
            Fill.fillAmount = 1;
        }
    }

    /// <summary>
    /// A negative amount shows the resource alone, without an amount.
    /// </summary>
    public void InitCustomAmount(World world, ResourceID resourceId, int amount = -1)
    {
        SetResource(resourceId);
        AmountLabel.gameObject.SetActive(amount >= 0);
        if (amount >= 0)
        {
            UpdateAmount(amount.ToString());
        }
        UpdateCustomAmount(false);
    }

    public void InitCarryResource(World world, ResourceID resourceId)
    {
        SetResource(resourceId);
        AmountLabel.gameObject.SetActive(true);
        UpdateCustomAmount(false);
    }

    public void InitFromGlobalResource(World world, ResourceID resourceId)
    {
        SetResource(resourceId);
        AmountLabel.gameObject.SetActive(true);
        _shownAmount = int.MinValue;
        UpdateUiGlobal(world);
    }

    public void UpdateAmount(string amount)
    {
        AmountLabel.text = amount;
    }

    /// <summary>
    /// Marks the amount as not enough, e.g. a cost the stock cannot pay.
    /// </summary>
    public void UpdateCustomAmount(bool missing)
    {
        AmountLabel.color = missing ? MissingAmountColor : DefaultAmountColor;
    }

    public void UpdateFill(int required, int current)
    {
        if (Fill == null)
        {
            return;
        }
        Fill.fillAmount = required > 0 ? Mathf.Clamp01((float) current / required) : 1;
    }

    public void UpdateUiWorker(World world, Worker worker)
    {
        UpdateAmount(worker.CarryAmount.ToString());
    }

    /// <summary>
    /// The colony-wide stock; the label is rewritten only when the amount changes.
    /// </summary>
    public void UpdateUiGlobal(World world)
    {
        int amount = ResourceSystem.GetAvailableResourceAmount(world, ResourceId);
        if (amount != _shownAmount)
        {
            _shownAmount = amount;
            UpdateAmount(amount.ToString());
        }
    }
}
