/*
 * Game-wide enums for needs, plants, popups, priorities, rendering, research, resources, slots,
 * sprite conditions, tasks, temperature and work. Several are Flags enums meant to be combined,
 * and several use byte or ushort storage. The sprite-condition type, mask and offset enums
 * describe one unsigned integer, split into bit fields.
 */
using System;

public enum NeedType
{
    FoodQuality,
    FoodVariety,
    HousingQuality,
    /// <summary>
    /// LASTENTRY equals 3, the number of needs declared before it.
    /// </summary>
    LASTENTRY
}

public enum PlantConditionType
{
    Ideal,
    Acceptable,
    Deadly
}

[Flags]
public enum PlantFilterType : ushort
{
    None = 0,
    Tree = 1,
    Stone = 2,
    Crop = 4,
    Poison = 8,
    /// <summary>
    /// Uninitialized is another name for None, so both are 0 and a stored 0 cannot tell them apart.
    /// </summary>
    Uninitialized = None
}

/// <summary>
/// Each member is a single bit, so a plant can have several functions at once. The names after
/// Infector that repeat a value are the other names the code uses for the same function.
/// </summary>
[Flags]
public enum PlantFunction : ushort
{
    None = 0,
    LifeCycle = 1,
    Collectable = 2,
    Reproducible = 4,
    Plantable = 32,
    MiningSpot = 64,
    Infectable = 128,
    Infector = 256,
    /// <summary>
    /// Tool (8) and ExcludeGrowth (16) are declared after higher bits but fill the gaps between 4
    /// and 32.
    /// </summary>
    Tool = 8,
    ExcludeGrowth = 16,
    Tree = 512,
    BorderPlant = 1024,
    FoodPlant = 2048,
    Growing = LifeCycle,
    Collection = Collectable,
    Harvested = Collectable,
    ResourceOutput = Collectable,
    Mining = MiningSpot
}

public enum PoisonType
{
    None,
    Low,
    Medium,
    High,
    VeryHigh
}

/// <summary>
/// The eight options use all eight bits of the byte and there is no zero member, so
/// default(PopUpWindowOption) is 0 with no named value.
/// </summary>
[Flags]
public enum PopUpWindowOption : byte
{
    Parent = 1,
    Stackable = 2,
    AutoPause = 4,
    AutoCloseOther = 8,
    AllClosed = 16,
    Unclosable = 32,
    LockAllKeys = 64,
    KeepInteractionMode = 128
}

public enum Priority : byte
{
    Disabled,
    Manual,
    No,
    Low,
    Medium,
    High
}

[Flags]
public enum RenderOptions
{
    Default = 0,
    Flat = 1,
    Selectable = 2,
    Outline = 4,
    IgnoreScale = 8
}

public enum ResearchCategory
{
    None,
    Village,
    Resources,
    Onbu
}

[Serializable]
[Flags]
public enum ResearchLineState
{
    None = 0,
    Researched = 1,
    Locked = 2,
    Unlocked = 4,
    /// <summary>
    /// All is 7, with every state bit set.
    /// </summary>
    All = Researched | Locked | Unlocked
}

[Flags]
public enum ResourceFunction
{
    None = 0,
    Group = 1
}

public enum ResourceType
{
    Resource,
    ResourceGroup
}

[Flags]
public enum SlotType : byte
{
    None = 0,
    Input = 1,
    Output = 2,
    InputOutput = Input | Output
}

[Flags]
public enum SpriteConditionFieldOccupantState
{
    MaterialGather = 1,
    Construction = 2,
    Complete = 4,
    Deconstruction = 8,
    Destroyed = 16,
    CleanConstructionSite = 32,
    Damaged = 64
}

/// <summary>
/// Each mask covers the bits that begin at the matching SpriteConditionOffset, and no two masks
/// overlap. Field is 0x38, bits 3 to 5, which gives values 0 to 7 after shifting by 3. State is
/// 0x3F80, seven bits from bit 7; Custom is eight bits from bit 14; Damaged is the single bit 22.
/// </summary>
public enum SpriteConditionMask : uint
{
    Variant = 0x7,
    Field = 0x38,
    Worker = 0x40,
    State = 0x3F80,
    Custom = 0x3FC000,
    Damaged = 0x400000
}

public enum SpriteConditionOffset : uint
{
    Variant = 0,
    Field = 3,
    Worker = 6,
    State = 7,
    Custom = 14,
    Damaged = 22
}

[Flags]
public enum SpriteConditionType : uint
{
    None = 0,
    Variant = 1,
    Field = 2,
    Worker = 4,
    State = 8,
    Custom = 16,
    Damaged = 32
}

public enum SubTaskType : byte
{
    None,
    Move,
    GrabResource,
    PlaceResource,
    DiscardResource,
    Work,
    SpawnOccupant,
    Wait,
    StartEmployment,
    EndEmployment,
    Eat,
    Heal,
    GatherResource,
    SpawnResourceStack,
    DeleteOccupant,
    CollectPlant,
    WaitForFollowupTask,
    Recharge
}

public enum TemperatureType
{
    Freezing,
    Cold,
    Normal,
    Hot,
    Torrid
}

public enum WorkType : byte
{
    None,
    Construction,
    Production,
    Deconstruction,
    Plantation,
    Growth,
    Reproduction,
    Scavenging,
    Decomposition,
    Standby,
    Research,
    Sprout,
    Collect,
    AnimalMission,
    Mining,
    PestControl,
    Infection,
    Repairing,
    ConstructionLifting
}

public enum WorkUpdateType : byte
{
    Time,
    Heartbeat,
    Poop
}

public enum WorkerJobType : byte
{
    General,
    Construction,
    Transport,
    Harvest
}
