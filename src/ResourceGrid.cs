using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grid of ResourceBoxes: a list of costs, the yield of a harvested plant, or the resource slots
/// of an occupant (kept up to date in UpdateUi).
/// </summary>
public class ResourceGrid : MonoBehaviour
{
    public ResourceBox ResourceBoxPrefab;

    private readonly List<ResourceBox> _boxes = new List<ResourceBox>();
    private readonly List<int> _requiredAmounts = new List<int>();

    private GridPosition _position;
    private bool _showSlots;

    protected virtual void Clear()
    {
        foreach (var box in _boxes)
        {
            if (box != null)
            {
                Destroy(box.gameObject);
            }
        }
        _boxes.Clear();
        _requiredAmounts.Clear();
        _showSlots = false;
    }

    private ResourceBox AddBox(World world, ResourceID resourceId, int amount)
    {
        var box = Instantiate(ResourceBoxPrefab, transform);
        box.name = Game.Settings.Resources[resourceId.ID].name;
        box.InitCustomAmount(world, resourceId, amount);
        _boxes.Add(box);
        _requiredAmounts.Add(amount);
        return box;
    }

    public void InitFromCost(World world, ResourceAmount[] costs)
    {
        Clear();
        if (costs == null)
        {
            return;
        }

        foreach (var cost in costs)
        {
            AddBox(world, cost.Resource.ResourceID, cost.Amount);
        }
    }

    /// <summary>
    /// A harvested plant lists what collecting it yields (e.g. "2-4"); any other occupant lists
    /// the resources it holds, refreshed by UpdateUi.
    /// </summary>
    public void InitFromOccupant(World world, FieldOccupant occupant, bool isHarvested)
    {
        Clear();
        _position = occupant.Position;

        if (isHarvested && occupant.Settings.Type == OccupantType.Plant)
        {
            foreach (var resource in occupant.Settings.Plant.Collectable.Resources)
            {
                var box = AddBox(world, resource.Resource.ResourceID, resource.Min);
                if (resource.Max > resource.Min)
                {
                    box.UpdateAmount($"{resource.Min}-{resource.Max}");
                }
            }
            return;
        }

        _showSlots = true;
        var resources = Game.Settings.Resources;
        for (var i = 0; i < resources.Length; i++)
        {
            var box = AddBox(world, resources[i].ResourceID, 0);
            box.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows each slot that holds something or, on buildings, each slot the filter picks (e.g.
    /// input slots) as amount/capacity.
    /// </summary>
    public unsafe void UpdateUi(World world, bool isBuilding, Func<ResourceSlot, bool> showCapacity)
    {
        if (!_showSlots)
        {
            return;
        }

        for (var i = 0; i < _boxes.Count; i++)
        {
            var box = _boxes[i];
            var slot = *ResourceSystem.GetResourceSlot(world, _position, box.ResourceId);
            bool withCapacity = isBuilding && showCapacity(slot) && slot.Capacity > 0;
            bool visible = slot.Amount > 0 || withCapacity;
            if (box.gameObject.activeSelf != visible)
            {
                box.gameObject.SetActive(visible);
            }
            if (!visible)
            {
                continue;
            }

            box.UpdateAmount(withCapacity ? $"{slot.Amount}/{slot.Capacity}" : slot.Amount.ToString());
            box.UpdateFill(withCapacity ? slot.Capacity : 1, withCapacity ? slot.Amount : 1);
        }
    }

    public bool IsEmpty()
    {
        foreach (var box in _boxes)
        {
            if (box != null && box.gameObject.activeSelf)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Marks the cost boxes whose resource the colony lacks.
    /// </summary>
    public void UpdateUiResourceAmount(World world, ResourceID[] missingResourceIds)
    {
        foreach (var box in _boxes)
        {
            box.UpdateCustomAmount(Array.IndexOf(missingResourceIds, box.ResourceId) >= 0);
        }
    }

    /// <summary>
    /// Compares each cost with the amount the aggregator holds for its resource.
    /// </summary>
    protected void UpdateUiFromCostComparison(ResourceAggregator currentValues)
    {
        for (var i = 0; i < _boxes.Count; i++)
        {
            int current = 0;
            foreach (var entry in currentValues.Resources)
            {
                if (entry.resourceID == _boxes[i].ResourceId)
                {
                    current += entry.amount;
                }
            }
            _boxes[i].UpdateCustomAmount(current < _requiredAmounts[i]);
            _boxes[i].UpdateFill(_requiredAmounts[i], current);
        }
    }
}
