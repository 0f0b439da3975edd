using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class QuakeTests
    {
        private static readonly GridPosition Storage = new GridPosition(33, 33);

        /// <summary>Every building roll collapses: the quake's circle decides alone what is hit.</summary>
        private static void EveryRollCollapses()
        {
            foreach (BuildingCollapseProbabilitySetting intensity in Village.Settings.Environment.BuildingCollapseProbability)
                for (int i = 0; i < intensity.CollapseProbability.Length; i++)
                    intensity.CollapseProbability[i] = 1f;
        }

        /// <summary>
        /// The spore cloud's "shake it off" outcome (the Earthquake event) shakes the creature: the
        /// buildings around its epicenter collapse, and the log says so.
        /// </summary>
        [Fact]
        public void AnEventsQuakeCollapsesTheBuildingsAroundItsEpicenter()
        {
            World world = Village.Start();
            EveryRollCollapses();
            GlobalEventSystem.ScheduleEvent(world, Village.Settings.EventSettings.Single(e => e.name == "Earthquake"));
            Village.Step(3);
            Assert.Equal(FieldOccupantState.Damaged, Village.Occupant(world, Storage).State);
            Assert.Contains("TextLabel: Storage collapsed.", EngineHost.ScreenListing());
        }

        /// <summary>
        /// Trust below its threshold has the creature shake, and a full sneeze stat has it sneeze;
        /// either way the quake runs once the animation has played its delay, with its notice, and
        /// a sneeze empties the sneeze stat.
        /// </summary>
        [Theory]
        [InlineData("Trust", 0.05f, "Onbu Reaction Shake Low Trust")]
        [InlineData("Sneeze", 1f, "Onbu Reaction Sneeze")]
        public void TheCreatureQuakesWhenItsTrustIsLowOrItSneezes(string stat, float value, string notice)
        {
            World world = Village.Start();
            // Past the minimum time between quakes, counted from the start.
            Village.Step((int)(Village.Settings.Environment.MinTimeBetweenQuakes * 30) + 30);
            short id = Village.Settings.AnimalStats.Single(s => s.name == stat).ID;
            world.Animal.Stats[id] = value;
            Village.Step(2);
            Assert.True(world.Animal.NextQuake.ShouldTriggerQuake);
            if (stat == "Trust")
                Assert.Equal(AnimalMovementState.Shaking, world.Animal.TargetMovementState);

            Village.Step(12 * 30);

            Assert.False(world.Animal.NextQuake.ShouldTriggerQuake);
            Assert.True(world.Animal.LastQuakeTime > Village.Settings.Environment.MinTimeBetweenQuakes);
            Assert.Contains("TextLabel: " + notice, EngineHost.ScreenListing());
            if (stat == "Sneeze")
                Assert.True(world.Animal.Stats[id] < 0.1f);
        }

        /// <summary>
        /// A quake whose region count is 0 (or more than it may pick) shakes the whole creature. Its
        /// epicenter is drawn among the complete buildings; only those within its radius collapse,
        /// an indestructible one never.
        /// </summary>
        [Theory]
        [InlineData(0, 40, false, 2)]
        [InlineData(3, 2, false, 1)]
        [InlineData(1, 40, true, 1)]
        public void AQuakeHitsTheBuildingsWithinItsRadiusOfTheEpicenterInItsRegions(int regions, int radius, bool indestructible, int damaged)
        {
            World world = Village.Start();
            EveryRollCollapses();
            GridPosition far = new GridPosition(12, 12);
            OccupantSettings house = Village.Setting("House");
            house.Building.Indestructable = indestructible;
            WorldUtil.CreateFieldOccupant(world, house, far, FieldOccupantState.Complete);
            Village.Step();
            var setting = new EarthquakeSetting
            {
                PossibleRegions = new[] { AnimalRegionType.FullAnimal },
                NumberOfRegionsRange = new RangeInt { Min = regions, Max = regions },
                EpicentersPerRegionRange = new RangeInt { Min = 1, Max = 1 },
                RadiusPerEpicenterRange = new RangeInt { Min = radius, Max = radius },
                Intensity = AnimalQuakeIntensity.Medium,
            };

            AnimalSystem.InitiateQuake(world, AnimalQuakeType.ShakeBiome, setting, true, false);
            Village.Step();

            Assert.Equal(new[] { AnimalRegionType.FullAnimal }, world.Animal.NextQuake.AffectedRegions);
            FieldOccupantState[] states = { Village.Occupant(world, Storage).State, Village.Occupant(world, far).State };
            Assert.Equal(damaged, states.Count(s => s == FieldOccupantState.Damaged));
            if (indestructible)
                Assert.Equal(FieldOccupantState.Complete, states[1]);
        }
    }
}
