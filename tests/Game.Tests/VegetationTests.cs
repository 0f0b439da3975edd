using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class VegetationTests
    {
        /// <summary>A field's PoisonCount (the world keeps its fields behind a pointer).</summary>
        private static unsafe byte PoisonCount(World world, GridPosition cell) => world.Field(cell)->PoisonCount;

        private static List<FieldOccupant> Plants(World world, params string[] names)
        {
            var plants = new List<FieldOccupant>();
            for (int i = 0; i < world.FieldOccupants.Count; i++)
            {
                FieldOccupant occupant = world.FieldOccupants.GetByIndex(i);
                if (names.Contains(occupant.Settings.name) && occupant.State != FieldOccupantState.Delete)
                    plants.Add(occupant);
            }
            return plants;
        }

        /// <summary>Runs the game at full speed until the game time has passed the given time.</summary>
        private static void RunUntil(World world, double time)
        {
            EngineHost.TapKey(KeyCode.Alpha3);
            for (int i = 0; i < 20000 && world.Time.Time < time; i++)
                Village.Step();
            Village.Step(3);
        }

        [Fact]
        public void BushesSpawnOnFreeGroundWhenTheirCooldownIsUpAndASaplingGrowsIntoATree()
        {
            World world = Village.Start();
            VegetationSetting bushes = Village.Settings.Vegetations.Single();
            Assert.InRange(world.NextVegetationSpawns[0] - world.Time.Time, bushes.SpawnCooldown.Min - 1, bushes.SpawnCooldown.Max);
            var before = new HashSet<FieldOccupantID>(Plants(world, "BerryBush", "Sapling").Select(p => p.ID));
            GridPosition saplingCell = Plants(world, "Sapling").First().Position;
            // A sapling grows in at most its longest growth duration.
            double grown = world.Time.Time + Village.Setting("Sapling").Plant.LifeCycle.Growth.GrowthDuration.Max + 1;

            RunUntil(world, world.NextVegetationSpawns[0] + 1);
            FieldOccupant spawned = Plants(world, "BerryBush", "Sapling").Single(p => !before.Contains(p.ID));
            Assert.Contains(spawned.Position, world.AnimalRegions[(int)bushes.Region].Positions);
            Assert.Equal(spawned.ID, Village.Occupant(world, spawned.Position).ID);

            RunUntil(world, grown);
            Assert.Equal("Tree", Village.Occupant(world, saplingCell).Settings.name);
        }

        /// <summary>
        /// A poison weed poisons the cells around it, one ring wide, while it stands; weeds next
        /// to each other add up, and a removed one takes its share back.
        /// </summary>
        [Fact]
        public void APoisonWeedPoisonsTheGroundAroundItUntilItIsGone()
        {
            World world = Village.Start();
            OccupantSettings weed = Village.Setting("PoisonWeed");
            GridPosition a = FreeCell(world, weed), b = new GridPosition(a.X + 1, a.Y);
            WorldUtil.CreateFieldOccupant(world, weed, a, FieldOccupantState.Complete, false, 0);
            WorldUtil.CreateFieldOccupant(world, weed, b, FieldOccupantState.Complete, false, 0);
            Village.Step(3);

            Assert.Equal(2, PoisonCount(world, new GridPosition(a.X, a.Y + 1)));
            Assert.Equal(1, PoisonCount(world, new GridPosition(a.X - 1, a.Y - 1)));
            Assert.Equal(1, PoisonCount(world, new GridPosition(b.X + 1, b.Y)));
            Assert.Equal(0, PoisonCount(world, new GridPosition(a.X - 2, a.Y)));

            WorldUtil.DeleteOccupant(world, Village.Occupant(world, b));
            Village.Step(3);
            Assert.Equal(1, PoisonCount(world, new GridPosition(a.X, a.Y + 1)));
            Assert.Equal(0, PoisonCount(world, new GridPosition(b.X + 1, b.Y)));
        }

        /// <summary>
        /// The workers idling by the storage once the start's work is done, with a poison weed put
        /// next to them, are poisoned within seconds, then badly poisoned, and die of it once badly
        /// poisoned for PoisonKillTime.
        /// </summary>
        [Fact]
        public void WorkersOnGroundAPoisonWeedPoisonsDieOfItLeftAlone()
        {
            World world = Village.Start();
            RunUntil(world, 60);
            OccupantSettings weed = Village.Setting("PoisonWeed");
            GridPosition at = new GridPosition(world.Workers.Values.First().Position);
            GridPosition next = Enumerable.Range(0, 9).Select(i => new GridPosition(at.X + i % 3 - 1, at.Y + i / 3 - 1))
                .First(c => WorldUtil.IsGridRegionFree(world, c, new GridPosition(1, 1), weed.Region));
            WorldUtil.CreateFieldOccupant(world, weed, next, FieldOccupantState.Complete, false, 0);
            double start = world.Time.Time, killTime = Village.Settings.UpkeepSettings.PoisonKillTime;

            RunUntil(world, start + 8);
            Assert.All(world.Workers.Values, w => Assert.Equal(1, w.Poison));
            Assert.Equal(5, world.Upkeep.PoisonedVillagerCount);
            RunUntil(world, start + killTime);
            Assert.All(world.Workers.Values, w => Assert.Equal((false, 2), (w.IsDead, w.Poison)));
            RunUntil(world, start + killTime + 15);
            Assert.All(world.Workers.Values, w => Assert.Equal((true, EWorkerDeathReason.Poisoned), (w.IsDead, w.DeathReason)));
        }

        /// <summary>A cell with free ground around it (no weed near enough to have poisoned it), and free to its right.</summary>
        private static GridPosition FreeCell(World world, OccupantSettings weed)
        {
            foreach (GridPosition cell in world.AnimalRegions[(int)weed.Region].Positions)
            {
                var area = new GridPosition(cell.X - 3, cell.Y - 3);
                if (WorldUtil.IsGridRegionFree(world, area, new GridPosition(8, 7), weed.Region))
                    return new GridPosition(cell.X, cell.Y);
            }
            throw new InvalidOperationException("no free ground");
        }
    }
}
