using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The creature's route over the world map: a line of sections, SectionLength apart, that forks at
/// every point (a crossroad) into a top and a bottom branch, one lane to the side. Each section has
/// a biome, maybe a biome event and maybe a scavenging location; sections come from the map seed,
/// their number along the route and their lane, so the same seed and the same choices always give
/// the same route; a window around the creature (one behind, a few ahead) is kept in
/// WorldMap.MapSections. The
/// distance travelled grows with the creature's speed.
/// </summary>
public static class WorldMapSystem
{
    private const float SectionLength = 100f;
    private const int SectionsAhead = 4;
    /// <summary>Sections of the same biome in a row.</summary>
    private const int BiomeRunLength = 3;
    /// <summary>Sideways distance between two lanes of the route.</summary>
    private const float BranchOffset = 25f;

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
    /// Every point of the route is a crossroad: the way on from it forks into a top branch (one lane
    /// up) and a bottom branch (one lane down), both generated from the map seed. The way taken at
    /// the next crossroad (NextWaypoint) is the one chosen there (IsFuturePathSelected /
    /// IsTopPathSelected), else the creature's own pick; the choice is used and cleared when the
    /// creature passes the crossroad. GlobalMapPositionX is the last crossroad passed,
    /// GlobalMapPositionY its lane, and CurrentPathIndex holds the last two ways taken (bit 0 the
    /// way on from the last crossroad, bit 1 the one before it; set for top).
    /// </summary>
    public static void UpdateRoute(World world)
    {
        WorldMap map = world.WorldMap;
        int current = Mathf.FloorToInt(map.DistanceTravelled / SectionLength);
        map.BiomeProgress = map.DistanceTravelled / SectionLength - current;
        while (map.GlobalMapPositionX < current)
        {
            // Passing the next crossroad takes the way chosen there and clears the choice.
            int lane = map.GlobalMapPositionY + Turn((map.CurrentPathIndex & 1) != 0);
            bool top = WayOn(world, map.GlobalMapPositionX + 1, lane);
            map.IsFuturePathSelected = false;
            map.IsTopPathSelected = false;
            map.GlobalMapPositionX++;
            map.GlobalMapPositionY = lane;
            map.CurrentPathIndex = ((map.CurrentPathIndex << 1) | (top ? 1 : 0)) & 3;
        }

        int[] lanes = new int[SectionsAhead + 2];
        int first = Mathf.Max(0, current - 1);
        for (int index = first; index <= current + SectionsAhead; index++)
        {
            int lane;
            if (index == current - 1)
            {
                lane = map.GlobalMapPositionY - Turn((map.CurrentPathIndex & 2) != 0);
            }
            else if (index == current)
            {
                lane = map.GlobalMapPositionY;
            }
            else if (index == current + 1)
            {
                lane = map.GlobalMapPositionY + Turn((map.CurrentPathIndex & 1) != 0);
            }
            else
            {
                int before = lanes[index - 1 - first];
                lane = before + Turn(WayOn(world, index - 1, before));
            }
            lanes[index - first] = lane;
        }
        map.PlayerPosition = new Vector3(map.DistanceTravelled, 0f,
            Mathf.Lerp(lanes[current - first], lanes[current + 1 - first], map.BiomeProgress) * BranchOffset);

        if (map.CurrentTile != null && map.CurrentSection != null && map.CurrentTile.Section == map.CurrentSection
            && Mathf.RoundToInt(map.CurrentTile.Position.x / SectionLength) == current
            && map.CurrentPath != null && map.CurrentPath.Count > current + 2 - first
            && Mathf.RoundToInt(map.CurrentPath[current + 2 - first].Position.z / BranchOffset) == lanes[current + 2 - first])
        {
            return;
        }

        MapTile previousTile = map.CurrentTile;
        if (map.MapSections == null)
        {
            map.MapSections = new LinkedList<LinkedList<MapSection>>();
        }
        map.MapSections.Clear();
        // A new choice at the same crossroad keeps the points (and their models on the map) that
        // stay on the route.
        bool sameCrossroad = previousTile != null && Mathf.RoundToInt(previousTile.Position.x / SectionLength) == current;
        List<MapTile> tiles = new List<MapTile>();
        for (int index = first; index <= current + SectionsAhead; index++)
        {
            int lane = lanes[index - first];
            Vector3 position = new Vector3(index * SectionLength, 0f, lane * BranchOffset);
            MapTile kept = sameCrossroad && map.CurrentPath != null ? map.CurrentPath.Find(t => t.Position == position) : null;
            MapSection section = kept != null ? kept.Section : CreateSection(world, index, lane);
            if (previousTile != null && previousTile.Section != null && index < current)
            {
                section.Visited = true;
            }
            // Beyond the next crossroad a column holds both branches of the crossroad before it,
            // the top one first.
            LinkedList<MapSection> column = new LinkedList<MapSection>();
            column.AddLast(section);
            if (index > current + 1)
            {
                int before = lanes[index - 1 - first];
                MapSection other = CreateSection(world, index, lane > before ? before - 1 : before + 1);
                if (lane > before)
                {
                    column.AddLast(other);
                }
                else
                {
                    column.AddFirst(other);
                }
            }
            map.MapSections.AddLast(column);
            tiles.Add(kept ?? CreateTile(world, section, index, lane));
        }

        int offset = first;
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

    private static MapSection CreateSection(World world, int index, int lane)
    {
        int seed = SectionSeed(world, index, lane);
        System.Random random = new System.Random(seed);
        BiomeSpawnSettings spawn = world.DifficultyMode != null ? world.DifficultyMode.SpawnSettings : null;
        MapSection section = new MapSection
        {
            IndexX = (byte)(index & 0xFF),
            IndexY = (byte)(lane & 0xFF),
            Seed = seed,
        };

        if (spawn != null && spawn.Biomes != null && spawn.Biomes.Length > 0)
        {
            // Blocks of sections (runs along the route, bands of lanes across it) share one biome;
            // the block's biome comes from the block's own seed.
            int run = index / BiomeRunLength;
            int band = Mathf.FloorToInt(lane / (float)BiomeRunLength);
            System.Random runRandom = new System.Random(SectionSeed(world, -1 - run, band));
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

    private static MapTile CreateTile(World world, MapSection section, int index, int lane)
    {
        MapTile tile = new MapTile
        {
            Position = new Vector3(index * SectionLength, 0f, lane * BranchOffset),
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

    private static int SectionSeed(World world, int index, int lane)
    {
        unchecked
        {
            return world.WorldMap.Seed * 486187739 + index * 16777619 + lane * 83492791;
        }
    }

    /// <summary>
    /// Whether the way on from the crossroad at the index and lane is the top branch: the choice
    /// made for the next crossroad, else the creature's own pick from the map seed.
    /// </summary>
    private static bool WayOn(World world, int index, int lane)
    {
        WorldMap map = world.WorldMap;
        if (index == map.GlobalMapPositionX + 1 && map.IsFuturePathSelected)
        {
            return map.IsTopPathSelected;
        }
        return new System.Random(SectionSeed(world, index, lane) ^ 0x2545F491).Next(2) == 0;
    }

    private static int Turn(bool top)
    {
        return top ? 1 : -1;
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
