/// <summary>
/// Fifteen achievement identifiers, numbered 0 to 14 in declaration order, starting at
/// FeedingTrebuchet.
/// </summary>
public enum EAchievement
{
    FeedingTrebuchet,
    FullBodyShave,
    HighHeartRate,
    NoAirWells,
    NoFarms,
    OnbuMonument,
    Parasite,
    PetOnbu,
    ScrictDiet,
    SpaDay,
    SurvivalMonument,
    ToxicBerries,
    VillageMonument,
    Villagers200,
    Villagers500
}
