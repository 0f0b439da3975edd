using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class WorldMapTests
    {
        private const string Location = "UIRoot/WorldMapLocationDisplay/";
        private const string Parties = "UIRoot/WorldMapUi/WorldMapScavengingPartyDisplay/";

        /// <summary>The creature walks on until a scavenging location of the given mission is on the path beyond the next crossroad.</summary>
        private static MapTile WalkUntilLocation(World world, string mission)
        {
            for (int i = 0; i < 100; i++)
            {
                MapTile tile = world.WorldMap.CurrentPath.FirstOrDefault(t => t.HasMission && t.Position.x > world.WorldMap.NextWaypoint.Position.x
                    && Village.Settings.ScavengingMissions[t.MissionId].name == mission);
                if (tile != null)
                    return tile;
                world.WorldMap.DistanceTravelled += 100f;
                Village.Step(2);
            }
            throw new Xunit.Sdk.XunitException("no " + mission + " on the route");
        }

        /// <summary>The point of the current path at a place (the route makes its points anew as the creature walks on).</summary>
        private static MapTile At(World world, MapTile tile) => world.WorldMap.CurrentPath.Single(t => t.Position == tile.Position);


        /// <summary>
        /// A new game from the start screen has a location on its route (its difficulty mode's
        /// missions are the game's own); clicked without a scout camp, it says no party is there.
        /// </summary>
        [Fact]
        public void ANewGamesMapShowsALocationThatAsksForAParty()
        {
            using var run = new PlayerRun();
            string screen = PlayerRun.LastScreen(run.Run(Play.Then(
                "click " + Play.TopBar + "MapViewButton", "wait 60", "mouse 1840 447", "wait 2", "mouseclick 0", "wait 3", "screen")));

            Assert.Contains("LocationUiPrefab(Clone)/NameLabel: Camp", screen);
            Assert.Contains(Location + "TitleLabel: Camp", screen);
            Assert.Contains(Location + "CantStartButtonBlank/ButtonBlankLabel: No party available", screen);
        }

        [Fact]
        public void ALocationOnTheMapSendsTheScoutsWhoComeBackWithItsGoods()
        {
            World world = Village.Start();
            GridPosition cell = new GridPosition(world.GridWidth / 2 - 6, world.GridHeight / 2 - 6);
            WorldUtil.CreateFieldOccupant(world, Village.Setting("ScoutCamp"), cell, FieldOccupantState.Complete);
            Village.Step(300);
            MapTile ruins = WalkUntilLocation(world, "Ruins");

            Village.Click(Play.TopBar + "MapViewButton");
            Village.Step(60);
            string screen = EngineHost.ScreenListing();
            Assert.Contains(": Ruins", screen);
            Assert.Matches(Parties + @"TravelText: [\d,]+ m", screen);
            Assert.Contains("button " + Parties + "PartyButtonContainer/PartyButtonPrefab(Clone)/Button", screen);

            ruins = At(world, ruins);
            Village.ClickOnMap(ruins.Model.transform.position);
            screen = EngineHost.ScreenListing();
            Assert.Contains(Location + "TitleLabel: Ruins", screen);
            Assert.Contains(Location + "DescriptionLabel: Old walls with goods left in them.", screen);
            Assert.Contains(Location + "ScavengingDetails/DurationLabel: ", screen);
            Assert.DoesNotContain("ButtonBlankLabel", screen);
            int woodBefore = ResourceSystem.GetAvailableResourceAmount(world, Village.Settings.Resources.Single(r => r.name == "Wood").ResourceID);

            Village.Click(Location + "StartExpeditionButton");
            Assert.True(ruins.MissionStarted);
            // An id, not the occupant: the occupants' storage moves when it grows.
            FieldOccupantID camp = Village.Occupant(world, cell).ID;
            Assert.Equal(2, Village.Occupant(world, cell).WorkerCount);
            Assert.Contains(Location + "ProgressBar/", EngineHost.ScreenListing());

            // At full speed the party forms, goes for the mission's time and comes back.
            EngineHost.TapKey(KeyCode.Alpha3);
            for (int i = 0; i < 5000 && FieldOccupantSystem.GetScavengingProgress(world, camp) >= 0f; i++)
                Village.Step();
            Assert.Equal(-1f, FieldOccupantSystem.GetScavengingProgress(world, camp));
            Village.Step(3);
            Assert.True(ResourceSystem.GetAvailableResourceAmount(world, Village.Settings.Resources.Single(r => r.name == "Wood").ResourceID) >= woodBefore + 4);

            // A location is scavenged once; it stays so while it is on the path.
            Village.ClickOnMap(world.WorldMap.PlayerPosition + new Vector3(0f, 0f, 300f));
            Village.ClickOnMap(At(world, ruins).Model.transform.position);
            Assert.Contains(Location + "CantStartButtonBlank/ButtonBlankLabel: Already scavenged", EngineHost.ScreenListing());

            // The parties and the distance travelled show on the map only.
            Village.Click(Play.TopBar + "VillageViewButton");
            Village.Step(60);
            Assert.DoesNotContain(Parties, EngineHost.ScreenListing());
        }

        /// <summary>
        /// A click on the map selects the point under the mouse and a click on nothing clears it: the
        /// next crossroad asks for a horn tower before a route can be chosen, a location without
        /// scouts says no party is there, and a camp's scouts come back to a decision that must be
        /// answered.
        /// </summary>
        [Fact]
        public void TheMapShowsWhatIsClickedAndScoutsOfACampComeBackToADecision()
        {
            World world = Village.Start();
            MapTile camp = WalkUntilLocation(world, "Camp");
            Village.Click(Play.TopBar + "MapViewButton");
            Village.Step(60);

            Village.ClickOnMap(world.WorldMap.NextWaypoint.Model.transform.position);
            string screen = EngineHost.ScreenListing();
            Assert.Same(world.WorldMap.NextWaypoint.Model, world.WorldMap.SelectedObject);
            Assert.Contains(Location + "DescriptionLabel: Build a horn tower", screen);
            Village.ClickOnMap(At(world, camp).Model.transform.position);
            Assert.Contains(Location + "TitleLabel: Camp", EngineHost.ScreenListing());
            Assert.Contains(Location + "CantStartButtonBlank/ButtonBlankLabel: No party available", EngineHost.ScreenListing());
            Assert.DoesNotContain("DurationLabel", EngineHost.ScreenListing());
            Assert.DoesNotContain(Location + "DirectionButton/", EngineHost.ScreenListing());
            Assert.DoesNotContain(Location + "StartExpeditionButton", EngineHost.ScreenListing());
            Village.ClickOnMap(world.WorldMap.PlayerPosition + new Vector3(0f, 0f, 300f));
            Assert.Null(world.WorldMap.SelectedObject);
            Assert.DoesNotContain(Location, EngineHost.ScreenListing());

            GridPosition cell = new GridPosition(world.GridWidth / 2 - 6, world.GridHeight / 2 - 6);
            WorldUtil.CreateFieldOccupant(world, Village.Setting("ScoutCamp"), cell, FieldOccupantState.Complete);
            Village.Step(300);
            Village.ClickOnMap(At(world, camp).Model.transform.position);
            Village.Click(Location + "StartExpeditionButton");
            // At full speed the party forms, travels for the mission's time and comes back.
            EngineHost.TapKey(KeyCode.Alpha3);
            for (int i = 0; i < 5000 && !world.GlobalEvents.ActiveEvents.Any(e => e.Type == EGlobalEventType.ScavengingMission); i++)
                Village.Step();
            Village.Step(3);
            Assert.Contains("UIRoot/DecisionPopup/TitleLabel: Camp Decision", EngineHost.ScreenListing());
        }
}
}
