using UnityEngine;

/// <summary>
/// A point of the world map path grid. A tile may hold a scavenging location (MissionId into
/// Game.Settings.ScavengingMissions), which can be scavenged once by a party from a scavenging
/// building.
/// </summary>
public class MapTile
{
    public Vector3 Position;
    public MapSection Section;
    public WorldMapModel Model;

    public int MissionId = -1;
    public int MissionSeed;
    public bool MissionStarted;
    public FieldOccupantID ScavengingBuilding;
    public int TimesVisited;

    public bool HasMission => MissionId >= 0;

    /// <summary>
    /// Sends the party of the given building; nothing happens when the building cannot go.
    /// </summary>
    public bool StartMission(World world, FieldOccupantID building)
    {
        if (!HasMission || MissionStarted || !world.GetFieldOccupant(building, out var occupant))
        {
            return false;
        }

        var mission = Game.Settings.ScavengingMissions[MissionId];
        var position = Model != null ? Model.transform.position : Position;
        var duration = FieldOccupantSystem.CalculateMissionDuration(world, mission, position);
        if (!FieldOccupantSystem.SendWorkersOnScavengingMission(world, occupant, mission, MissionSeed, duration))
        {
            return false;
        }

        MissionStarted = true;
        ScavengingBuilding = building;
        TimesVisited++;
        return true;
    }
}
