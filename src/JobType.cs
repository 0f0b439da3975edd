/// <summary>
/// Kind of job the job system hands to a free worker.
/// </summary>
public enum JobType : byte
{
    None,
    Employment,
    Contract,
    PlantCollection,
    CollectPlantFromConstructionSite,
    FetchResource,
    FetchConstructionResource,
    EmptyOutputSlots,
    StoreResourceStacks,
    MoveStacksFromConstructionSite
}
