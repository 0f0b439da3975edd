using UnityEngine;

/// <summary>
/// A scavenging trip to a world map location. Without CustomDuration the trip takes the world
/// map's default duration; either is scaled by the distance. Outcome applies on return.
/// </summary>
[CreateAssetMenu(fileName = "Scavenging Mission", menuName = "World Map/Scavenging Mission")]
public class ScavengingMission : ScriptableObjectGUID
{
    public bool CustomDuration;
    public float Duration;

    public EventConfiguration Outcome;
    /// <summary>The place on the world map the mission goes to (its name, description and model).</summary>
    public WorldMapLocationSetting Location;
}
