/// <summary>
/// The rarely-read part of an occupant: work, production, missions, slots and flags. Lives in
/// native memory at the same index as its FieldOccupant_Hot; settings are kept as indices.
/// </summary>
public struct FieldOccupant_Cold
{
    public byte Priority;
    public Work Work;
    public double LastUpdate;
    public double LastStateChangeTime;
    public double LastHornBlow;

    public bool MarkedForCollection;
    public bool CollectionJobTaken;
    public bool WasDamaged;
    public bool WasDisabled;
    public bool Constructed;
    public bool ConstructionCanceled;
    public bool HasPlot;
    public bool PlantationEnabled;
    public bool CollectionEnabled;
    public bool GatheringEnabled;
    public bool MiningEnabled;
    public bool ServiceEnabled;
    public bool ToolUsageEnabled;
    /// <summary>What is left of the tool in use (1 new, 0 worn out); see FieldOccupantUtil.UseTool.</summary>
    public float ToolWear;
    public bool HasParticleEffects;
    public bool ParticleSystemSpawned;
    public bool SoundEffectSpawned;
    public bool FoodThrowInitiated;

    public byte Production_ProductionIndex;
    public byte Plantation_SeedIndex;
    public int CurrentProductionReservationVersion;

    public float PreviousWorkRequired;
    public float PreviousWorkTotal;
    public float PreviousWorkPercentage;
    public float GrowthModifier;
    public int PeerAmount;

    public short ScavengingMissionId;
    public int ScavengingMissionSeed;
    public short AnimalMissionId;

    public Housing Housing;
    public byte TargetWorkerCount;
    public WorkerJobType WorkerJobType;
    public sbyte ClimateControlTemperature;
    public sbyte PreviousClimateControlTemperature;

    public ResourceID StackedResource;
    public int InitialResourceStackAmount;
    public Priority ResourceStackPriority;

    public ErrorMessage UpdateError;
    public byte ErrorCount;
    public ErrorMessageBuffer ErrorMessages;

    /// <summary>Workers employed here (residents for housing are kept on the worker).</summary>
    public byte WorkerCount;
    public WorkerIDBuffer Workers;
}
