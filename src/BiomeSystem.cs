using UnityEngine;

/// <summary>
/// The biome and biome event under the creature (from the world map section it walks through),
/// and the climate it gives the village: temperature and air poison, both moved by active status
/// effects.
/// </summary>
public static class BiomeSystem
{
    public static void Update(World world)
    {
        BiomeTrack track = world.BiomeTrack;
        track.CurrentBiome = GetCurrentBiome(world);
        // The music player keeps a biome's music playing and fades over when the biome changes; once
        // an ending began, the end music plays while it lasts.
        if (track.CurrentBiome != null && Game.SceneReferences != null && Game.SceneReferences.MusicPlayer != null)
        {
            GameEndPanel gameEnd = Game.SceneReferences.UIRoot != null ? Game.SceneReferences.UIRoot.GameEndPanel : null;
            if (world.ShowGameEndScreen && gameEnd != null && gameEnd.PlayMusic(world))
            {
                Game.SceneReferences.MusicPlayer.PlayMusic(gameEnd.EndMusic);
            }
            else
            {
                Game.SceneReferences.MusicPlayer.PlayBiomeMusic(track.CurrentBiome.Music, track.CurrentBiome.EnvironmentLoop);
            }
        }

        MapTile tile = world.WorldMap.CurrentTile;
        BiomeEventSetting sectionEvent = tile != null && tile.Section != null ? tile.Section.Event : null;
        if (sectionEvent != track.CurrentBiomeEvent)
        {
            // Entering a new event (or leaving one) starts its supplies afresh.
            track.CurrentBiomeEvent = sectionEvent;
            track.EventInitialised = false;
            track.ConsumedResource = 0f;
            track.ResourceConsumed = false;
            track.ResourceInEffect = false;
        }
        if (track.CurrentBiomeEvent != null && !track.EventInitialised && WorldMapSystem.IsOnbuInsideEvent(world, tile))
        {
            track.EventInitialised = true;
            GlobalEventSystem.ScheduleEvent(world, track.CurrentBiomeEvent);
        }
    }

    /// <summary>
    /// The biome of the current world map section; before the route exists (a new world) it is
    /// built first, and a loaded world finds its saved biome again by GUID.
    /// </summary>
    public static BiomeSetting GetCurrentBiome(World world)
    {
        WorldMap map = world.WorldMap;
        if (map.CurrentSection == null || map.CurrentTile == null)
        {
            WorldMapSystem.UpdateRoute(world);
        }
        if (map.CurrentSection != null && map.CurrentSection.Biome != null)
        {
            return map.CurrentSection.Biome;
        }
        if (world.BiomeTrack.CurrentBiome != null)
        {
            return world.BiomeTrack.CurrentBiome;
        }
        BiomeSpawnSettings spawn = world.DifficultyMode != null ? world.DifficultyMode.SpawnSettings : null;
        if (spawn == null || spawn.Biomes == null || spawn.Biomes.Length == 0)
        {
            return null;
        }
        BiomeSetting saved = System.Array.Find(spawn.Biomes, b => b != null && b.PersistentGUID == world.BiomeTrack.BiomeGuid);
        return saved != null ? saved : spawn.Biomes[0];
    }

    /// <summary>
    /// ID of the biome event the creature is in, -1 for none.
    /// </summary>
    public static short GetCurrentBiomeEventId(World world)
    {
        return world.BiomeTrack.CurrentBiomeEvent != null ? world.BiomeTrack.CurrentBiomeEvent.ID : (short)-1;
    }

    /// <summary>
    /// The biome's temperature; a status effect that sets one wins, otherwise their changes add
    /// up. Clamped to the five steps, e.g. Normal with +1 and +3 gives Torrid.
    /// </summary>
    public static TemperatureType GetBiomeTemperature(World world)
    {
        BiomeSetting biome = GetCurrentBiome(world);
        int temperature = biome != null ? (int)biome.Temperature : (int)TemperatureType.Normal;
        int change = 0;
        foreach (StatusEffect effect in world.StatusEffects.ActiveEffects)
        {
            StatusEffectSetting.ChangeTemperatureSetting setting = effect.Setting.ChangeTemperature;
            if (!setting.Enabled)
            {
                continue;
            }
            if (setting.Set)
            {
                return setting.FixedTemperature;
            }
            change += setting.TemperatureChange;
        }
        return (TemperatureType)Mathf.Clamp(temperature + change, (int)TemperatureType.Freezing, (int)TemperatureType.Torrid);
    }

    /// <summary>
    /// The poison in the air of the biome, set or shifted by status effects like the temperature.
    /// </summary>
    public static PoisonType GetPoisonAmount(World world)
    {
        BiomeSetting biome = GetCurrentBiome(world);
        int poison = biome != null ? (int)biome.PoisonAmountAir : (int)PoisonType.None;
        int change = 0;
        foreach (StatusEffect effect in world.StatusEffects.ActiveEffects)
        {
            StatusEffectSetting.PoisonChangeSetting setting = effect.Setting.ChangePoison;
            if (!setting.Enabled)
            {
                continue;
            }
            if (setting.Set)
            {
                return setting.FixedPoison;
            }
            change += setting.PoisonChange;
        }
        return (PoisonType)Mathf.Clamp(poison + change, (int)PoisonType.None, (int)PoisonType.VeryHigh);
    }

    /// <summary>
    /// The poison the creature takes in during one heartbeat: the environment's gain per second
    /// for that poison level times the seconds a beat lasts (60 / beats per minute).
    /// </summary>
    public static float ConvertToAnimalPoisonGain(World world, PoisonType poison)
    {
        float[] gains = Game.Settings.Environment.PoisonGainPerSecond;
        if (gains == null || (int)poison >= gains.Length)
        {
            return 0f;
        }
        float bpm = world.Animal.Stats[AnimalSystem.Heartbeat];
        float secondsPerBeat = bpm > 0f ? 60f / bpm : 1f;
        return gains[(int)poison] * secondsPerBeat;
    }
}
