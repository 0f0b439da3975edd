using System.IO;
using UnityEngine;

/// <summary>
/// Where the creature walks (World.BiomeTrack): the current biome and biome event, the light
/// blended for it, and the creature food an event offers (ConsumedResource of it eaten so far).
/// BiomeSystem keeps it up to date.
/// </summary>
public class BiomeTrack
{
    public BiomeSetting CurrentBiome;
    public BiomeEventSetting CurrentBiomeEvent;
    public bool EventInitialised;
    public BiomeLightData CurrentLightData;
    public float ConsumedResource;
    public bool ResourceConsumed;
    public bool ResourceInEffect;

    /// <summary>
    /// A new world starts in the biome BiomeSystem reports for the start position, lit like the
    /// scene.
    /// </summary>
    public void Init(World world)
    {
        CurrentBiome = BiomeSystem.GetCurrentBiome(world);
        CurrentBiomeEvent = null;
        EventInitialised = false;
        ConsumedResource = 0f;
        ResourceConsumed = false;
        ResourceInEffect = false;

        var light = Game.SceneReferences.PrimaryLight;
        CurrentLightData = new BiomeLightData
        {
            PrimaryLightColor = Color.white,
            LightIntensity = light != null ? light.intensity : 1f,
            LightRotation = light != null ? light.transform.rotation : Quaternion.identity,
            AmbientColor = RenderSettings.ambientLight,
            SkyColor = RenderSettings.ambientLight,
            FogColor = RenderSettings.ambientLight,
            FogStartDistance = RenderSettings.fogStartDistance,
            FogEndDistance = RenderSettings.fogEndDistance,
        };
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(CurrentBiome != null && CurrentBiome.PersistentGUID != null ? CurrentBiome.PersistentGUID : string.Empty);
        writer.Write(CurrentBiomeEvent != null ? CurrentBiomeEvent.ID : (short) -1);
        writer.Write(EventInitialised);
        writer.Write(ConsumedResource);
        writer.Write(ResourceConsumed);
        writer.Write(ResourceInEffect);
    }

    /// <summary>
    /// The biome itself is found again by BiomeSystem from the world map; the saved GUID is kept
    /// for it in BiomeGuid.
    /// </summary>
    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        BiomeGuid = reader.ReadString();
        CurrentBiomeEvent = indexLookup.BiomeEventSettings.GetSetting(reader.ReadInt16());
        EventInitialised = reader.ReadBoolean();
        ConsumedResource = reader.ReadSingle();
        ResourceConsumed = reader.ReadBoolean();
        ResourceInEffect = reader.ReadBoolean();
    }

    /// <summary>PersistentGUID of the biome a loaded world was in.</summary>
    public string BiomeGuid;
}
