using System;
using UnityEngine;

/// <summary>
/// The look of a biome's tile under the creature.
/// </summary>
[Serializable]
public class BiomeTileSetting
{
    public GameObject Prefab;
    public Color StompParticleColor = Color.white;
}

/// <summary>
/// A region of the world the creature walks through: its climate, the poison in air and ground,
/// how much it makes the creature sneeze and the look of its tile.
/// </summary>
[CreateAssetMenu(fileName = "Biome", menuName = "World Map/Biome")]
public class BiomeSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;

    public TemperatureType Temperature = TemperatureType.Normal;
    public HumidityType Humidity;
    public PoisonType PoisonAmountAir;
    public PoisonType PoisonAmountGround;
    public float SneezinessPerSecond;

    public BiomeTileSetting BiomeTile = new BiomeTileSetting();

    /// <summary>The music and the environment loop the music player plays while the creature is in the biome.</summary>
    public MusicSetting Music;
    public MusicSetting EnvironmentLoop;
}
