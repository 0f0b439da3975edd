using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class AreaToolTests
    {
        private static readonly GridPosition Storage = new GridPosition(33, 33);

        private static int Wood(string screen) => int.Parse(Play.Text(screen, "ResourceBoxPrefab(Clone)[0]/AmountLabel"));

        /// <summary>
        /// The harvest tool with its tree filter, dragged over the trees and bushes left of the
        /// storage: the workers fell the trees and the wood shows in the resource bar.
        /// </summary>
        [Fact]
        public void TheHarvestToolDraggedOverTreesHasThemFelledIntoWood()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "click " + Village.Menu + "HarvestToolButton", "wait 2", "click " + Village.Menu + "CollectionFilter/Trees", "wait 2",
                "mouse 638 466", "wait 2", "mousedown 0", "wait 2", "mouse 1206 645", "wait 3", "mouseup 0", "wait 2", "screen",
                "waitsec 40", "screen"));
            var screens = Play.Screens(output);

            Assert.Contains("button " + Village.Menu + "CollectionFilter/Trees", screens[0]);
            Assert.Equal("Wood", Play.Text(screens[1], "ResourceBoxPrefab(Clone)[0]/NameLabel"));
            Assert.True(Wood(screens[1]) >= Wood(screens[0]) + 10, $"wood {Wood(screens[0])} -> {Wood(screens[1])}");
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>
        /// Each harvest filter marks only its kind among the start plants around the storage (the
        /// stone deposit is mined by a quarry, not harvested; the sapling is not grown).
        /// </summary>
        [Theory]
        [InlineData(null, "BerryBush,Boulder,Tree")]
        [InlineData("Trees", "Tree")]
        [InlineData("Edible", "BerryBush")]
        [InlineData("Stone", "Boulder")]
        public void EachHarvestFilterMarksOnlyItsKind(string filter, string marked)
        {
            World world = Village.Start();
            Village.Click(Village.Menu + "HarvestToolButton");
            if (filter != null)
                Village.Click(Village.Menu + "CollectionFilter/" + filter);

            Village.Drag(new GridPosition(22, 26), new GridPosition(41, 38));

            Assert.Equal(marked, string.Join(",", Plants(world, 22, 26, 41, 38).Where(IsMarked).Select(o => o.Settings.name).Distinct().OrderBy(n => n)));
        }

        /// <summary>The tool's negation takes the marks off again.</summary>
        [Fact]
        public void TheNegatedHarvestToolUnmarksPlants()
        {
            World world = Village.Start();
            Village.Click(Village.Menu + "HarvestToolButton");
            Village.Drag(new GridPosition(22, 26), new GridPosition(28, 37));
            Village.Click(Village.Menu + "CollectionFilter/Negate");
            Village.Drag(new GridPosition(22, 26), new GridPosition(28, 37));

            Assert.DoesNotContain(Plants(world, 22, 26, 28, 37), IsMarked);
        }

        /// <summary>
        /// The deconstruction tool cancels a site at once, and has a finished house torn down by a
        /// worker for half its cost (3 of its 6 wood), left as a stack where it stood; the total
        /// wood grows by that refund.
        /// </summary>
        [Fact]
        public void DeconstructionCancelsASiteAndTearsDownAHouseForHalfItsCost()
        {
            World world = Village.Start();
            OccupantSettings houseSettings = Village.Setting("House");
            GridPosition house = Village.Build(world, houseSettings, new GridPosition(26, 24));
            GridPosition site = Village.FreeSpot(world, houseSettings, new GridPosition(22, 24));
            Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, houseSettings, site));
            Village.Step();

            Village.Click(Village.Menu + "DestroyToolButton");
            Village.ClickCell(site);
            Assert.False(world.GetFieldOccupant(site, out _));

            ResourceSetting wood = Array.Find(Village.Settings.Resources, r => r.name == "Wood");
            int woodBefore = Total(world, wood);
            Village.ClickCell(house);
            Assert.Equal(FieldOccupantState.Deconstruction, Village.Occupant(world, house).State);
            for (int i = 0; i < 3000 && world.GetFieldOccupant(house, out FieldOccupant standing) && standing.Type == OccupantType.Building; i++)
                Village.Step();
            Village.Step();

            Assert.Equal(woodBefore + 3, Total(world, wood));
        }

        /// <summary>The disable tool stops the storage, its negation starts it again.</summary>
        [Fact]
        public void TheDisableToolDisablesABuildingAndItsNegationEnablesIt()
        {
            World world = Village.Start();
            Village.Click(Village.Menu + "DisableToolButton");

            Village.Drag(Storage, Storage);
            bool disabled = Village.Occupant(world, Storage).Disabled;
            Village.Click(Village.Menu + "DisableFilter/Negate");
            Village.Drag(Storage, Storage);

            Assert.True(disabled);
            Assert.False(Village.Occupant(world, Storage).Disabled);
        }

        /// <summary>The priority tool gives what its filter's button says; negated it takes the priority away.</summary>
        [Theory]
        [InlineData("PrioMiddle", 2)]
        [InlineData("Negate", 0)]
        public void ThePriorityToolSetsTheChosenPriority(string button, int priority)
        {
            World world = Village.Start();
            GridPosition site = Village.FreeSpot(world, Village.Setting("House"), new GridPosition(26, 24));
            Assert.True(FieldOccupantSystem.TryPlacingOccupant(world, Village.Setting("House"), site));
            Village.Step();
            Village.Click(Village.Menu + "PriorityToolButton");
            Village.ClickCell(site);
            Village.Click(Village.Menu + "PriorityFilter/" + button);

            Village.ClickCell(site);

            Assert.Equal(priority, world.GetPriority(Village.Occupant(world, site).ID));
        }

        /// <summary>A damaged storage marked with the repair tool gets its materials and is repaired by the workers.</summary>
        [Fact]
        public void TheRepairToolHasADamagedBuildingRepaired()
        {
            World world = Village.Start();
            FieldOccupantSystem.DamageBuilding(world, Village.Occupant(world, Storage));
            Village.Step();
            Assert.Equal(FieldOccupantState.Damaged, Village.Occupant(world, Storage).State);

            Village.Click(Village.Menu + "RepairToolButton");
            Village.ClickCell(Storage);
            FieldOccupantState marked = Village.Occupant(world, Storage).State;
            for (int i = 0; i < 3000 && Village.Occupant(world, Storage).State != FieldOccupantState.Complete; i++)
                Village.Step();

            Assert.Equal(FieldOccupantState.MaterialGather, marked);
            Assert.Equal(FieldOccupantState.Complete, Village.Occupant(world, Storage).State);
        }

        /// <summary>A resource in the slots of the world and in the workers' hands.</summary>
        private static int Total(World world, ResourceSetting resource) =>
            world.GlobalResources[(int)resource.ResourceID].ResourceAmount
            + world.Workers.Values.Where(w => w.CarryingResource == resource.ResourceID).Sum(w => w.CarryAmount);

        private static FieldOccupant[] Plants(World world, int x0, int y0, int x1, int y1) =>
            Enumerable.Range(0, world.FieldOccupants.Count).Select(i => world.FieldOccupants.GetByIndex(i))
                .Where(o => o.Type == OccupantType.Plant && o.Position.X >= x0 && o.Position.X <= x1 && o.Position.Y >= y0 && o.Position.Y <= y1)
                .ToArray();

        /// <summary>A standing plant can be called back exactly when it is marked for collection.</summary>
        private static bool IsMarked(FieldOccupant occupant) => WorldUtil.CanBeCancelled(occupant);
    }
}
