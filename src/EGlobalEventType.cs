/// <summary>
/// Five event kinds in one byte, numbered from GlobalEvent (0).
/// </summary>
public enum EGlobalEventType : byte
{
    GlobalEvent,
    BiomeEvent,
    AnimalMission,
    ScavengingMission,
    ScavengingMissionDecisionOutcome
}
