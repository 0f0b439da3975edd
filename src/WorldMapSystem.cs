using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The creature's route over the world map: a straight line of sections, SectionLength apart,
/// each with a biome, maybe a biome event and maybe a scavenging location. Sections come from the
/// map seed and their number along the route, so the same seed always gives the same route; a
/// window around the creature (one behind, a few ahead) is kept in WorldMap.MapSections. The
/// distance travelled grows with the creature's speed.
/// </summary>
public static class WorldMapSystem
{
    private const float SectionLength = 100f;
    private const int SectionsAhead = 4;
    /// <summary>Sections of the same biome in a row.</summary>
    private const int BiomeRunLength = 3;

    public static void Update(World world)
    {
        WorldMap map = world.WorldMap;
        if (!world.Time.IsPaused)
        {
            float speed = world.Animal.Stats != null && AnimalSystem.Speed >= 0 && AnimalSystem.Speed < world.Animal.Stats.Length
                ? world.Animal.Stats[AnimalSystem.Speed]
                : 0f;
            map.DistanceTravelled += Mathf.Max(0f, speed) * world.Time.DeltaTime;
        }
        UpdateRoute(world);
        WorldMapView.Update(world);
    }

    /// <summary>
    /// Builds the section window for the travelled distance (also after loading, when the tiles
    /// are missing) and moves the current, previous and next section and tile along.
    /// </summary>
    public static void UpdateRoute(World world)
    {
        WorldMap map = world.WorldMap;
        int current = Mathf.FloorToInt(map.DistanceTravelled / SectionLength);
        map.BiomeProgress = map.DistanceTravelled / SectionLength - current;
        if (map.CurrentTile != null && map.CurrentSection != null && map.CurrentTile.Section == map.CurrentSection
            && Mathf.RoundToInt(map.CurrentTile.Position.x / SectionLength) == current)
        {
            return;
        }

        MapTile previousTile = map.CurrentTile;
        if (map.MapSections == null)
        {
            map.MapSections = new LinkedList<LinkedList<MapSection>>();
        }
        map.MapSections.Clear();
        List<MapTile> tiles = new List<MapTile>();
        for (int index = Mathf.Max(0, current - 1); index <= current + SectionsAhead; index++)
        {
            MapSection section = CreateSection(world, index);
            if (previousTile != null && previousTile.Section != null && index < current)
            {
                section.Visited = true;
            }
            LinkedList<MapSection> column = new LinkedList<MapSection>();
            column.AddLast(section);
            map.MapSections.AddLast(column);
            tiles.Add(CreateTile(world, section, index));
        }

        int offset = Mathf.Max(0, current - 1);
        MapTile currentTile = tiles[current - offset];
        // A scavenging location keeps its state while it stays on the path.
        foreach (MapTile tile in tiles)
        {
            MapTile old = map.CurrentPath != null ? map.CurrentPath.Find(t => t.Position == tile.Position) : null;
            if (old != null)
            {
                tile.MissionStarted = old.MissionStarted;
                tile.ScavengingBuilding = old.ScavengingBuilding;
                tile.TimesVisited = old.TimesVisited;
            }
        }
        currentTile.Section.Visited = true;

        map.PreviousTile = current > 0 ? tiles[current - 1 - offset] : null;
        map.CurrentTile = currentTile;
        map.NextTile = tiles[current + 1 - offset];
        map.PreviousWaypoint = map.PreviousTile;
        map.NextWaypoint = map.NextTile;
        map.PreviousSection = map.PreviousTile != null ? map.PreviousTile.Section : currentTile.Section;
        map.CurrentSection = currentTile.Section;
        map.TargetSection = map.NextTile.Section;
        map.CurrentPath = tiles;
        map.PreviousTilePosition = map.PreviousTile != null ? map.PreviousTile.Position : currentTile.Position;
        map.CurrentTilePosition = currentTile.Position;
        map.NextTilePosition = map.NextTile.Position;
        map.PreviousWaypointPosition = map.PreviousTilePosition;
        map.NextWaypointPosition = map.NextTilePosition;
    }

    private static MapSection CreateSection(World world, int index)
    {
        int seed = SectionSeed(world, index);
        System.Random random = new System.Random(seed);
        BiomeSpawnSettings spawn = world.DifficultyMode != null ? world.DifficultyMode.SpawnSettings : null;
        MapSection section = new MapSection
        {
            IndexX = (byte)(index & 0xFF),
            IndexY = 0,
            Seed = seed,
        };

        if (spawn != null && spawn.Biomes != null && spawn.Biomes.Length > 0)
        {
            // Runs of sections share one biome; the run's biome comes from the run's own seed.
            int run = index / BiomeRunLength;
            System.Random runRandom = new System.Random(SectionSeed(world, -1 - run));
            section.Biome = spawn.Biomes[run == 0 ? 0 : runRandom.Next(spawn.Biomes.Length)];
            section.BiomeGuid = section.Biome != null ? section.Biome.PersistentGUID : null;
        }

        // The first two sections stay calm; later ones get an event about every third time.
        if (index >= 2 && spawn != null && spawn.BiomeEvents != null && spawn.BiomeEvents.Length > 0 && random.Next(3) == 0)
        {
            BiomeEventSetting biomeEvent = spawn.BiomeEvents[random.Next(spawn.BiomeEvents.Length)];
            section.EventIndex = biomeEvent != null ? biomeEvent.ID : (short)-1;
        }
        return section;
    }

    private static MapTile CreateTile(World world, MapSection section, int index)
    {
        MapTile tile = new MapTile
        {
            Position = new Vector3(index * SectionLength, 0f, 0f),
            Section = section,
        };
        BiomeSpawnSettings spawn = world.DifficultyMode != null ? world.DifficultyMode.SpawnSettings : null;
        System.Random random = new System.Random(section.Seed ^ 0x5F3759DF);
        if (index >= 1 && spawn != null && spawn.ScavengingMissions != null && spawn.ScavengingMissions.Length > 0
            && Game.Settings.ScavengingMissions != null && random.Next(3) == 0)
        {
            ScavengingMission mission = spawn.ScavengingMissions[random.Next(spawn.ScavengingMissions.Length)];
            tile.MissionId = mission != null ? System.Array.IndexOf(Game.Settings.ScavengingMissions, mission) : -1;
            tile.MissionSeed = random.Next();
        }
        return tile;
    }

    private static int SectionSeed(World world, int index)
    {
        unchecked
        {
            return world.WorldMap.Seed * 486187739 + index * 16777619;
        }
    }

    /// <summary>
    /// True when the tile is the creature's current tile and its section holds the biome event
    /// the creature is in (BiomeTrack.CurrentBiomeEvent).
    /// </summary>
    public static bool IsOnbuInsideEvent(World world, MapTile tile)
    {
        return tile != null && tile == world.WorldMap.CurrentTile && tile.Section != null && tile.Section.Event != null
               && tile.Section.Event == world.BiomeTrack.CurrentBiomeEvent;
    }

    /// <summary>
    /// The distance for display, e.g. 1234.4 as "1,234 m" (the number in the current culture).
    /// </summary>
    public static string GetDistanceString(float distance)
    {
        string number = Mathf.Max(0f, distance).ToString("N0");
        string text = I2.Loc.LocalizationManager.GetTranslation("MainScene/WorldMap/DistanceTravelled", false);
        if (string.IsNullOrEmpty(text))
        {
            return number + " m";
        }
        I2.Loc.LocalizationManager.ApplyLocalizationParams(ref text, "Distance", number);
        return I2.Loc.LocalizationManager.FixRTL_IfNeeded(text);
    }
}
