using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class CameraTests
    {
        /// <summary>The x, y, z of the listing's camera position.</summary>
        private static float[] Position(string screen)
        {
            string line = Play.Camera(screen);
            int start = line.IndexOf("pos=(") + 5;
            return line.Substring(start, line.IndexOf(')') - start).Split(", ")
                .Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        [Fact]
        public void MovementKeysPanScrollZoomsAndViewKeysSwitchViewsWithATransition()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "screen", "down D", "wait 30", "up D", "wait 10", "screen",
                "scroll 100", "wait 30", "screen",
                "key F2", "wait 2", "screen", "wait 90", "screen",
                "key F3", "wait 90", "screen",
                "key F1", "wait 120", "screen"));
            List<string> screens = Play.Screens(output);
            float[] start = Position(screens[0]), panned = Position(screens[1]), zoomed = Position(screens[2]);

            // D pans right; scrolling up zooms in (lower and closer).
            Assert.True(panned[0] > start[0] + 1f);
            Assert.Equal(start[1], panned[1], 2);
            Assert.True(zoomed[1] < panned[1] - 1f);
            // F2: the camera starts moving, then the creature view shows it from far above the village.
            float[] moving = Position(screens[3]), creature = Position(screens[4]), overview = Position(screens[5]);
            Assert.NotEqual(Play.Camera(screens[2]), Play.Camera(screens[3]));
            Assert.True(moving[1] < creature[1]);
            Assert.True(creature[1] > 100f);
            // F3: the overview is higher still; F1 comes back down to the village where it was.
            Assert.True(overview[1] > creature[1]);
            Assert.All(Position(screens[6]).Zip(zoomed), p => Assert.Equal(p.Second, p.First, 0.1f));
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>Panning stops at the village's bounds, and a view key during a transition is ignored.</summary>
        [Fact]
        public void PanningStopsAtTheBoundsAndAViewKeyDuringATransitionIsIgnored()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "down D", "wait 300", "up D", "wait 30", "screen",
                "key F2", "wait 2", "key F3", "wait 120", "screen", "key F3", "wait 120", "screen"));
            List<string> screens = Play.Screens(output);

            Assert.Equal(64f, Position(screens[0])[0], 1);
            Assert.True(Position(screens[1])[1] < Position(screens[2])[1]);
        }

        /// <summary>A drag with the middle button ends with a view switch: back in the village, moving the mouse leaves the camera where it is.</summary>
        [Fact]
        public void ADragHeldThroughAViewSwitchEndsThere()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "mouse 960 540", "mousedown 2", "wait 2", "key F2", "wait 90", "mouseup 2", "key F1", "wait 120", "screen",
                "mouse 700 300", "wait 10", "screen"));
            List<string> screens = Play.Screens(output);

            Assert.Equal(Play.Camera(screens[0]), Play.Camera(screens[1]));
        }
    }
}
