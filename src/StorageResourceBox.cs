using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One resource of a storage building: its stock against the capacity, and a button that stops
/// or resumes deliveries of that resource to this storage.
/// </summary>
public class StorageResourceBox : MonoBehaviour
{
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI AmountLabel;
    public Image Fill;
    public ExposedButton DisableButton;

    private ResourceID _resourceId;
    private GridPosition _position;
    private Priority _enabledPriority = Priority.Medium;

    public void Init(World world, ResourceID resourceId, GridPosition position)
    {
        _resourceId = resourceId;
        name = Game.Settings.Resources[resourceId.ID].name;
        _position = position;
        HelperMethods.SetLocalizedString(NameLabel, Game.Settings.Resources[resourceId.ID].Name.ToString());
    }

    public unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        var slot = ResourceSystem.GetResourceSlot(world, _position, _resourceId);

        if (DisableButton.Pressed())
        {
            if (slot->Priority == Priority.Disabled)
            {
                slot->DisableForStorage = false;
                slot->SetPriority(world, _enabledPriority);
            }
            else
            {
                // The priority is remembered so enabling again restores it.
                _enabledPriority = slot->Priority;
                slot->DisableForStorage = true;
                slot->SetPriority(world, Priority.Disabled);
            }
        }

        bool disabled = slot->Priority == Priority.Disabled;
        DisableButton.Toggle(disabled);
        AmountLabel.text = $"{slot->Amount}/{slot->Capacity}";
        Fill.fillAmount = slot->Capacity > 0 ? Mathf.Clamp01((float) slot->Amount / slot->Capacity) : 0;
    }
}
