using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class WorkerTests
    {
        /// <summary>
        /// Left alone, the five workers carry the start stacks into the storage; a gatherer placed
        /// by the bushes is built by them and then takes one of them on as its worker.
        /// </summary>
        [Fact]
        public void IdleWorkersHaulBuildAndTakeUpWorkByThemselves()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "screen",
                "click " + Village.Menu + "MainButton", "wait 2",
                "click " + Village.Menu + "CategoryButtonContainer/FoodCategoryButton/Button", "wait 2",
                "click " + Village.Menu + "BuildingButtonContainer/BuildingButtonPrefab(Clone)[0]/BuildButton", "wait 2",
                // Two places by the berry bushes; the first free one takes the gatherer.
                "mouse 1176 516", "wait 2", "mouseclick 0", "wait 2", "mouse 1061 411", "wait 2", "mouseclick 0", "wait 2",
                "waitsec 60", "screen"));
            var screens = Play.Screens(output);

            Assert.Equal("5 | 0 idle", Play.Text(screens[0], Play.TopBar + "PopulationText"));
            Assert.Contains("TextLabel: Gatherer is finished.", screens[1]);
            Assert.Equal("5 | 4 idle", Play.Text(screens[1], Play.TopBar + "PopulationText"));
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>
        /// The worker management window lists the finished gatherer with its one default worker; its
        /// slider, clicked and stepped with the arrow key, sets the target to two, and the window
        /// counts the workers left without a post.
        /// </summary>
        [Fact]
        public void TheWorkerManagementSliderSetsHowManyWorkTheGatherer()
        {
            const string Window = "UIRoot/WorkerManagementDisplay/";
            const string Row = Window + "BuildingEntryParent/BuildingEntryPrefab(Clone)/";
            using var run = new PlayerRun();
            var screens = Play.Screens(run.Run(Play.Then(
                "click " + Village.Menu + "MainButton", "wait 2",
                "click " + Village.Menu + "CategoryButtonContainer/FoodCategoryButton/Button", "wait 2",
                "click " + Village.Menu + "BuildingButtonContainer/BuildingButtonPrefab(Clone)[0]/BuildButton", "wait 2",
                "mouse 1176 516", "wait 2", "mouseclick 0", "wait 2", "mouse 1061 411", "wait 2", "mouseclick 0", "wait 2",
                "waitsec 60", "click " + Village.Menu + "WorkerManagementButton", "wait 3", "screen",
                "click " + Row + "Slider", "wait 2", "key RightArrow", "wait 2", "screen")));

            Assert.Equal("Gatherer", Play.Text(screens[0], Row + "NameLabel"));
            Assert.Equal("1", Play.Text(screens[0], Row + "AmountCurrentLabel"));
            Assert.Equal("2", Play.Text(screens[0], Row + "AmountTotalLabel"));
            Assert.Equal("2", Play.Text(screens[1], Row + "AmountCurrentLabel"));
            Assert.Equal("3", Play.Text(screens[1], Window + "UnemployedAmountLabel"));
        }

        /// <summary>A finished gatherer takes on its default worker, then as many as its target says, and lets them go at zero.</summary>
        [Fact]
        public void ABuildingEmploysAndReleasesWorkersToMatchItsTarget()
        {
            World world = Village.Start();
            OccupantSettings gatherer = Village.Setting("Gatherer");
            GridPosition cell = Village.Build(world, gatherer, new GridPosition(38, 31));

            Village.Step(300);
            int byDefault = Village.Occupant(world, cell).WorkerCount;
            // Occupants move in memory as others come and go, so each is looked up afresh.
            FieldOccupant building = Village.Occupant(world, cell);
            building.TargetWorkerCount = 2;
            Village.Step(300);
            int two = Village.Occupant(world, cell).WorkerCount;
            building = Village.Occupant(world, cell);
            building.TargetWorkerCount = 0;
            Village.Step(300);

            Assert.Equal(gatherer.Building.DefaultWorkerCount, byDefault);
            Assert.Equal(2, two);
            Assert.Equal(0, Village.Occupant(world, cell).WorkerCount);
        }

        /// <summary>A finished workshop's worker has wood and stone fetched and makes tools of them, which are carried out.</summary>
        [Fact]
        public void AWorkshopsWorkerMakesToolsFromFetchedWoodAndStone()
        {
            World world = Village.Start();
            OccupantSettings workshop = Village.Setting("Workshop");
            GridPosition cell = Village.FreeSpot(world, workshop, new GridPosition(26, 24));
            Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, workshop, cell));
            int tools = 0;

            for (int i = 0; i < 4000 && tools == 0; i++)
            {
                Village.Step();
                tools = Total(world, "Tool");
            }

            Assert.Equal(1, Village.Occupant(world, cell).WorkerCount);
            Assert.True(tools > 0, "no tool was made");
        }

        /// <summary>A storage takes every resource as a low-priority input and output, so the start stacks are carried into it.</summary>
        [Fact]
        public void TheStorageTakesTheStartStacksIn()
        {
            World world = Village.Start();
            ResourceSetting wood = Array.Find(Village.Settings.Resources, r => r.name == "Wood");

            Village.Step(600);

            GlobalResource after = world.GlobalResources[(int)wood.ResourceID];
            Assert.Equal(50, after.StorageAmount);
            Assert.True(after.FreeStorageAmount < after.StorageAmount, $"free storage {after.FreeStorageAmount} of {after.StorageAmount}");
        }
        /// <summary>
        /// Each worker eats one berry from the storage once an upkeep interval, so the stock falls
        /// by the village's head count each round and all five are alive after three rounds; the
        /// library's scientist, whose research work never ends, stops for its meals too.
        /// </summary>
        [Fact]
        public void WorkersFetchTheirMealsFromStockAndLive()
        {
            World world = Village.Start();
            OccupantSettings library = Village.Setting("Library");
            WorldUtil.CreateFieldOccupant(world, library, Village.FreeSpot(world, library, new GridPosition(26, 26)), FieldOccupantState.Complete);
            ResourceSetting berry = Array.Find(Village.Settings.Resources, r => r.name == "Berry");
            int before = world.GlobalResources[(int)berry.ResourceID].ResourceAmount;

            int alive = StepIntervals(world, 3.2f);

            Assert.Equal(5, alive);
            Assert.Equal(before - 3 * 5, world.GlobalResources[(int)berry.ResourceID].ResourceAmount);
        }

        /// <summary>Without food the workers starve within three intervals, unless the game was started with "no villager death".</summary>
        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 5)]
        public unsafe void WithoutFoodWorkersStarveUnlessNoVillagerDeathIsOn(bool noVillagerDeath, int survivors)
        {
            World world = Village.Start();
            world.Difficulty.NoVillagerDeath = noVillagerDeath;
            ResourceSetting berry = Array.Find(Village.Settings.Resources, r => r.name == "Berry");
            for (int i = 0; i < world.FieldOccupants.Count; i++)
            {
                ResourceSlot* slot = world.ResourceSlot(berry.ResourceID, world.FieldOccupants.GetByIndex(i).Position);
                slot->TryRemoveUnreservedResources(world, slot->FreeResourceAmount);
            }

            Assert.Equal(survivors, StepIntervals(world, 3.2f));
        }

        /// <summary>
        /// A quarry built on a stone deposit mines it: over a game day the stock of stone rises and
        /// the deposit under it holds less, while the deposits without a quarry keep their stone.
        /// </summary>
        [Fact]
        public unsafe void AQuarryMinesTheDepositUnderItAndTheOtherDepositsKeepTheirStone()
        {
            World world = Village.Start();
            OccupantSettings quarry = Village.Setting("Quarry");
            OccupantSettings deposit = quarry.Building.Mining.MiningOccupant;
            ResourceID stone = deposit.Plant.Mining.MiningResource.ResourceID;
            var deposits = Occupants(world, deposit).Select(o => o.Position).ToList();

            Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, quarry, deposits[0]));
            int stock = ResourceSystem.GetAvailableResourceAmount(world, stone);
            Village.RunFor(world, Village.Settings.SecondsPerDay);

            Assert.True(ResourceSystem.GetAvailableResourceAmount(world, stone) >= stock + 10, "stone " + ResourceSystem.GetAvailableResourceAmount(world, stone));
            Assert.InRange(world.ResourceSlot(stone, deposits[0])->Amount, 1, deposit.Plant.Mining.TotalAmount - 10);
            Assert.All(deposits.Skip(1), d => Assert.Equal(deposit.Plant.Mining.TotalAmount, world.ResourceSlot(stone, d)->Amount));
        }

        /// <summary>A gatherer's worker gathers berries at its efficiency: by bushes into stock, with no bush in its radius nothing.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AGathererGathersByItsBushesAndNothingWithoutThem(bool bushes)
        {
            World world = Village.Start();
            Village.Data.DebugData.NoWorkerUpkeep = true;
            OccupantSettings gatherer = Village.Setting("Gatherer");
            GridPosition cell = Village.FreeSpot(world, gatherer, new GridPosition(38, 31));
            if (!bushes)
                foreach (FieldOccupant bush in Occupants(world, gatherer.Building.Gathering.AreaOccupants[0]))
                    WorldUtil.DeleteOccupant(world, bush);
            cell = Village.Build(world, gatherer, cell);
            int berries = Total(world, "Berry");

            Village.RunFor(world, Village.Settings.SecondsPerDay);

            Assert.Equal(bushes, Total(world, "Berry") > berries);
        }

        /// <summary>A woodcutter's worker cuts the trees around it, none marked, and the wood reaches stock; disabled, it cuts nothing.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AWoodcuttersWorkerCutsTheTreesAroundItUnlessItIsDisabled(bool enabled)
        {
            World world = Village.Start();
            OccupantSettings woodcutter = Village.Setting("Woodcutter");
            OccupantSettings tree = woodcutter.Building.Collection.CollectTargets[0];
            GridPosition cell = Village.Build(world, woodcutter, Occupants(world, tree).OrderBy(t => Vector2.Distance(t.Position.ToVector2, new Vector2(33, 33))).First().Position);
            FieldOccupantSystem.EnableOccupant(world, Village.Occupant(world, cell), enabled);
            int trees = Occupants(world, tree).Count(t => Vector2.Distance(t.Position.ToVector2, cell.ToVector2) <= woodcutter.Building.Radius);
            int wood = ResourceSystem.GetAvailableResourceAmount(world, tree.Plant.Collectable.Resources[0].Resource.ResourceID);

            Village.RunFor(world, Village.Settings.SecondsPerDay);

            Assert.Equal(enabled, Occupants(world, tree).Count(t => Vector2.Distance(t.Position.ToVector2, cell.ToVector2) <= woodcutter.Building.Radius) < trees);
            Assert.Equal(enabled, ResourceSystem.GetAvailableResourceAmount(world, tree.Plant.Collectable.Resources[0].Resource.ResourceID) > wood);
        }

        /// <summary>A farm's worker plants berry bushes on the free cells of its plot, and harvests them grown into stock.</summary>
        [Fact]
        public void AFarmsWorkerPlantsItsPlotAndHarvestsTheGrownBushes()
        {
            World world = Village.Start();
            Village.Data.DebugData.NoWorkerUpkeep = true;
            world.Research.ToggleResearch(Array.Find(Village.Settings.ResearchSettings, r => r.name == "Farming").ID, true);
            OccupantSettings farm = Village.Setting("Farm");
            OccupantSettings bush = farm.Building.Plantation.PlantSettings[0].Occupant;
            GridPosition cell = Village.FreeSpot(world, farm, new GridPosition(26, 22));
            WorldUtil.CreateFieldOccupant(world, farm, cell, FieldOccupantState.Complete);
            Village.Step();
            Village.ClickOn(Village.Occupant(world, cell));
            Village.Click("UIRoot/DetailDisplay/SectionContainer/PlotSection/AssignPlotButton");
            Village.Drag(new GridPosition(cell.X - 3, cell.Y - 3), new GridPosition(cell.X + 4, cell.Y + 4));
            var bushesBefore = Occupants(world, bush).Select(o => o.Position).ToList();
            int berries = Total(world, "Berry");

            Village.RunFor(world, Village.Settings.SecondsPerDay);

            Assert.Contains(Occupants(world, bush), o => !bushesBefore.Contains(o.Position));
            Assert.True(Total(world, "Berry") > berries + 8, "berries " + Total(world, "Berry"));
        }

        private static System.Collections.Generic.IEnumerable<FieldOccupant> Occupants(World world, OccupantSettings settings) =>
            Enumerable.Range(0, world.FieldOccupants.Count).Select(i => world.FieldOccupants.GetByIndex(i))
                .Where(o => o.Settings == settings && o.State != FieldOccupantState.Delete).ToList();

        /// <summary>What the village holds of a resource, in slots and carried.</summary>
        private static int Total(World world, string resource)
        {
            ResourceID id = Array.Find(Village.Settings.Resources, r => r.name == resource).ResourceID;
            return world.GlobalResources[(int)id].ResourceAmount + world.Workers.Values.Where(w => w.CarryingResource == id).Sum(w => w.CarryAmount);
        }

        /// <summary>
        /// Runs the game at full speed for a number of upkeep intervals, taking the research the
        /// library's popup offers each time one is done; the workers alive then.
        /// </summary>
        private static int StepIntervals(World world, float intervals)
        {
            UnityEngine.EngineHost.TapKey(UnityEngine.KeyCode.Alpha3);
            double end = world.Time.Time + intervals * Village.Settings.UpkeepSettings.UpkeepIntervalInSeconds;
            for (int i = 0; i < 20000 && world.Time.Time < end; i++)
            {
                Village.Step();
                UnityEngine.EngineHost.Click("UIRoot/ResearchPopup/CommitButton");
            }
            return System.Linq.Enumerable.Count(world.Workers.Values, w => !w.IsDead);
        }
    }
}
