using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class FeedbackTests
    {
        private const string Panel = "UIRoot/UserReportPanel/";

        [Fact]
        public void AReportFromTheTopBarGoesToTheBoardListOfItsCategoryWithItsAttachments()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "click " + Play.TopBar + "UserReportButton", "wait 5",
                "click " + Panel + "CategoryChooser/RightButton",
                "click " + Panel + "SummaryInputField", "type Trees vanish!",
                "click " + Panel + "DescriptionInputField", "type They vanish at dawn -dev", "wait 1", "screen",
                "click " + Panel + "SendButton", "wait 10", "screen",
                "click " + Panel + "InfoBox/CloseButton", "wait 5", "screen"));
            List<string> screens = Play.Screens(output);

            Assert.Equal("Feedback", Play.Text(screens[0], Panel + "CategoryChooser/ValueLabel"));
            Assert.Equal("Sent. Thank you!", Play.Text(screens[1], Panel + "InfoBox/Text"));
            Assert.DoesNotContain(Panel, screens[2]);

            // One card on the Feedback list: the title, the description with the game and system
            // details, the "dev bug" label for "-dev", the screenshot, the save under the title's
            // word characters, the settings and the controls files.
            string card = Directory.GetDirectories(Path.Combine(run.PersistentDataPath, "Trello", "cards")).Single();
            JObject json = JObject.Parse(File.ReadAllText(Path.Combine(card, "card.json")));
            Assert.Equal("Trees vanish!", (string)json["name"]);
            Assert.Equal("list-feedback", (string)json["idList"]);
            Assert.Contains("label-dev", json["idLabels"].Values<string>());
            Assert.Contains("They vanish at dawn -dev", (string)json["desc"]);
            Assert.Contains("Difficulty: Normal", (string)json["desc"]);
            Assert.True(File.Exists(Path.Combine(card, "screenshot.png")));
            Assert.Equal(new[] { "control.json", "Settings.ini", "Treesvanish.onbu" },
                Directory.GetFiles(Path.Combine(card, "attachments")).Select(Path.GetFileName).OrderBy(f => f.ToLowerInvariant()));
            // The temporary save and screenshot are gone and nothing waits to be resent.
            Assert.False(Directory.Exists(Path.Combine(run.PersistentDataPath, "Temporary")));
            Assert.Empty(Directory.GetDirectories(run.PersistentDataPath, "feedback-*"));
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>
        /// The pause menu's button opens the form on the Feedback category, without a screenshot;
        /// Send is offered only once both the title and the text are filled in, and the card gets
        /// the save, the settings and the controls files.
        /// </summary>
        [Fact]
        public void ThePauseMenuOpensTheFeedbackFormWhichSendsOnlyWithATitleAndAText()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "key Escape", "wait 2", "click UIRoot/PauseMenu/FeedbackButton", "wait 5",
                "click " + Panel + "DescriptionInputField", "type No title here", "wait 1", "screen",
                "click " + Panel + "SendButton",
                "click " + Panel + "SummaryInputField", "type A title", "wait 1", "screen",
                "click " + Panel + "SendButton", "wait 10"));
            List<string> screens = Play.Screens(output);

            Assert.Equal("Feedback", Play.Text(screens[0], Panel + "CategoryChooser/ValueLabel"));
            Assert.DoesNotContain("button " + Panel + "SendButton", screens[0]);
            Assert.Contains("[player] nothing to click at " + Panel + "SendButton", output);
            Assert.Contains("button " + Panel + "SendButton", screens[1]);
            string card = Directory.GetDirectories(Path.Combine(run.PersistentDataPath, "Trello", "cards")).Single();
            Assert.Equal(new[] { "Atitle.onbu", "control.json", "Settings.ini" },
                Directory.GetFiles(Path.Combine(card, "attachments")).Select(Path.GetFileName).OrderBy(f => f.ToLowerInvariant()));
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>
        /// A board configured to store reports locally gets a feedback folder instead of a card; the
        /// next start, with the upload configured, sends the folder as a card and removes it.
        /// </summary>
        [Fact]
        public void AReportStoredLocallyIsSentOnTheNextStart()
        {
            Village.Start();
            string data = Application.persistentDataPath;
            foreach (string dir in Directory.GetDirectories(data, "feedback-*").Concat(Directory.GetDirectories(data, "Trello")))
                Directory.Delete(dir, true);
            UserReportPanel panel = Object.FindObjectOfType<UIRoot>().UserReportPanel;
            panel.Config.StoreLocal = true;

            Village.Click(Play.TopBar + "UserReportButton");
            Village.Step(5);
            Village.Click(Panel + "SummaryInputField");
            EngineHost.TypeText("Stored report");
            Village.Click(Panel + "DescriptionInputField");
            EngineHost.TypeText("Kept until the next start");
            Village.Step(2);
            Village.Click(Panel + "SendButton");
            Village.Step(10);

            string folder = Directory.GetDirectories(data, "feedback-*").Single();
            Assert.Equal(new[] { "Stored report", "Bugs (EF)", "list-bugs" }, File.ReadAllLines(Path.Combine(folder, "reportMeta.txt")));
            Assert.Contains("Kept until the next start", File.ReadAllText(Path.Combine(folder, "report.txt")));
            Assert.False(Directory.Exists(Path.Combine(data, "Trello")));

            // A start that still stores locally keeps the folder and leaves the form free to use.
            Village.Start();
            Village.Step(10);
            Assert.True(Directory.Exists(folder));
            Assert.False(Object.FindObjectOfType<UIRoot>().UserReportPanel.IsSubmitting());

            // The next start, with the upload configured (the loaded asset is the one object of the run).
            panel.Config.StoreLocal = false;
            Village.Start();
            Village.Step(10);

            Assert.False(Directory.Exists(folder));
            string card = Directory.GetDirectories(Path.Combine(data, "Trello", "cards")).Single();
            JObject json = JObject.Parse(File.ReadAllText(Path.Combine(card, "card.json")));
            Assert.Equal("Stored report", (string)json["name"]);
            Assert.Equal("list-bugs", (string)json["idList"]);
            Assert.Contains("Storedreport.onbu", Directory.GetFiles(Path.Combine(card, "attachments")).Select(Path.GetFileName));
        }
    }
}
