using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class NotificationLogTests
    {
        private const string NewDay = "Day 1 begins.";

        private static NotificationLogPanel Log() => Object.FindObjectOfType<SceneReferences>().UIRoot.LogPanel;

        private static NotificationLogEntry[] Entries(NotificationLogPanel log) => log.EntryContainer.GetComponentsInChildren<NotificationLogEntry>();

        /// <summary>Runs at full speed until the log notes the next day.</summary>
        private static void UntilNewDay(NotificationLogPanel log)
        {
            EngineHost.TapKey(KeyCode.Alpha3);
            for (int i = 0; i < 3000 && !Entries(log).Any(e => e.TextLabel.text == NewDay); i++)
                Village.Step();
            Village.Step(3);
        }

        /// <summary>
        /// The creature's state changes, the new day and an event's supplies land in the log with
        /// what their callers name, each in its category's colours from data/, and the log scrolls
        /// down to the newest entry.
        /// </summary>
        [Fact]
        public void GameEventsAddEntriesInTheirCategoryColoursAndTheLogScrollsToTheNewest()
        {
            World world = Village.Start();
            NotificationLogPanel log = Log();
            GlobalEventSystem.ScheduleEvent(world, Village.Settings.EventSettings.Single(e => e.name == "SuppliesFound"));
            UntilNewDay(log);

            Assert.Contains(Entries(log), e => System.Text.RegularExpressions.Regex.IsMatch(e.TextLabel.text, @"^Supplies found: \d+ Wood, \d+ Berry\.$"));

            NotificationLogEntry day = Entries(log).First(e => e.TextLabel.text == NewDay);
            NotificationLogEntry creature = Entries(log).First(e => e.TextLabel.text.StartsWith("Onbu State"));
            var colours = Village.Settings.Notifications.CategoryColors;
            Assert.Equal(colours[(int)ELogCategory.General].SeverityColors[(int)ELogSeverity.Normal].BackgroundColor, day.Background.color);
            Assert.Equal(colours[(int)ELogCategory.Onbu].SeverityColors[(int)ELogSeverity.Normal].BackgroundColor, creature.Background.color);
            Assert.NotEqual(day.Background.color, creature.Background.color);
            Assert.Equal(0f, log.ScrollRect.verticalNormalizedPosition);
        }

        /// <summary>At its maximum count a new entry pushes out the oldest, on the screen and in the world's saved list.</summary>
        [Fact]
        public void AtItsMaximumCountTheLogDropsItsOldestEntryFromTheScreenAndTheWorld()
        {
            World world = Village.Start();
            NotificationLogPanel log = Log();
            log.MaxCount = 2;
            UntilNewDay(log);

            Assert.Equal(2, Entries(log).Length);
            Assert.Equal(2, world.Notifications.NotificationEntries.Count);
            Assert.Equal(Entries(log).Select(e => e.NotificationData), world.Notifications.NotificationEntries);
        }
    }
}
