using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class CreatureTests
    {
        private const string Log = "UIRoot/LogPanel/EntryContainer/";

        /// <summary>
        /// A new creature sleeps, wakes, walks and grows hungry on its own; the rings' tooltip follows
        /// the stat and starving turns the hunger ring critical with its notice. Unfed it dies:
        /// the dead-creature panel's ending slides lead to the game-over screen and back to the start.
        /// </summary>
        [Fact]
        public void TheCreatureLivesOnItsUpkeepUntilItStarvesAndTheGameOverLeadsBackToTheStart()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "hover UIRoot/AnimalStatusDisplay/Hunger/ToolTip", "wait 3", "screen",
                "key Alpha3", "waitsec 15", "screen", "waitsec 135", "hover UIRoot/AnimalStatusDisplay/Hunger/ToolTip", "wait 3", "screen",
                "waitsec 600", "screen",
                "click UIRoot/DeadOnbuPanel/ContinueButton", "wait 3", "screen",
                "click UIRoot/GameOverScreen/ContinueButton", "wait 10", "screen"));
            List<string> screens = Play.Screens(output);

            Assert.Equal("Hunger: 19%", Play.Text(screens[0], "UIRoot/ToolTip/ToolTipLabel"));
            Assert.NotEqual(Play.Text(screens[0], Play.TopBar + "HeartbeatLabel"), Play.Text(screens[1], Play.TopBar + "HeartbeatLabel"));
            Assert.Contains("TextLabel: Onbu State Wake Up", screens[1]);
            Assert.Contains("TextLabel: Onbu State Walk", screens[1]);
            Assert.Contains("TextLabel: Onbu Hunger Critical", screens[2]);
            Assert.True(int.Parse(Play.Text(screens[2], "UIRoot/ToolTip/ToolTipLabel").Split(' ')[1].TrimEnd('%')) > 75);

            Assert.Contains("TextLabel: Onbu State Die", screens[3]);
            Assert.Contains("button UIRoot/DeadOnbuPanel/ContinueButton", screens[3]);
            Assert.Contains("UIRoot/DeadOnbuPanel/", screens[3].Split('\n').First(l => l.StartsWith("text UIRoot/DeadOnbuPanel/")));
            // The reason is the upkeep that did the most damage (the route decides how much poison).
            Assert.Contains(Play.Text(screens[4], "UIRoot/GameOverScreen/GameOverReason"), new[] { "The creature starved.", "The creature was poisoned." });
            Assert.Contains("button StartScreen/StartGameButton", screens[5]);
            Assert.DoesNotContain("[exception]", output);
        }

        /// <summary>
        /// Per heartbeat: hunger below its threshold and poison above its threshold each cost health;
        /// in between nothing is lost.
        /// </summary>
        [Theory]
        [InlineData(0.05f, 0f, true, false)]
        [InlineData(0.5f, 0f, false, false)]
        [InlineData(0.5f, 0.6f, false, true)]
        public void AHeartbeatCostsHealthOnlyPastTheHungerAndPoisonThresholds(float hunger, float poison, bool starving, bool poisoned)
        {
            World world = Village.Start();
            AnimalStatSettings settings = Village.Settings.AnimalStatSettings;
            float[] stats = world.Animal.Stats;
            stats[AnimalSystem.Health] = 0.5f;
            stats[AnimalSystem.Hunger] = hunger;
            stats[AnimalSystem.Poison] = poison;
            stats[AnimalSystem.Energy] = 0.5f;
            world.Animal.ProgressToNextHeartbeat = 0.999f;

            // One heartbeat: the next comes tens of seconds later.
            Village.Step(5);

            float expected = 0.5f - (starving ? settings.HungerHealthDamagePerHeartbeat : 0f) - (poisoned ? settings.PoisonHealthDamage : 0f);
            Assert.Equal(expected, stats[AnimalSystem.Health], 4);
        }

        /// <summary>Health at zero ends the game on the next update, unless the mode spares the creature.</summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HealthAtZeroEndsTheGameUnlessTheModeSparesTheCreature(bool noOnbuDeath)
        {
            World world = Village.Start();
            world.Difficulty.NoOnbuDeath = noOnbuDeath;
            world.Animal.Stats[AnimalSystem.Health] = 0f;

            Village.Step(2);

            Assert.Equal(!noOnbuDeath, world.IsGameOver);
            Assert.Equal(!noOnbuDeath, world.Animal.IsDead);
        }
    }
}
