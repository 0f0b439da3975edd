using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Assets.Scripts.Systems.InteractionStates;
using UnityEngine;

/// <summary>
/// One running village: the grid, its occupants, workers and resources, the creature, time and
/// every other piece of state the systems work on. Game.Data.World holds the current one. Grid,
/// fields, resource slots and occupants live in native memory (freed by Destroy).
/// </summary>
public unsafe partial class World
{
    public InputState Input = new InputState();
    public WorldTime Time;
    public CameraMovement CameraMovement = new CameraMovement();
    public InteractionStateManager StateManager = new InteractionStateManager();
    public Animal Animal = new Animal();
    public ResearchState Research = new ResearchState();
    public WorldMap WorldMap = new WorldMap();
    public Statistics Statistics = new Statistics();
    public BiomeTrack BiomeTrack = new BiomeTrack();
    public TutorialState Tutorial = new TutorialState();
    public StatusEffects StatusEffects = new StatusEffects();
    public GlobalEvents GlobalEvents = new GlobalEvents();
    public Notifications Notifications = new Notifications();
    public Productivity Productivity = new Productivity();
    public Upkeep Upkeep;

    public DifficultyModeSetting DifficultyMode;
    public DifficultySettings Difficulty;
    public string Name;
    /// <summary>Save version the village was started with (kept across saves).</summary>
    public uint SavefileVersionOnCreation;
    public int Seed;

    #region Grid

    public int GridWidth;
    public int GridHeight;
    public int GridCount => GridWidth * GridHeight;
    /// <summary>GridCount fields, column-major: index x * GridHeight + y.</summary>
    public Field* Fields;
    /// <summary>Per field (Game.Settings.Fields.Length - 1) ground blend weights, same order as Fields.</summary>
    public Vector4* FieldTypeWeights;
    /// <summary>Sprite table of all occupant settings; OccupantSettings.SpriteDataIndex points into it.</summary>
    public OccupantSprite* Sprites;
    public AnimalRegion[] AnimalRegions;

    #endregion

    #region Occupants, workers, resources

    public EntityArray FieldOccupants = new EntityArray();
    public List<FieldOccupantCreation> CreateFieldOccupantQueue = new List<FieldOccupantCreation>();
    public Dictionary<WorkerID, Worker> Workers = new Dictionary<WorkerID, Worker>();
    private ushort _nextWorkerId = 1;

    /// <summary>One slot array (GridCount long, same index as Fields) per resource.</summary>
    public ResourceSlot*[] ResourceSlots;
    public GlobalResource[] GlobalResources;
    public DiscoveredResource[] DiscoveredResources;

    public double[] NextVegetationSpawns;

    public int LastTotalWorkerCount;
    public int LastIdleWorkerCount;
    public int LastFoodAmount;

    private readonly Dictionary<FieldOccupantID, List<OccupantParticleEffectData>> _particleEffects = new Dictionary<FieldOccupantID, List<OccupantParticleEffectData>>();

    #endregion

    #region Game over and end

    public bool IsGameOver;
    public string GameOverReason;
    public bool ShowGameEndScreen;
    public bool GameEndScreenShown;
    public float TimeSinceEndScreen;

    #endregion

    #region Creation, loading, saving

    /// <summary>
    /// Builds a new village from Game.Settings and makes it Game.Data.World. Spread over a few
    /// frames so the loading screen keeps running.
    /// </summary>
    public static IEnumerator GenerateWorld(DifficultyModeSetting difficultyMode, DifficultySettings difficultySettings)
    {
        var settings = Game.Settings;
        var world = new World
        {
            DifficultyMode = difficultyMode,
            Difficulty = difficultySettings,
            Name = Game.CurrentSaveFile != null ? Game.CurrentSaveFile.Name : string.Empty,
            SavefileVersionOnCreation = SaveSystem.VERSION,
            Seed = UnityEngine.Random.Range(0, int.MaxValue),
        };

        world.PreLoadInit();
        world.CreateGrid(settings.Level);
        yield return null;

        world.GenerateFields(settings.Level);
        world.Research.Init(world);
        world.Tutorial.Init(world, difficultySettings.HasTutorial);
        world.WorldMap.Seed = world.Seed;
        world.BiomeTrack.Init(world);
        yield return null;

        world.SpawnStartContent(settings.Level);
        world.PostLoadInit(true);
        Game.Data.World = world;
        yield return null;
    }

