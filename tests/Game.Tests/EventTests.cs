using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class EventTests
    {
        private const string Timer = "UIRoot/SideInformationHolder/DecisionHolderTransfrom/DecisionPrefab(Clone)/";
        private const string Popup = "UIRoot/DecisionPopup/";
        private const string FirstOption = Popup + "OptionParent/OptionPrefab(Clone)[0]/";

        /// <summary>
        /// The creature walks on until it is inside the first section of the route that holds the
        /// biome event; the biome system then starts it (an event with nothing left to do is over at once).
        /// </summary>
        private static GlobalEventData WalkInto(World world, string biomeEvent)
        {
            for (int i = 0; i < 50; i++)
            {
                MapTile tile = world.WorldMap.CurrentPath.FirstOrDefault(t => t.Section.Event != null && t.Section.Event.name == biomeEvent);
                world.WorldMap.DistanceTravelled = tile != null ? tile.Position.x + 10f : world.WorldMap.DistanceTravelled + 400f;
                Village.Step(3);
                if (tile != null)
                    break;
            }
            Assert.Equal(biomeEvent, world.BiomeTrack.CurrentBiomeEvent?.name);
            return world.GlobalEvents.ActiveEvents.FirstOrDefault(e => e.Type == EGlobalEventType.BiomeEvent);
        }

        private static float TimeLeft() => EngineHost.FindByPath(Timer + "TimeFill").GetComponent<Image>().fillAmount;

        [Fact]
        public void ABiomeEventOnTheRouteAsksItsDecisionFromTheSideDisplayAndTheAnswerAppliesItsOutcome()
        {
            World world = Village.Start();
            GlobalEventData spores = WalkInto(world, "SporeCloud");

            // Postponable: no pop-up of its own, a timer in the side display that runs down.
            Assert.DoesNotContain(Popup, EngineHost.ScreenListing());
            Assert.Contains("button " + Timer + "OpenButton", EngineHost.ScreenListing());
            float before = TimeLeft();
            Village.Step(30);
            Assert.InRange(TimeLeft(), 0.5f, before - 0.01f);

            Village.Click(Timer + "OpenButton");
            string screen = EngineHost.ScreenListing();
            Assert.Contains(Popup + "TitleLabel: Spore Cloud", screen);
            Assert.Contains(FirstOption + "DescriptionLabel: Spore Cloud Walk Through", screen);
            Assert.Contains(Popup + "TimeLabel: ", screen);

            Village.Click(FirstOption + "Button");
            Village.Step(2);
            Assert.True(spores.DecisionMade);
            Assert.Contains(world.StatusEffects.ActiveEffects, e => e.Setting.name == "PoisonCloud");
            Assert.DoesNotContain(Timer, EngineHost.ScreenListing());
            Assert.DoesNotContain(Popup, EngineHost.ScreenListing());
        }

        /// <summary>
        /// The travellers' trade needs wood: with enough, pressing it trades; without, it cannot be
        /// pressed, and the postponed decision runs out after its time taking the first answer that
        /// is possible (ignoring them).
        /// </summary>
        [Theory]
        [InlineData(5, true)]
        [InlineData(1000, false)]
        public void AnAnswerNeedsItsRequirementsAndAnExpiredDecisionTakesTheFirstPossibleOne(int woodNeeded, bool traded)
        {
            World world = Village.Start();
            GlobalEventSetting travellers = Village.Settings.EventSettings.Single(e => e.name == "Travellers");
            ((ResourceRequirement)travellers.Configuration.Decision.Answers[0].Requirements[0]).Amount = woodNeeded;
            GlobalEventData data = GlobalEventSystem.ScheduleEvent(world, travellers);
            Village.Step(3);

            Village.Click(Timer + "OpenButton");
            Assert.Contains(FirstOption + "DescriptionLabel: Travellers Trade", EngineHost.ScreenListing());
            Assert.Equal(traded, EngineHost.Click(FirstOption + "Button"));
            Village.Step(3);
            Assert.Equal(traded, data.DecisionMade);
            if (!traded)
            {
                // Postponed, it waits out its 60 seconds of game time.
                Village.Click(Popup + "PostponeButton");
                Village.Step(1700);
                Assert.False(data.DecisionMade);
                Village.Step(200);
                Assert.True(data.DecisionMade);
                Village.Step(3);
            }
            // The trade gives 5 to 10 knowledge; ignoring them gives none.
            Assert.Equal(traded, world.Research.KnowledgeAmount >= 5);
            Assert.DoesNotContain(Timer, EngineHost.ScreenListing());
            Assert.DoesNotContain(Popup, EngineHost.ScreenListing());
        }
    }
}
