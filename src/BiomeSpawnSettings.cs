using System;

/// <summary>
/// What the world map of a difficulty mode is made of: its biomes, the biome events and the
/// scavenging missions of its locations.
/// </summary>
[Serializable]
public class BiomeSpawnSettings
{
    public BiomeSetting[] Biomes = new BiomeSetting[0];
    public BiomeEventSetting[] BiomeEvents = new BiomeEventSetting[0];
    public ScavengingMission[] ScavengingMissions = new ScavengingMission[0];
}