    /// <summary>
    /// Reads a village written by Save. Throws on an unreadable file.
    /// </summary>
    public static World LoadWorld(BinaryReader reader, uint version, string name)
    {
        var settings = Game.Settings;
        var world = new World { Name = name };
        world.PreLoadInit();

        var lookup = SettingsIndexLookup.Load(reader, settings);

        world.SavefileVersionOnCreation = reader.ReadUInt32();
        world.Seed = reader.ReadInt32();
        var modeGuid = reader.ReadString();
        world.DifficultyMode = Array.Find(settings.DifficultyModeSettings, d => d.PersistentGUID == modeGuid)
                               ?? Array.Find(settings.DifficultyModeSettings, d => d.IsDefault);
        world.Difficulty = DifficultySettings.Load(reader, version);

        world.Time.Load(reader, version);

        world.CreateGrid(reader.ReadInt32(), reader.ReadInt32());
        world.LoadGrid(reader, lookup);
        world.LoadResources(reader, lookup);
        world.LoadOccupants(reader, lookup);
        world.LoadWorkers(reader, version, lookup);

        world.Animal.Load(reader, version, lookup);
        world.Research.Load(reader, version, lookup);
        world.WorldMap.Load(reader, version, lookup);
        world.BiomeTrack.Load(reader, version, lookup);
        world.BiomeTrack.CurrentLightData.Load(reader, version, lookup);
        world.Tutorial.Load(reader, version, lookup);
        world.StatusEffects.Load(reader, version, lookup);
        world.GlobalEvents.Load(reader, version, lookup);
        world.Notifications.Load(reader, version, lookup);
        world.Productivity.Load(reader, version);
        world.Upkeep.Load(version, reader);
        world.CameraMovement.GroundPosition = world.CameraMovement.GroundPositionTarget = reader.ReadVector3();
        world.IsGameOver = reader.ReadBoolean();
        world.GameOverReason = reader.ReadString();
        world.ShowGameEndScreen = reader.ReadBoolean();
        world.GameEndScreenShown = reader.ReadBoolean();
        world.BiomeTrack.CurrentBiome = BiomeSystem.GetCurrentBiome(world);

        world.Statistics.Load(reader, version);
        world.PostLoadInit(false);
        return world;
    }

    /// <summary>
    /// Writes the village in the order LoadWorld reads it.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        // Queued creations hold reserved ids on the grid; they are made (and pending deletions
        // done) first, so the grid and the occupant list agree in the file.
        FieldOccupantSystem.CreateAndDeleteFieldOccupants(this);

        SettingsIndexLookup.Save(writer, Game.Settings);

        writer.Write(SavefileVersionOnCreation);
        writer.Write(Seed);
        writer.Write(DifficultyMode != null ? DifficultyMode.PersistentGUID : string.Empty);
        Difficulty.Save(writer);

        Time.Save(writer);

        writer.Write(GridWidth);
        writer.Write(GridHeight);
        SaveGrid(writer);
        SaveResources(writer);
        SaveOccupants(writer);
        SaveWorkers(writer);

        Animal.Save(writer);
        Research.Save(writer);
        WorldMap.Save(writer);
        BiomeTrack.Save(writer);
        BiomeTrack.CurrentLightData.Save(writer);
        Tutorial.Save(writer);
        StatusEffects.Save(writer);
        GlobalEvents.Save(writer);
        Notifications.Save(writer);
        Productivity.Save(writer);
        Upkeep.Save(writer);
        writer.Write(CameraMovement.GroundPosition);
        writer.Write(IsGameOver);
        writer.Write(GameOverReason ?? string.Empty);
        writer.Write(ShowGameEndScreen);
        writer.Write(GameEndScreenShown);

