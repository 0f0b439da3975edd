/// <summary>
/// Problem shown over an occupant; IconSettings.ErrorIcons is indexed by it.
/// </summary>
public enum ErrorMessage : byte
{
    None,
    LowProductivity,
    NoPlantGrowth,
    NoResourceAvailable,
    StorageFull
}
