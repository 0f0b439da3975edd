/// <summary>
/// Tab of the building menu a building is listed in; None is not listed.
/// </summary>
public enum BuildingCategory : byte
{
    None,
    Default,
    Food,
    RawResources,
    RefinedResources
}
