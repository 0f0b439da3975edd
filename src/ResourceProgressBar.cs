using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// How much of one construction resource has been delivered to a site: reads the site's slot,
/// or in manual mode shows an amount the caller gives against a fixed requirement.
/// </summary>
public class ResourceProgressBar : MonoBehaviour
{
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI AmountLabel;
    public Image Fill;

    private ResourceID _resourceId;
    private GridPosition _position;
    private int _requiredAmount;

    private void SetResource(ushort resourceId, GridPosition position)
    {
        _resourceId = new ResourceID(resourceId);
        _position = position;
        HelperMethods.SetLocalizedString(NameLabel, Game.Settings.Resources[resourceId].Name.ToString());
    }

    public void Init(World world, ushort resourceId, GridPosition position)
    {
        SetResource(resourceId, position);
        _requiredAmount = -1;
        UpdateProgress(world);
    }

    public void InitManual(World world, ushort resourceId, GridPosition position, int requiredAmount)
    {
        SetResource(resourceId, position);
        _requiredAmount = requiredAmount;
        UpdateProgressManual(world, 0);
    }

    /// <summary>
    /// The slot's capacity is the amount the site still needs in total.
    /// </summary>
    public unsafe void UpdateProgress(World world)
    {
        var slot = ResourceSystem.GetResourceSlot(world, _position, _resourceId);
        int amount = slot->Amount;
        int required = _requiredAmount >= 0 ? _requiredAmount : slot->Capacity;
        Show(amount, required);
    }

    public void UpdateProgressManual(World world, int amount)
    {
        Show(amount, _requiredAmount);
    }

    private void Show(int amount, int required)
    {
        AmountLabel.text = $"{amount}/{required}";
        Fill.fillAmount = required > 0 ? Mathf.Clamp01((float) amount / required) : 1;
    }
}