        Statistics.Save(writer);
    }

    /// <summary>
    /// Resets every part to its start values; runs first for new and loaded worlds.
    /// </summary>
    private void PreLoadInit()
    {
        Time.PreLoadInit();
        Animal.PreLoadInit();
        StatusEffects.PreLoadInit();
        Upkeep.PreLoadInit();
        Statistics.Init(this);
        CameraMovementSystem.PreLoadInit(this);
    }

    /// <summary>
    /// Sets up the systems once the state is complete (new or loaded).
    /// </summary>
    private void PostLoadInit(bool newWorld)
    {
        StateManager.Init(this);
        TimeSystem.Init(this);
        JobSystem.Init(this);
        StatusEffectSystem.Init(this);
        AnimalSystem.Init(this, !newWorld);
        VegetationSystem.Init(this);
        AchievementSystem.Init(this);
        CameraMovementSystem.Init(this);
        RenderSystem.Init(this);
        UpdateWorkerCounts();
        Productivity.Int(this);

        // Slots of loaded buildings are checked against their settings once.
        for (int i = 0; i < FieldOccupants.Count; i++)
        {
            var occupant = FieldOccupants.GetByIndex(i);
            if (occupant.Type == OccupantType.Building)
                FieldOccupantSystem.UpdateBuildingResourceSlots(this, occupant, false, !newWorld);
        }

        UISystem.Init(this);
    }

    #endregion

    #region Frame

    /// <summary>
    /// One frame of the village, systems in the order their data flows: input and UI first, then
    /// time and the simulation, then bookkeeping and the camera.
    /// </summary>
    public void Update()
    {
        UISystem.PreUpdate();
        TimeSystem.UpdateTime(this);
        InputSystem.ProcessInput(this);
        UISystem.Update(this);

        AnimalSystem.Update(this);
        FieldOccupantSystem.CreateAndDeleteFieldOccupants(this);
        FieldOccupantSystem.UpdateFieldOccupants(this);
        UpdateOccupantErrors();
        JobSystem.CreateJobsForIdleWorkers(this);
        WorkerSystem.Update(this);
        UpdateWorkerCounts();
        ResearchSystem.Update(this);
        StatusEffectSystem.Update(this);
        VegetationSystem.Update(this);
        BiomeSystem.Update(this);
        WorldMapSystem.Update(this);
        GlobalEventSystem.Update(this);

        Statistics.Update(this);
        AchievementSystem.Update(this);
        SaveSystem.Update(this);
        CameraMovementSystem.UpdateCameraPosition(this);
    }

    public void LateUpdate()
    {
        RenderSystem.Render(this);
    }

    /// <summary>
    /// Frees the native memory and the effects; the world is unusable afterwards.
    /// </summary>
    public void Destroy()
    {
        foreach (var effects in _particleEffects.Values)
        {
            foreach (var effect in effects)
                effect.Despawn();
        }
        _particleEffects.Clear();

        FieldOccupants.Dispose();
        if (ResourceSlots != null)
        {
            for (int i = 0; i < ResourceSlots.Length; i++)
            {
                if (ResourceSlots[i] != null)
                    NativeMemory.Free(ResourceSlots[i]);
                ResourceSlots[i] = null;
            }
        }
        FreeNative(ref Fields);
        FreeNative(ref FieldTypeWeights);
        FreeNative(ref Sprites);
        GridWidth = GridHeight = 0;
    }

    private static void FreeNative<T>(ref T* pointer) where T : unmanaged
    {
        if (pointer != null)
            NativeMemory.Free(pointer);
        pointer = null;
    }

    /// <summary>
    /// The error flags shown over occupants (Cold.ErrorMessages) follow each occupant's latest
    /// update error.
    /// </summary>
    private void UpdateOccupantErrors()
    {
        for (int i = 0; i < FieldOccupants.Count; i++)
        {
            var cold = FieldOccupants.Cold + i;
            cold->ErrorCount = cold->UpdateError != ErrorMessage.None ? (byte) 1 : (byte) 0;
            cold->ErrorMessages[0] = (byte) cold->UpdateError;
        }
    }

    private void UpdateWorkerCounts()
    {
        int idle = 0;
        int total = 0;
        foreach (var worker in Workers.Values)
        {
            if (worker.IsDead)
                continue;
            total++;
            // Idle: nothing to do but wander (an idle task counts as nothing).
            if ((worker.Task == null || worker.IdleTask) && worker.NextTask == null)
                idle++;
        }

        LastTotalWorkerCount = total;
        LastIdleWorkerCount = idle;
        // Food is a resource group: every resource in it counts.
        var food = Game.Settings.UpkeepSettings.FoodResource;
        var resources = Game.Settings.Resources;
        int foodAmount = 0;
        for (int r = 0; food != null && r < resources.Length; r++)
        {
            if (resources[r].IsInGroup(food.ID))
                foodAmount += GlobalResources[r].ResourceAmount;
        }
        LastFoodAmount = foodAmount;
    }

    #endregion

    #region Grid access

    public bool InBounds(GridPosition position)
    {
        return position.X >= 0 && position.Y >= 0 && position.X < GridWidth && position.Y < GridHeight;
    }

    public int FieldIndex(GridPosition position) => position.X * GridHeight + position.Y;

    public Field* Field(GridPosition position) => Fields + position.X * GridHeight + position.Y;

    public Field* Field(int x, int y) => Fields + x * GridHeight + y;

    public ResourceSlot* ResourceSlot(ResourceID resource, GridPosition position)
    {
        return ResourceSlots[resource.ID] + FieldIndex(position);
    }

    public ResourceSlot* GetResourceSlot(GridPosition position, ResourceID resource)
    {
        return ResourceSlot(resource, position);
    }

    #endregion

    #region Lookups

    public bool GetFieldOccupant(FieldOccupantID id, out FieldOccupant occupant)
    {
        return FieldOccupants.TryGet(id, out occupant);
    }

    public bool GetFieldOccupant(EntityID id, out FieldOccupant occupant)
    {
        if (id.Type != EntityType.FieldOccupant)
        {
            occupant = default;
            return false;
        }

        return FieldOccupants.TryGet(new FieldOccupantID(id.ID), out occupant);
    }

    /// <summary>
    /// The occupant standing on the cell, if any.
    /// </summary>
    public bool GetFieldOccupant(GridPosition position, out FieldOccupant occupant)
    {
        if (!InBounds(position))
        {
            occupant = default;
            return false;
        }

        return FieldOccupants.TryGet(Field(position)->OccupantID, out occupant);
    }

    public bool GetWorker(WorkerID id, out Worker worker)
    {
        return Workers.TryGetValue(id, out worker);
    }

    public bool GetWorker(EntityID id, out Worker worker)
    {
        if (id.Type != EntityType.Worker)
        {
            worker = null;
            return false;
        }

        return Workers.TryGetValue(new WorkerID(id.ID), out worker);
    }

    /// <summary>
    /// A worker id that is not in use.
    /// </summary>
    public WorkerID CreateWorkerID()
    {
        for (int tries = 0; tries < ushort.MaxValue; tries++)
        {
            var id = new WorkerID(_nextWorkerId);
            _nextWorkerId = _nextWorkerId == ushort.MaxValue ? (ushort) 1 : (ushort) (_nextWorkerId + 1);
            if (!Workers.ContainsKey(id))
                return id;
        }

        throw new InvalidOperationException("No free worker id left");
    }

    /// <summary>
    /// The job priority bonus of an occupant (its priority setting 0..3).
    /// </summary>
    public float GetPriority(FieldOccupantID id)
    {
        return GetFieldOccupant(id, out var occupant) ? occupant.Cold->Priority : 0f;
    }

    /// <summary>
    /// True when a construction site has been placed over (part of) the occupant's cells.
    /// </summary>
    public bool IsConstructionSiteUnderOccupant(FieldOccupant occupant, out FieldOccupantID constructionSiteId)
    {
        var size = occupant.Settings.Size;
        for (int x = 0; x < size.X; x++)
        {
            for (int y = 0; y < size.Y; y++)
            {
                var position = new GridPosition(occupant.Position.X + x, occupant.Position.Y + y);
                if (!InBounds(position))
                    continue;
                var site = Field(position)->ConstructionSiteID;
                if (site != FieldOccupantID.None && site != occupant.ID)
                {
                    constructionSiteId = site;
                    return true;
                }
            }
        }

        constructionSiteId = FieldOccupantID.None;
        return false;
    }

    public NeedFulfillmentDictionary GetCurrentNeedDictionary()
    {
        return WorldUtil.GetCurrentNeedDictionary(this);
    }

    #endregion

    #region Camera, cursor, game over

    public void MoveCameraTowardsOccupantPosition(Vector2 position, EntityID follow)
    {
        CameraMovementSystem.MoveCameraTowardsOccupantPosition(this, position, follow);
    }

    public void RemoveForcedMoving()
    {
        CameraMovementSystem.RemoveForcedMoving(this);
    }

    /// <summary>
    /// Shows the cursor of the interaction mode (hover and negation variants included).
    /// </summary>
    public void ChangeCursor(InteractionMode mode)
    {
        Game.Settings.UpdateCursorDeviceSpecific(mode, Input.IsHovering && Input.HoverEntity != EntityID.None, Input.NegationActive);
    }

    /// <summary>
    /// Ends the village with the reason the game-over screen shows. When the creature died its
    /// ending slides come first; the game-over screen waits until no other popup blocks it.
    /// </summary>
    public void GameOver(string reason, bool creatureDied)
    {
        if (IsGameOver)
            return;

        IsGameOver = true;
        GameOverReason = reason;
        if (creatureDied)
        {
            Animal.IsDead = true;
            UISystem.ShowDeadOnbuPanel(this, true);
        }

        var screen = Game.SceneReferences.UIRoot.GameOverScreen;
        Game.SceneReferences.StartCoroutine(screen.ShowCoroutine(this, 0f));
    }

    #endregion

    #region Particle effects

    public void AddOccupantParticleEffect(FieldOccupant occupant, OccupantParticleEffectSetting setting)
    {
        if (!_particleEffects.TryGetValue(occupant.ID, out var effects))
        {
            effects = new List<OccupantParticleEffectData>();
            _particleEffects.Add(occupant.ID, effects);
        }

        var data = new OccupantParticleEffectData();
        data.Init(setting, occupant);
        effects.Add(data);
    }

    public void UpdateOccupantParticleEffect(World world, FieldOccupant occupant)
    {
        if (_particleEffects.TryGetValue(occupant.ID, out var effects))
        {
            foreach (var effect in effects)
                effect.UpdateEffect(world, occupant);
        }
    }

    public void RemoveOccupantParticles(FieldOccupantID id)
    {
        if (_particleEffects.TryGetValue(id, out var effects))
        {
            foreach (var effect in effects)
                effect.Despawn();
            _particleEffects.Remove(id);
        }
    }

    #endregion
}
