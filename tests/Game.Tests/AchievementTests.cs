using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class AchievementTests
    {
        /// <summary>
        /// A new main scene whose save was made as the new-game panel makes it, with these
        /// difficulty options (the panel's own toggles are the new-game job's).
        /// </summary>
        private static World NewGame(DifficultySettings difficulty)
        {
            Village.Start();
            Type game = typeof(World).Assembly.GetType("Game");
            game.GetField("CurrentSaveFile").SetValue(null, SaveFileInformation.GenerateNew("Achievements", Village.Settings.DifficultyModeSettings[0], difficulty));
            Village.Data.FinishedLoading = false;
            SceneManager.LoadScene(Player.Scenes.Main);
            for (int i = 0; i < 300 && !Village.Data.FinishedLoading; i++)
                Village.Step();
            return Village.Data.World;
        }

        /// <summary>
        /// The "Monument" research done (the research itself is the research job's) and the stone
        /// it needs beyond the start stack's in the storage (mining it is the quarry's job), a
        /// monument placed and built by the workers at full speed.
        /// </summary>
        private static OccupantSettings BuildMonument(World world, string name)
        {
            world.Research.ToggleResearch(Array.Find(Village.Settings.ResearchSettings, r => r.name == "Monument").ID, true);
            Village.Store(world, "Stone", 20);
            OccupantSettings monument = Village.Setting(name);
            Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, monument, Village.FreeSpot(world, monument, new GridPosition(26, 26))));
            EngineHost.TapKey(KeyCode.Alpha3);
            for (int i = 0; i < 3000 && !WorldUtil.HasCompleteOccupant(world, monument); i++)
                Village.Step();
            Village.Step(5);
            return monument;
        }

        /// <summary>
        /// The villagers' monument counts as a building built and unlocks its achievement through
        /// the Steam stand-in, which notes it in the log; the statistics are written with the save
        /// and read back the same.
        /// </summary>
        [Fact]
        public void BuildingTheVillagersMonumentUnlocksItsAchievementOnSteamAndIsCountedAndSaved()
        {
            World world = NewGame(new DifficultySettings());
            var console = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(console);
            OccupantSettings monument;
            try
            {
                monument = BuildMonument(world, "VillagerMonument");
            }
            finally
            {
                Console.SetOut(stdout);
            }

            var file = new MemoryStream();
            world.Statistics.Save(new BinaryWriter(file));
            file.Position = 0;
            var loaded = new Statistics();
            loaded.Init(world);
            loaded.Load(new BinaryReader(file), SaveSystem.VERSION);

            Assert.Contains("[Steam] achievement unlocked: VillageMonument", console.ToString());
            Assert.True(AchievementSystem.HasUnlocked(world, EAchievement.VillageMonument));
            Assert.Equal(1, world.Statistics.GetTotalBuildingCountEver(world, monument));
            Assert.Equal(1, loaded.GetTotalBuildingCountEver(world, monument));
            Assert.Equal(world.Statistics.NumberOfBerriesHarvested, loaded.NumberOfBerriesHarvested);
            Assert.Equal(world.Statistics.FoodProductionStat.Sum, loaded.FoodProductionStat.Sum);
        }

        /// <summary>Either no-death option turns achievements off for the world; the monument still counts as built.</summary>
        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void ANoDeathOptionKeepsTheMonumentsAchievementLocked(bool noVillagerDeath, bool noOnbuDeath)
        {
            World world = NewGame(new DifficultySettings { NoVillagerDeath = noVillagerDeath, NoOnbuDeath = noOnbuDeath });

            OccupantSettings monument = BuildMonument(world, "OnbuMonument");

            Assert.Equal(1, world.Statistics.GetTotalBuildingCountEver(world, monument));
            Assert.False(AchievementSystem.HasUnlocked(world, EAchievement.OnbuMonument));
        }

        /// <summary>The new-game panel says achievements are off while a no-death option is on, and not once it is off again.</summary>
        [Fact]
        public void TheNewGamePanelSaysAchievementsAreOffWhileANoDeathOptionIsOn()
        {
            const string Difficulty = "StartScreen/StartGamePanel/DifficultyPanel/";
            using var run = new PlayerRun();
            string output = run.Run("wait 3", "click StartScreen/DemoWelcomeScreen/OkButton", "click StartScreen/StartGameButton", "wait 1",
                Play.Mode(0), "click " + Play.Panel + "TutorialToggle", "click " + Play.Panel + "DifficultyButton", "wait 2", "screen",
                "click " + Difficulty + "NoVillagerDeathToggle", "wait 2", "screen",
                "click " + Difficulty + "NoVillagerDeathToggle", "wait 2", "screen");
            var screens = Play.Screens(output);

            Assert.DoesNotContain("Achievements are disabled", screens[0]);
            Assert.Equal("Achievements are disabled with these options.", Play.Text(screens[1], Difficulty + "AchievementsDisabledLabel"));
            Assert.DoesNotContain("Achievements are disabled", screens[2]);
        }
    }
}
