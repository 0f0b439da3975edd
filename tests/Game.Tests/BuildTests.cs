using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class BuildTests
    {
        private const string House = Village.Menu + "BuildingButtonContainer/BuildingButtonPrefab(Clone)[2]/BuildButton";

        /// <summary>
        /// The House from the menu: its tooltip lists its cost; a click on the storage is refused and
        /// keeps the placement, a click on free ground left of it places the site, and the workers
        /// bring the wood and build it until the log says it is finished.
        /// </summary>
        [Fact]
        public void AHouseChosenFromTheMenuIsPlacedOnFreeGroundOnlyAndBuiltByTheWorkers()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "click " + Village.Menu + "MainButton", "wait 2", "hover " + House, "wait 2", "screen",
                "click " + House, "wait 2",
                "mouse 990 563", "wait 2", "mouseclick 0", "wait 2",
                "mouse 691 411", "wait 2", "mouseclick 0", "wait 2",
                // A second place in case nature took the first; after a placement the click selects nothing.
                "mouse 760 330", "wait 2", "mouseclick 0", "wait 2", "screen",
                "waitsec 50", "screen"));
            var screens = Play.Screens(output);

            Assert.Equal("House", Play.Text(screens[0], "BuildingButtonPrefab(Clone)[2]/BuildingName"));
            Assert.Equal("Wood", Play.Text(screens[0], "BuildingToolTip/BuildingCostGrid/Wood/NameLabel"));
            Assert.Equal("6", Play.Text(screens[0], "BuildingToolTip/BuildingCostGrid/Wood/AmountLabel"));
            Assert.DoesNotContain("House is finished.", screens[1]);
            Assert.Single(screens[2].Split('\n'), l => l.EndsWith("TextLabel: House is finished."));
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>The cell under the mouse is where the camera's ray meets the ground, rounded; off the grid it is refused.</summary>
        [Theory]
        [InlineData(10f, 5f, 10, 15, true)]
        [InlineData(-10f, 5f, -10, 15, false)]
        public void TheCellUnderTheMouseIsWhereTheRayMeetsTheGround(float x, float z, int cellX, int cellY, bool onGrid)
        {
            World world = Village.Start();

            bool hit = InputSystem.GetGridPositionFromRay(world, new Vector3(x, 10f, z), new Vector3(0f, -0.5f, 0.5f), out GridPosition cell);

            Assert.Equal(onGrid, hit);
            Assert.Equal(new GridPosition(cellX, cellY), cell);
        }

        /// <summary>
        /// A 2x2 house needs all four cells free and on the grid (x -1: the free place nearest the
        /// storage); it then starts as a site waiting for its materials.
        /// </summary>
        [Theory]
        [InlineData(-1, 0, true)]
        [InlineData(33, 33, false)] // the storage
        [InlineData(63, 10, false)] // half off the grid
        public void AHouseIsPlacedOnlyWhereItsWholeFootprintIsFree(int x, int y, bool placed)
        {
            World world = Village.Start();
            OccupantSettings house = Village.Setting("House");
            GridPosition cell = x < 0 ? Village.FreeSpot(world, house, new GridPosition(28, 28)) : new GridPosition(x, y);

            Assert.Equal(placed, FieldOccupantSystem.TryPlacingOccupant(world, house, cell));
            Village.Step();

            if (placed)
                Assert.Equal(FieldOccupantState.MaterialGather, Village.Occupant(world, cell).State);
            else
                Assert.False(world.GetFieldOccupant(cell, out FieldOccupant there) && there.Settings.name == "House");
        }

        /// <summary>
        /// A farm (after the Farming research) shows the plot buttons; its plot tool, dragged over a
        /// wide area, takes the free cells around the farm, and none beyond its radius of 2.
        /// </summary>
        [Fact]
        public void AFarmsPlotToolTakesTheDraggedCellsWithinItsRadiusOnly()
        {
            World world = Village.Start();
            world.Research.ToggleResearch(System.Array.Find(Village.Settings.ResearchSettings, r => r.name == "Farming").ID, true);
            OccupantSettings farm = Village.Setting("Farm");
            GridPosition cell = Village.FreeSpot(world, farm, new GridPosition(26, 22));
            WorldUtil.CreateFieldOccupant(world, farm, cell, FieldOccupantState.Complete);
            Village.Step();
            Village.ClickOn(Village.Occupant(world, cell));
            var area = Enumerable.Range(-6, 14).SelectMany(dx => Enumerable.Range(-6, 14).Select(dy => new GridPosition(cell.X + dx, cell.Y + dy)))
                .Where(c => world.InBounds(c) && Free(world, c)).ToList();

            Village.Click("UIRoot/DetailDisplay/SectionContainer/PlotSection/AssignPlotButton");
            Village.Drag(new GridPosition(cell.X - 6, cell.Y - 6), new GridPosition(cell.X + 7, cell.Y + 7));

            var taken = area.Where(c => !Free(world, c)).ToList();
            Assert.NotEmpty(taken);
            Assert.All(taken, c => Assert.True(System.Math.Abs(c.X - cell.X) <= 3 && System.Math.Abs(c.Y - cell.Y) <= 3, c + " is beyond the radius"));
        }

        private static bool Free(World world, GridPosition cell) =>
            WorldUtil.IsGridRegionFreeAndNoPlot(world, cell, new GridPosition(1, 1), AnimalRegionType.FullAnimal, false);

        /// <summary>A road dragged from the menu gets a site on every cell of the path; dragging it again adds none.</summary>
        [Fact]
        public void ARoadDraggedOverFreeGroundGetsASiteOnEachCellOnce()
        {
            World world = Village.Start();
            Village.Click(Village.Menu + "MainButton");
            Village.Click(Village.Menu + "BuildingButtonContainer/BuildingButtonPrefab(Clone)[0]/BuildButton");

            GridPosition start = Village.FreeSpot(world, Village.Setting("Road"), new GridPosition(24, 22), 7);
            GridPosition end = new GridPosition(start.X + 6, start.Y);
            Village.Drag(start, end);
            int roads = Enumerable.Range(0, world.FieldOccupants.Count).Select(i => world.FieldOccupants.GetByIndex(i))
                .Count(o => o.Settings.name == "Road");
            Village.Drag(start, end);

            Assert.Equal(7, roads);
            for (int x = start.X; x <= end.X; x++)
                Assert.Equal("Road", Village.Occupant(world, new GridPosition(x, start.Y)).Settings.name);
            Assert.Equal(7, Enumerable.Range(0, world.FieldOccupants.Count).Count(i => world.FieldOccupants.GetByIndex(i).Settings.name == "Road"));
        }
    }
}
