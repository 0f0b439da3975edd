/*
 * Lists one box per resource that the storage building holds with a priority other than None, in
 * resource SortOrder, and feeds each box's disable button to the navigator. Init clears and
 * rebuilds the boxes; UpdateUi only refreshes the existing ones.
 */
using System;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StorageSection : DetailDisplaySectionOccupant
{
    public TextMeshProUGUI Title;
    public StorageResourceBox StorageResourcePrefab;
    public Transform Grid;

    public override unsafe void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);

        Clear();

        // ToArray makes a copy, so sorting does not reorder Game.Settings.Resources.
        var sortedResources = Game.Settings.Resources.ToArray();
        Array.Sort(sortedResources,
            delegate(ResourceSetting i, ResourceSetting o) { return i.SortOrder.CompareTo(o.SortOrder); });

        for (var i = 0; i < sortedResources.Length; i++)
        {
            var resourceSlot = *world.ResourceSlot(sortedResources[i].ResourceID, occupant.Position);
            // A None priority on the slot means the building does not store that resource, so it
            // gets no box.
            if (resourceSlot.Priority == ResourceGroupPriority.None)
            {
                continue;
            }

            var newBox = Instantiate(StorageResourcePrefab, Grid);
            newBox.Init(world, sortedResources[i].ResourceID, occupant.Position);
            // Each box's disable button becomes a navigator child, and Init on the navigator after
            // the loop picks them all up.
            Navigator?.Children.Add(newBox.DisableButton);
        }

        Navigator?.Init();
    }

    /// <summary>
    /// Clearing the navigator's children along with the boxes keeps it from referring to removed
    /// buttons.
    /// </summary>
    void Clear()
    {
        var oldBoxes = Grid.GetComponentsInChildren<StorageResourceBox>(true);
        foreach (var box in oldBoxes)
        {
            Destroy(box.gameObject);
        }

        if (Navigator != null)
        {
            Navigator.Children.Clear();
            Navigator.Init();
        }
    }

    /// <summary>
    /// Disabled storage is left to ResourceSection, which accepts exactly that case.
    /// </summary>
    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building)
        {
            if (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Damaged)
            {
                if (occupant.HasFunction(BuildingFunction.Storage))
                {
                    if (occupant.Disabled)
                    {
                        return false;
                    }

                    return true;
                }
            }
        }

        return false;
    }

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        HelperMethods.SetLocalizedString(Title, LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Inventory"));

        // Searches the whole section, not only Grid, and includes inactive boxes.
        var boxes = GetComponentsInChildren<StorageResourceBox>(true);
        foreach (var box in boxes)
        {
            box.UpdateUi(world, occupant);
        }
        
        Navigator?.UpdateUI();
    }
}
