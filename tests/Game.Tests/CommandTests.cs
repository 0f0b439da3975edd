using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class CommandTests
    {
        private const string Horn = "UIRoot/AnimalInteractionDisplay/HornCommandParent/";
        private const string Direction = "UIRoot/WorldMapLocationDisplay/DirectionButton/";

        /// <summary>
        /// With a horn tower built from the menu, the animal view offers the horn commands: eating is
        /// refused away from food (the log gives the reason, the button waits out its cooldown), and
        /// once the refusal's cooldown is over, resting is obeyed: the walking creature sits down.
        /// </summary>
        [Fact]
        public void HornCommandsAreRefusedWithTheirReasonAndCooldownOrObeyedByTheCreature()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "click " + Village.Menu + "MainButton", "wait 2",
                "click " + Village.Menu + "BuildingButtonContainer/BuildingButtonPrefab(Clone)[6]/BuildButton", "wait 2",
                "mouse 691 411", "wait 2", "mouseclick 0", "wait 2",
                "key Alpha3", "waitsec 40", "click " + Play.TopBar + "AnimalViewButton", "wait 60", "screen",
                "click " + Horn + "Eat/Button", "wait 2", "screen",
                "waitsec 3", "click " + Horn + "Rest/Button", "waitsec 8", "screen"));
            List<string> screens = Play.Screens(output);

            Assert.Equal("Eat", Play.Text(screens[0], Horn + "Eat/NameLabel"));
            Assert.Contains("button " + Horn + "Eat/Button", screens[0]);
            Assert.Contains("TextLabel: Onbu Rejection Cannot Reach Food", screens[1]);
            Assert.DoesNotContain("button " + Horn + "Eat/Button", screens[1]);
            Assert.Contains("button " + Horn + "Rest/Button", screens[1]);
            string afterRest = screens[2].Substring(screens[2].LastIndexOf("Onbu Rejection Cannot Reach Food"));
            Assert.Contains("TextLabel: Onbu Accept Command", afterRest);
            Assert.Contains("TextLabel: Onbu State Sit", afterRest.Substring(afterRest.IndexOf("Onbu Accept Command")));
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>
        /// At the next crossroad of the map the route buttons ask the creature: a draw from the
        /// command's trust range at most its trust is obeyed and fixes the path; otherwise the button
        /// shows the refusal and the cooldown's time left, and the creature keeps choosing.
        /// </summary>
        [Theory]
        [InlineData(1f, true)]
        [InlineData(0f, false)]
        public void TheRouteAtACrossroadIsTakenOnlyWhenTheTrustCheckPasses(float trust, bool accepted)
        {
            World world = AtTheNextCrossroad();
            // Viewer polls off: with Twitch connected they would decide instead of the trust check.
            GameSettings.Instance.TwitchOnbuDecisions = false;
            try
            {
                world.Animal.Stats[AnimalSystem.Trust] = trust;
                Village.Click(Direction + "Button");
                string screen = EngineHost.ScreenListing();

                // The north button asks for the top path; only an obeyed command fixes it.
                Assert.Equal(accepted, world.WorldMap.IsFuturePathSelected);
                Assert.True(world.WorldMap.IsTopPathSelected);
                // Either answer locks the route buttons for a while.
                Assert.DoesNotContain("button " + Direction + "SouthButton", screen);
                Assert.EndsWith(accepted ? "TextLabel: Onbu Accept Command" : "TextLabel: Onbu Rejection Low Trust",
                    screen.Split('\n').Last(l => l.Contains("LogPanel/EntryContainer/") && l.Contains("/TextLabel: ")));
                if (accepted)
                {
                    Assert.Equal("Choose the path", Play.Text(screen, "UIRoot/WorldMapLocationDisplay/DescriptionLabel"));
                }
                else
                {
                    Assert.Equal("Onbu Rejection Low Trust", Play.Text(screen, Direction + "DescriptionLabel"));
                    Assert.Matches(@"00:0\d", Play.Text(screen, Direction + "WarningLabel"));
                    Assert.DoesNotContain("button " + Direction + "Button", screen);
                }
            }
            finally
            {
                GameSettings.Instance.TwitchOnbuDecisions = true;
            }
        }

        /// <summary>
        /// An obeyed route command sends the creature the other way than it would pick itself: the
        /// map shows the chosen branch beyond the crossroad, and once the creature has passed the
        /// crossroad it walks that branch and the choice is cleared.
        /// </summary>
        [Fact]
        public void AnObeyedRouteChoiceChangesTheWayTheCreatureWalks()
        {
            World world = AtTheNextCrossroad();
            GameSettings.Instance.TwitchOnbuDecisions = false;
            try
            {
                WorldMap map = world.WorldMap;
                MapTile crossroad = map.NextWaypoint;
                float Beyond() => map.CurrentPath[map.CurrentPath.IndexOf(map.NextWaypoint) + 1].Position.z;
                bool ownTop = Beyond() > crossroad.Position.z;
                world.Animal.Stats[AnimalSystem.Trust] = 1f;
                Village.Click(Direction + (ownTop ? "SouthButton" : "Button"));

                Assert.True(map.IsFuturePathSelected);
                Assert.Equal(!ownTop, Beyond() > crossroad.Position.z);
                MapTile chosen = map.CurrentPath[map.CurrentPath.IndexOf(map.NextWaypoint) + 1];
                Assert.Equal(chosen.Position, chosen.Model.transform.position);

                map.DistanceTravelled = crossroad.Position.x + 50f;
                Village.Step(2);
                Assert.Equal(crossroad.Position, map.CurrentTile.Position);
                Assert.Equal(chosen.Position, map.NextTile.Position);
                Assert.False(map.IsFuturePathSelected);
                Assert.Equal((crossroad.Position.z + chosen.Position.z) / 2f, map.PlayerPosition.z, 2);
            }
            finally
            {
                GameSettings.Instance.TwitchOnbuDecisions = true;
            }
        }

        /// <summary>
        /// Horn commands inside the cooldown of a refusal are ignored whatever the trust, and enough
        /// of them annoy the creature, which costs trust.
        /// </summary>
        [Fact]
        public void CommandsInsideARefusalsCooldownAreIgnoredAndSpammingThemCostsTrust()
        {
            World world = Village.Start();
            AnimalStatSettings settings = Village.Settings.AnimalStatSettings;
            world.Animal.Stats[AnimalSystem.Trust] = 1f;
            Village.Step();
            float trust = world.Animal.Stats[AnimalSystem.Trust];

            for (int i = 0; i < settings.HornCommandSpamCount; i++)
            {
                world.Animal.LastCommandRejectedTime = world.Time.Time;
                world.Animal.LastHornCommand = AnimalMovementState.Walking;
                Village.Step();
                Assert.Equal(i < settings.HornCommandSpamCount - 1 ? "OnbuRejectionIgnored" : "OnbuRejectionAnnoyed",
                    world.Animal.LastCommandRejectedReason.name);
            }

            Assert.Equal(AnimalMovementState.None, world.Animal.LastAcceptedCommand);
            Assert.True(world.Animal.Stats[AnimalSystem.Trust] <= trust - settings.HornCommandSpamTrustDamage + 0.01f);
        }

        /// <summary>
        /// A horn tower stands, the creature has walked on until the next point of its route is a
        /// crossroad, and the player has opened it on the map.
        /// </summary>
        private static World AtTheNextCrossroad()
        {
            World world = Village.Start();
            WorldUtil.CreateFieldOccupant(world, Village.Setting("HornTower"), new GridPosition(24, 27), FieldOccupantState.Complete);
            // The buttons start on the cooldown of the last direction (none yet, at time 0).
            Village.Step(330);
            for (int i = 0; i < 20 && !world.WorldMap.NextWaypoint.Model.IsWaypoint; i++)
            {
                world.WorldMap.DistanceTravelled += 100f;
                Village.Step(2);
            }
            Village.Click(Play.TopBar + "MapViewButton");
            Village.Step(60);
            Village.ClickOnMap(world.WorldMap.NextWaypoint.Model.transform.position);
            Assert.Contains("button " + Direction + "Button", EngineHost.ScreenListing());
            return world;
        }
    }
}
