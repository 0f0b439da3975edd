/// <summary>
/// Called for one resource slot of a cell (see ResourceSystem.ForeachResources).
/// </summary>
public unsafe delegate void ResourceSlotAction(World world, ResourceSlot* slot);

/// <summary>
/// Access to the resource slots of the cells (one per resource and cell), the village totals,
/// and the search for the nearest stock or storage that the job system plans transports with.
/// </summary>
public static unsafe class ResourceSystem
{
    public static ResourceSlot* GetResourceSlot(World world, GridPosition position, ResourceID resource)
    {
        return world.ResourceSlot(resource, position);
    }

    /// <summary>
    /// Defines the cell's slot of the resource (type, priority, capacity, starting amount).
    /// </summary>
    public static void AddResourceSlot(World world, GridPosition position, ResourceID resource, SlotType type, Priority priority, int capacity, int amount)
    {
        ResourceSlot* slot = world.ResourceSlot(resource, position);
        slot->ResourceID = resource;
        slot->Position = position;
        slot->ChangeProperties(world, type, priority, capacity, amount);
    }

    /// <summary>
    /// Removes every slot of the cell, with its stock and reservations.
    /// </summary>
    public static void ClearResourceSlots(World world, GridPosition position)
    {
        for (int i = 0; i < world.ResourceSlots.Length; i++)
        {
            ResourceSlot* slot = world.ResourceSlot(new ResourceID(i), position);
            if (slot->Type != SlotType.None || slot->Amount != 0 || slot->Capacity != 0)
            {
                slot->Clear(world);
            }
        }
    }

    /// <summary>
    /// Runs the action for every slot of the cell that is in use (defined or holding stock).
    /// </summary>
    public static void ForeachResources(World world, GridPosition position, ResourceSlotAction action)
    {
        for (int i = 0; i < world.ResourceSlots.Length; i++)
        {
            ResourceSlot* slot = world.ResourceSlot(new ResourceID(i), position);
            if (slot->Type != SlotType.None || slot->Amount > 0)
            {
                action(world, slot);
            }
        }
    }

    /// <summary>
    /// Stock of the resource that transports may take anywhere in the village (not reserved).
    /// </summary>
    public static int GetAvailableResourceAmount(World world, ResourceID resource)
    {
        if (world.GlobalResources == null || resource.ID >= world.GlobalResources.Length)
        {
            return 0;
        }
        return world.GlobalResources[resource.ID].FreeResourceAmount;
    }

    /// <summary>
    /// The available amount summed over all resources of the group (e.g. all food).
    /// </summary>
    public static int GetAvailableResourceGroupAmount(World world, short groupId)
    {
        int amount = 0;
        ResourceSetting[] resources = Game.Settings.Resources;
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i] != null && resources[i].IsInGroup(groupId))
            {
                amount += GetAvailableResourceAmount(world, new ResourceID(i));
            }
        }
        return amount;
    }

    /// <summary>
    /// The nearest slot (by its cell) that offers the resource for pickup, other than the
    /// destination's own. A storage is not supplied from another storage, only from production
    /// outputs and stacks. With forEating, destination is where the eater stands, and every slot
    /// that offers the food counts, its own cell's and those that hold food only for eating too.
    /// </summary>
    public static bool FindNearestResources(World world, GridPosition destination, ResourceID resource, out ResourceSlot* slot, out GridPosition slotPosition, bool forEating = false)
    {
        bool destinationIsStorage = false;
        if (!forEating && world.InBounds(destination))
        {
            ResourceSlot* destinationSlot = world.ResourceSlot(resource, destination);
            destinationIsStorage = destinationSlot->Input && destinationSlot->Output;
        }

        slot = null;
        slotPosition = default;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < world.FieldOccupants.Count; i++)
        {
            FieldOccupant occupant = world.FieldOccupants.GetByIndex(i);
            GridPosition position = occupant.Position;
            if ((position == destination && !forEating) || !world.InBounds(position) || occupant.State == FieldOccupantState.Delete)
            {
                continue;
            }
            ResourceSlot* candidate = world.ResourceSlot(resource, position);
            int offered = forEating && candidate->Output ? candidate->FreeResourceAmount : candidate->BucketResourceAmount;
            if (offered <= 0 || candidate->ResourceID != resource)
            {
                continue;
            }
            if (destinationIsStorage && candidate->Input)
            {
                continue;
            }
            float distance = Distance(destination, position);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                slot = candidate;
                slotPosition = position;
            }
        }
        return slot != null;
    }

    /// <summary>
    /// The nearest storage slot (takes and offers the resource) with free space, other than the
    /// source's own.
    /// </summary>
    public static bool FindNearestResourceStorage(World world, GridPosition source, ResourceID resource, out ResourceSlot* slot, out GridPosition slotPosition)
    {
        slot = null;
        slotPosition = default;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < world.FieldOccupants.Count; i++)
        {
            FieldOccupant occupant = world.FieldOccupants.GetByIndex(i);
            GridPosition position = occupant.Position;
            if (position == source || !world.InBounds(position) || occupant.State == FieldOccupantState.Delete)
            {
                continue;
            }
            ResourceSlot* candidate = world.ResourceSlot(resource, position);
            if (!candidate->Input || !candidate->Output || candidate->DisableForStorage || candidate->BucketStorageAmount <= 0
                || candidate->ResourceID != resource)
            {
                continue;
            }
            float distance = Distance(source, position);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                slot = candidate;
                slotPosition = position;
            }
        }
        return slot != null;
    }

    private static float Distance(GridPosition a, GridPosition b)
    {
        return (a.ToVector2 - b.ToVector2).magnitude;
    }
}
