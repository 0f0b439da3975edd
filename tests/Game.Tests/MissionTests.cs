using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class MissionTests
    {
        private const string Section = "UIRoot/DetailDisplay/SectionContainer/AnimalMissionSection/ButtonHolder/";

        /// <summary>
        /// A caretaker hut's details list its missions with their costs. Once its workers have
        /// brought the berries, feeding sends them: the berries are used, the mission runs for its
        /// duration, the creature's hunger is stilled on completion and the mission waits out its
        /// cooldown. Petting needs nothing but the free workers.
        /// </summary>
        [Fact]
        public unsafe void AMissionBuildingSendsItsWorkersWithTheResourcesAndTheCreaturesStatChangesOnCompletion()
        {
            World world = Village.Start();
            GridPosition cell = new GridPosition(24, 27);
            WorldUtil.CreateFieldOccupant(world, Village.Setting("CaretakerHut"), cell, FieldOccupantState.Complete);
            Village.Step();
            AnimalMission feed = Village.Settings.AnimalMissions.Single(m => m.name == "Feed");
            EngineHost.TapKey(KeyCode.Alpha3);
            Village.ClickOn(Village.Occupant(world, cell));
            Assert.Equal("Not ready", Play.Text(EngineHost.ScreenListing(), Section + "ButtonPrefab(Clone)[0]/StatusLabel"));
            // The hut's workers arrive and bring the berries.
            for (int i = 0; i < 300 * 30 / 4 && Play.Text(EngineHost.ScreenListing(), Section + "ButtonPrefab(Clone)[0]/StatusLabel") != null; i += 30)
                Village.Step(30);

            string screen = EngineHost.ScreenListing();
            Assert.Equal("Feed", Play.Text(screen, Section + "ButtonPrefab(Clone)[0]/NameLabel"));
            Assert.Equal("5 Berry", Play.Text(screen, Section + "ButtonPrefab(Clone)[0]/CostLabel"));
            Assert.Equal("Pet", Play.Text(screen, Section + "ButtonPrefab(Clone)[2]/NameLabel"));
            Assert.Equal("Missing resources", Play.Text(screen, Section + "ButtonPrefab(Clone)[3]/StatusLabel"));
            Assert.Contains("button " + Section + "ButtonPrefab(Clone)[0]/Button", screen);

            world.Animal.Stats[AnimalSystem.Hunger] = 0.4f;
            int berries = world.GlobalResources[(int)feed.RequiredResources[0].Resource.ResourceID].ResourceAmount;
            Village.Click(Section + "ButtonPrefab(Clone)[0]/Button");
            screen = EngineHost.ScreenListing();
            Assert.Equal(WorkType.AnimalMission, Village.Occupant(world, cell).Cold->Work.Type);
            Assert.Equal(berries - 5, world.GlobalResources[(int)feed.RequiredResources[0].Resource.ResourceID].ResourceAmount);
            Assert.Equal("Running", Play.Text(screen, Section + "ButtonPrefab(Clone)[0]/StatusLabel"));
            Assert.Equal("Not ready", Play.Text(screen, Section + "ButtonPrefab(Clone)[2]/StatusLabel"));

            // The workers' pace sets how fast the mission's time passes.
            for (int i = 0; i < feed.Duration.Max * 3 * 30 / 4 && Village.Occupant(world, cell).Cold->Work.Type != WorkType.None; i++)
                Village.Step();
            Assert.Equal(WorkType.None, Village.Occupant(world, cell).Cold->Work.Type);
            Assert.True(world.Animal.Stats[AnimalSystem.Hunger] > 0.65f, "hunger " + world.Animal.Stats[AnimalSystem.Hunger]);
            Village.Step(2);
            Assert.Contains("button " + Section + "ButtonPrefab(Clone)[2]/Button", EngineHost.ScreenListing());

            Village.Step((int)(feed.Cooldown * 30 / 4) + 30);
            Assert.Null(Play.Text(EngineHost.ScreenListing(), Section + "ButtonPrefab(Clone)[0]/StatusLabel"));
        }
    }
}
