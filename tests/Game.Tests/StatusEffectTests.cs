using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class StatusEffectTests
    {
        private const string Icon = "UIRoot/TopBarDisplay/StatusEffectParent/PoisonCloud/";

        /// <summary>
        /// The spore cloud walked through (its PoisonCloud outcome) poisons the creature for two
        /// minutes: the top bar shows the effect with its time left and its description as tooltip,
        /// poison rises while it lasts, a save keeps it, and after its duration it is gone.
        /// </summary>
        [Fact]
        public void AnEffectShowsInTheTopBarChangesItsStatWhileItLastsIsSavedAndEnds()
        {
            World world = Village.Start();
            StatusEffectSetting cloud = Village.Settings.StatusEffectSettings.Single(e => e.name == "PoisonCloud");
            GlobalEventSystem.ScheduleEvent(world, Village.Settings.EventSettings.Single(e => e.name == "PoisonCloud"));
            Village.Step(3);

            string screen = EngineHost.ScreenListing();
            Assert.Equal("Poison Cloud", Play.Text(screen, Icon + "NameLabel"));
            Assert.Equal("0d 11h", Play.Text(screen, Icon + "TimeLabel"));
            Assert.True(EngineHost.Hover(Icon + "GamepadTooltip/ToolTip"));
            Village.Step(3);
            Assert.Equal("About poison cloud.", Play.Text(EngineHost.ScreenListing(), "UIRoot/ToolTip/ToolTipLabel"));

            float poison = world.Animal.Stats[AnimalSystem.Poison];
            Village.Step(30 * 30);
            Assert.True(world.Animal.Stats[AnimalSystem.Poison] >= poison + 25 * cloud.ChangeAnimalStats.StatChanges[0].ChangePerSecond,
                $"poison {poison} -> {world.Animal.Stats[AnimalSystem.Poison]}");

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            world.Save(writer);
            writer.Flush();
            stream.Position = 0;
            World loaded = World.LoadWorld(new BinaryReader(stream), SaveSystem.VERSION, "effects");
            StatusEffect kept = loaded.StatusEffects.ActiveEffects.Single();
            Assert.Same(cloud, kept.Setting);
            Assert.Equal(world.StatusEffects.ActiveEffects.Single().StartTime, kept.StartTime);
            loaded.Destroy();

            Village.Step((int)(cloud.Time.Seconds - 30) * 30 + 60);
            Assert.Empty(world.StatusEffects.ActiveEffects);
            Assert.Null(Play.Text(EngineHost.ScreenListing(), Icon + "NameLabel"));
        }
    }
}
