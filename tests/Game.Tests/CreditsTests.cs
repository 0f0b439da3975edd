/*
 * Opens the credits from the start screen and captures four screen listings in turn: after the
 * panel opens, after a manual Up arrow press, after Play is pressed, and after Back is pressed. It
 * then checks the backer columns and the Play button's coming and going.
 */
using Xunit;

namespace Game.Tests
{
    public class CreditsTests
    {
        private const string Panel = "StartScreen/CreditsPanel/";

        [Fact]
        public void CreditsListTheBackersInTwoColumnsStopScrollingOnInputAndBackCloses()
        {
            using var run = new PlayerRun();
            string output = run.Run("wait 3", "click StartScreen/CreditsButton", "waitsec 2", "screen",
                "down UpArrow", "wait 1", "up UpArrow", "screen",
                "click " + Panel + "PlayButton", "wait 1", "screen",
                "click " + Panel + "BackButton", "wait 1", "screen");

            // Each listing ends with the "[/screen]" marker, so indexes 0 to 3 are the four
            // captures in command order.
            string[] screens = output.Split("[/screen]");
            Assert.Contains(Panel + "BackersParent/BackersTitlePrefab(Clone)/Title: Backers", screens[0]);
            // data/Credits/credits.txt: ten names on the left, the rest on the right.
            Assert.Contains(Panel + "BackersParent/BackersContainerPrefab(Clone)/BackersRectLeft: Ada Lindqvist\\nBruno Okafor", screens[0]);
            // Names are joined with a literal backslash-n, and a real line break ends the listing
            // line, so this matches only a column that ends with this name.
            Assert.Contains("Jonas Berg\\n\n", screens[0]);
            Assert.Contains(Panel + "BackersParent/BackersContainerPrefab(Clone)/BackersRectRight: Kaito Mori\\nLena Vogel\\n\n", screens[0]);
            // Scrolling by hand stops the automatic scroll and offers to play it again.
            Assert.DoesNotContain(Panel + "PlayButton", screens[0]);
            Assert.Contains("button " + Panel + "PlayButton", screens[1]);
            // Pressing Play resumes the automatic scroll, so its button is gone again.
            Assert.DoesNotContain(Panel + "PlayButton", screens[2]);
            Assert.DoesNotContain(Panel, screens[3]);
            Assert.Contains("button StartScreen/CreditsButton", screens[3]);
        }
    }
}
