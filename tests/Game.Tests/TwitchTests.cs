using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class TwitchTests
    {
        private const string Tab = "StartScreen/SettingsPanel/TwitchSettingsPanel/";

        /// <summary>
        /// The Twitch tab connects; then, at a crossroad with a horn tower, a route command goes to the
        /// viewers: each viewer's last vote (an option's text or number) counts, the majority picks,
        /// and a "No" sends the creature the other way. A world made afterwards names its workers after the chatters.
        /// </summary>
        [Fact]
        public void ACrossroadPollCountsEachViewersLastVoteAndLaterWorkersTakeChatNames()
        {
            const string Poll = "UIRoot/TwitchPollPopup/ChoicesParent/PollProgressPrefab(Clone)";
            Village.Start();
            try
            {
                // Connected from the start screen's Twitch tab; the sign-in outlasts the scene.
                EngineHost.LoadFirstScene(Player.Scenes.StartScreen);
                Village.Step(3);
                EngineHost.Click("StartScreen/DemoWelcomeScreen/OkButton");
                Village.Click("StartScreen/SettingsButton");
                Village.Click("StartScreen/SettingsPanel/TwitchButton");
                Assert.Equal("Not connected", Play.Text(EngineHost.ScreenListing(), Tab + "ConnectionStatus"));
                Village.Click(Tab + "ConnectToTwitchButton");
                Assert.Equal("Connected as " + Environment.UserName, Play.Text(EngineHost.ScreenListing(), Tab + "ConnectionStatus"));
                World world = Village.Start();
                WorldUtil.CreateFieldOccupant(world, Village.Setting("HornTower"), new GridPosition(world.GridWidth / 2 - 6, world.GridHeight / 2 - 6), FieldOccupantState.Complete);
                for (int i = 0; i < 100 && world.WorldMap.NextWaypoint == null; i++)
                {
                    world.WorldMap.DistanceTravelled += 100f;
                    Village.Step(2);
                }
                Village.Click(Play.TopBar + "MapViewButton");
                Village.Step(60);
                Vector3 point = UnityEngine.Object.FindObjectOfType<SceneReferences>().WorldMapCamera.WorldToScreenPoint(world.WorldMap.NextWaypoint.Model.transform.position);
                EngineHost.MousePosition = new Vector3(point.x, point.y, 0f);
                Village.Step(2);
                EngineHost.MouseButton(0, true);
                Village.Step(1);
                EngineHost.MouseButton(0, false);
                // The route buttons wait out the command cooldown.
                Village.Step(300);

                Village.Click("UIRoot/WorldMapLocationDisplay/DirectionButton/Button");
                foreach (var (nick, text) in new[] { ("ann", "yes"), ("bob", "1"), ("cid", "No"), ("bob", "  no "), ("dan", "maybe") })
                    Assert.True(Twitch.TwitchService.HostChat(nick, text));
                Village.Step(5);
                string screen = EngineHost.ScreenListing();
                Assert.Contains(Poll + "[0]/Title: Yes", screen);
                Assert.Contains(Poll + "[0]/PercentageText: 1 votes (33%)", screen);
                Assert.Contains(Poll + "[1]/PercentageText: 2 votes (67%)", screen);
                Assert.False(world.WorldMap.IsFuturePathSelected);

                // The poll runs 30 seconds, then the winner stays up for 3 more.
                Village.Step(30 * 31);
                Assert.True(world.WorldMap.IsFuturePathSelected);
                Assert.False(world.WorldMap.IsTopPathSelected);
                Village.Step(30 * 3);
                Assert.DoesNotContain("UIRoot/TwitchPollPopup/", EngineHost.ScreenListing());

                World next = Village.Start();
                string[] names = next.Workers.Values.Select(w => w.Name).ToArray();
                Assert.Subset(names.ToHashSet(), new HashSet<string> { "ann", "bob", "cid", "dan" });
            }
            finally
            {
                // The service stand-in keeps its sign-in for the process; the other tests start signed out.
                typeof(Twitch.TwitchService).GetField("_broadcaster", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }
    }
}
