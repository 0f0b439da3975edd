using UnityEngine;

/// <summary>
/// The stock of one resource on one cell (World.ResourceSlots[resource][field index]). An input
/// slot takes deliveries up to Capacity, an output slot offers its stock to transports.
/// Reservations hold back stock (ReservedResources) or space (ReservedStorage) for a pending
/// pickup, delivery or production; Version changes whenever the slot is redefined, which voids
/// reservations made before. Every change is passed on to World.GlobalResources.
/// </summary>
public unsafe struct ResourceSlot
{
    /// <summary>Base amount a worker carries, scaled by its WorkerSetting.CarryMultiplier.</summary>
    public const int BaseCarryAmount = 5;

    public ResourceID ResourceID;
    public GridPosition Position;
    public SlotType Type;
    public Priority Priority;
    public int Capacity;
    public int Amount;
    public int ReservedResources;
    public int ReservedStorage;
    public int Version;
    public bool OutputToEatOnly;
    public bool DisableForStorage;

    public bool Input => (Type & SlotType.Input) != 0;
    public bool Output => (Type & SlotType.Output) != 0;

    public int FreeResourceAmount => Mathf.Max(0, Amount - ReservedResources);
    public int FreeStorageAmount => Mathf.Max(0, Capacity - Amount - ReservedStorage);
    public int FutureAmount => Amount + ReservedStorage - ReservedResources;

    /// <summary>What transports may take out of this slot (nothing at Manual priority: only its owner's workers take from it).</summary>
    public int BucketResourceAmount => Output && !OutputToEatOnly && Priority != Priority.Manual ? FreeResourceAmount : 0;
    /// <summary>What transports may bring into this slot.</summary>
    public int BucketStorageAmount => Input && Priority > Priority.Disabled ? FreeStorageAmount : 0;

    public int CarryAmount(Worker worker)
    {
        var multiplier = worker != null && worker.Setting != null ? worker.Setting.CarryMultiplier : 1f;
        return Mathf.Max(1, Mathf.RoundToInt(BaseCarryAmount * multiplier));
    }

    #region Definition

    /// <summary>
    /// Redefines the slot; pending reservations are dropped and the version moves on.
    /// </summary>
    public void ChangeProperties(World world, SlotType type, Priority priority, int capacity, int amount)
    {
        var before = this;
        Type = type;
        Priority = priority;
        Capacity = capacity;
        Amount = Mathf.Max(0, amount);
        ReservedResources = 0;
        ReservedStorage = 0;
        Version++;
        Apply(world, before);
    }

    /// <summary>
    /// Changes what the slot is for, keeping its stock, capacity and reservations.
    /// </summary>
    public void ChangeProperties(World world, SlotType type, Priority priority)
    {
        var before = this;
        Type = type;
        Priority = priority;
        Apply(world, before);
    }

    public void Clear(World world)
    {
        var before = this;
        Type = SlotType.None;
        Priority = Priority.No;
        Capacity = 0;
        Amount = 0;
        ReservedResources = 0;
        ReservedStorage = 0;
        OutputToEatOnly = false;
        DisableForStorage = false;
        Version++;
        Apply(world, before);
    }

    /// <summary>
    /// Keeps the stock but only offers it for pickup (e.g. a removed storage still holding goods).
    /// </summary>
    public void ChangeToOutput(World world, Priority priority)
    {
        var before = this;
        Type = SlotType.Output;
        Priority = priority;
        Capacity = Mathf.Max(Amount, ReservedResources);
        ReservedStorage = 0;
        Apply(world, before);
    }

    public void SetPriority(World world, Priority priority)
    {
        var before = this;
        Priority = priority;
        Apply(world, before);
    }

    #endregion

    #region Reservations

    public bool ReserveResources(World world, FieldOccupantID reserver, int amount)
    {
        if (amount <= 0 || FreeResourceAmount < amount)
            return false;
        var before = this;
        ReservedResources += amount;
        Apply(world, before);
        return true;
    }

    public bool ReserveStorage(World world, FieldOccupantID reserver, int amount)
    {
        if (amount <= 0 || FreeStorageAmount < amount)
            return false;
        var before = this;
        ReservedStorage += amount;
        Apply(world, before);
        return true;
    }

    /// <summary>Gives back reserved stock without taking it.</summary>
    public bool TryRemoveResourceReservation(World world, FieldOccupantID reserver, int amount, int version)
    {
        if (version != Version)
            return false;
        var before = this;
        ReservedResources = Mathf.Max(0, ReservedResources - amount);
        Apply(world, before);
        return true;
    }

    /// <summary>Gives back reserved space without filling it.</summary>
    public bool TryRemoveStorageReservation(World world, FieldOccupantID reserver, int amount, int version)
    {
        if (version != Version)
            return false;
        var before = this;
        ReservedStorage = Mathf.Max(0, ReservedStorage - amount);
        Apply(world, before);
        return true;
    }

    /// <summary>Fills reserved space (delivery or production output arrives).</summary>
    public bool TryAddReservedResources(World world, FieldOccupantID reserver, int amount, int version)
    {
        if (version != Version)
            return false;
        var before = this;
        ReservedStorage = Mathf.Max(0, ReservedStorage - amount);
        Amount += amount;
        Apply(world, before);
        MarkDiscovered(world);
        return true;
    }

    /// <summary>Takes reserved stock out (pickup or production input used).</summary>
    public bool TryRemoveReservedResources(World world, FieldOccupantID reserver, int amount, int version)
    {
        if (version != Version || Amount < amount)
            return false;
        var before = this;
        ReservedResources = Mathf.Max(0, ReservedResources - amount);
        Amount -= amount;
        Apply(world, before);
        return true;
    }

    /// <summary>Takes stock that nobody reserved; false (and nothing taken) when not enough.</summary>
    public bool TryRemoveUnreservedResources(World world, int amount)
    {
        if (FreeResourceAmount < amount)
            return false;
        var before = this;
        Amount -= amount;
        Apply(world, before);
        return true;
    }

    /// <summary>Adds stock up to the capacity; returns what fitted.</summary>
    public int AddResources(World world, int amount)
    {
        var added = Mathf.Clamp(Capacity - Amount - ReservedStorage, 0, amount);
        if (added <= 0)
            return 0;
        var before = this;
        Amount += added;
        Apply(world, before);
        MarkDiscovered(world);
        return added;
    }

    #endregion

    private void MarkDiscovered(World world)
    {
        if (world.DiscoveredResources != null && ResourceID.ID < world.DiscoveredResources.Length)
            world.DiscoveredResources[ResourceID.ID].Collected = true;
    }

    /// <summary>
    /// Moves the slot's share of the world totals from its state before a change to its current
    /// state.
    /// </summary>
    private void Apply(World world, ResourceSlot before)
    {
        if (world.GlobalResources == null)
            return;
        ref var global = ref world.GlobalResources[ResourceID.ID];
        global.ResourceAmount += Amount - before.Amount;
        global.StorageAmount += (Input ? Capacity : 0) - (before.Input ? before.Capacity : 0);
        global.FreeResourceAmount += BucketResourceAmount - before.BucketResourceAmount;
        global.FreeStorageAmount += BucketStorageAmount - before.BucketStorageAmount;
    }
}
