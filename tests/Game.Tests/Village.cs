using System;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Game.Tests
{
    /// <summary>
    /// The main scene run in this process through the player's scene builders, with the user's
    /// input handed to the engine stand-in as the player does it, so a test can look at the world
    /// behind the screen. Each call to Start builds a new scene with a new world.
    /// </summary>
    internal static class Village
    {
        public const string Menu = "UIRoot/BuildingDisplay/";

        // The game's Game class (its name is hidden here by this namespace).
        private static readonly Type GameClass = typeof(World).Assembly.GetType("Game");

        public static RuntimeData Data => (RuntimeData)GameClass.GetField("Data").GetValue(null);

        public static Settings Settings => (Settings)GameClass.GetField("Settings").GetValue(null);

        private static string PersistentDataPath;

        public static World Start([CallerFilePath] string source = "")
        {
            // The data folder of the checkout these tests come from.
            for (var dir = new DirectoryInfo(Path.GetDirectoryName(source)); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "data", "Settings.json")))
                {
                    Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(dir.FullName, "data"));
                    break;
                }
            }
            // One data folder per test process, kept from start to start as the user's is (other test runs may go on beside this one).
            if (PersistentDataPath == null)
            {
                PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests-village-" + Environment.ProcessId);
                if (Directory.Exists(PersistentDataPath))
                    Directory.Delete(PersistentDataPath, true);
                string folder = PersistentDataPath;
                AppDomain.CurrentDomain.ProcessExit += (_, _) => { if (Directory.Exists(folder)) Directory.Delete(folder, true); };
            }
            Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", PersistentDataPath);
            // The game's statics that a new process starts with (no RuntimeInitializeOnLoadMethod resets them).
            GameClass.GetField("CurrentSaveFile").SetValue(null, null);
            GameClass.GetField("Data").SetValue(null, new RuntimeData());
            Player.Scenes.Register();
            // The same world each time, whatever ran before in this process.
            UnityEngine.Random.InitState(1);
            EngineHost.LoadFirstScene(Player.Scenes.Main);
            for (int i = 0; i < 300 && !Data.FinishedLoading; i++)
                EngineHost.Step();
            Assert(Data.World != null, "the main scene made no world");
            return Data.World;
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                EngineHost.Step();
        }

        public static void Click(string path)
        {
            Assert(EngineHost.Click(path), "nothing to click at " + path);
            Step(2);
        }

        /// <summary>The screen point the camera shows a cell at.</summary>
        public static Vector3 ScreenPoint(GridPosition cell)
        {
            Vector3 point = UnityEngine.Object.FindObjectOfType<SceneReferences>().Camera.WorldToScreenPoint(new Vector3(cell.X, 0f, cell.Y));
            return new Vector3(point.x, point.y, 0f);
        }

        /// <summary>Left button down over one cell, moved over the other and released there.</summary>
        public static void Drag(GridPosition from, GridPosition to)
        {
            EngineHost.MousePosition = ScreenPoint(from);
            Step(2);
            EngineHost.MouseButton(0, true);
            Step(2);
            EngineHost.MousePosition = ScreenPoint(to);
            Step(2);
            EngineHost.MouseButton(0, false);
            Step(2);
        }

        public static void ClickCell(GridPosition cell) => Drag(cell, cell);

        /// <summary>
        /// A click on an occupant's picture, which stands on its footprint as high as it is wide:
        /// the mouse on its middle, then the left button pressed and released.
        /// </summary>
        public static void ClickOn(FieldOccupant occupant)
        {
            GridPosition size = occupant.Settings.Size;
            ClickAt(SceneCamera, new Vector3(occupant.Position.X + (size.X - 1) / 2f, size.X / 2f, occupant.Position.Y + (size.Y - 1) / 2f));
        }

        /// <summary>A click on a worker, whose picture stands one high on its feet.</summary>
        public static void ClickOn(Worker worker) => ClickAt(SceneCamera, new Vector3(worker.Position.x, 0.5f, worker.Position.y));

        /// <summary>A click on a world map point, as the map camera shows it.</summary>
        public static void ClickOnMap(Vector3 position) => ClickAt(UnityEngine.Object.FindObjectOfType<SceneReferences>().WorldMapCamera, position);

        private static Camera SceneCamera => UnityEngine.Object.FindObjectOfType<SceneReferences>().Camera;

        /// <summary>A left click where the camera shows a world point: the mouse moved there, the button pressed and released.</summary>
        private static void ClickAt(Camera camera, Vector3 point)
        {
            Vector3 screen = camera.WorldToScreenPoint(point);
            EngineHost.MousePosition = new Vector3(screen.x, screen.y, 0f);
            Step(2);
            EngineHost.MouseButton(0, true);
            Step(2);
            EngineHost.MouseButton(0, false);
            Step(2);
        }

        public static FieldOccupant Occupant(World world, GridPosition cell)
        {
            Assert(world.GetFieldOccupant(cell, out FieldOccupant occupant), "nothing at " + cell);
            return occupant;
        }

        /// <summary>
        /// The free place nearest to a cell (scanning outwards) where an occupant of the settings,
        /// stretched by length cells along x, fits; the start content is fixed, the nature around
        /// it differs from world to world.
        /// </summary>
        public static GridPosition FreeSpot(World world, OccupantSettings settings, GridPosition near, int length = 1)
        {
            var size = new GridPosition(settings.Size.X + length - 1, settings.Size.Y);
            for (int r = 0; r < 20; r++)
                for (int dx = -r; dx <= r; dx++)
                    for (int dy = -r; dy <= r; dy++)
                    {
                        var cell = new GridPosition(near.X + dx, near.Y + dy);
                        if (Math.Max(Math.Abs(dx), Math.Abs(dy)) == r && WorldUtil.IsGridRegionFreeForBuildingPlacement(world, cell, size, settings.Region))
                            return cell;
                    }
            throw new InvalidOperationException("no free place near " + near);
        }

        /// <summary>
        /// An occupant of the settings placed at the free place nearest a cell, as the building
        /// menu places it, and the frames run until the workers have finished it; its cell.
        /// </summary>
        public static GridPosition Build(World world, OccupantSettings settings, GridPosition near)
        {
            GridPosition cell = FreeSpot(world, settings, near);
            Assert(FieldOccupantSystem.TryPlacingOccupant(world, settings, cell), "nothing placed at " + cell);
            Step();
            for (int i = 0; i < 3000 && Occupant(world, cell).State != FieldOccupantState.Complete; i++)
                Step();
            return cell;
        }

        /// <summary>The game run at full speed (key 3) for so many seconds of game time.</summary>
        public static void RunFor(World world, double seconds)
        {
            EngineHost.TapKey(KeyCode.Alpha3);
            double end = world.Time.Time + seconds;
            for (int i = 0; i < 100000 && world.Time.Time < end; i++)
                Step();
        }

        /// <summary>More of a resource in the start storage, as if mined or found before (e.g. a monument's stone).</summary>
        public static unsafe void Store(World world, string resource, int amount) =>
            world.ResourceSlot(Array.Find(Settings.Resources, r => r.name == resource).ResourceID, new GridPosition(33, 33))->AddResources(world, amount);

        public static OccupantSettings Setting(string name) => Array.Find(Settings.OccupantSettings, o => o.name == name);

        private static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new InvalidOperationException(message);
        }
    }
}
