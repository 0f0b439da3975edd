using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The details panel. A user selects an occupant or worker by clicking it, which the game
    /// reads back from the ID picture under the mouse (GetID), and goes on through the panel's own buttons.
    /// </summary>
    [Collection(InProcessCollection.Name)]
    public class DetailTests
    {
        private const string Sections = "UIRoot/DetailDisplay/SectionContainer/";
        private static readonly GridPosition Storage = new GridPosition(33, 33);

        private static string Screen() => EngineHost.ScreenListing();

        /// <summary>The storage shows its title, status buttons and stock; the status buttons set its priority and disable it, and show which is on.</summary>
        [Fact]
        public void TheStorageShowsItsSectionsAndItsStatusButtonsChangeIt()
        {
            World world = Village.Start();
            Village.ClickOn(Village.Occupant(world, Storage));
            string screen = Screen();

            Village.Click(Sections + "StatusSection/PriorityMiddleButton");
            float priority = world.GetPriority(Village.Occupant(world, Storage).ID);
            string marked = Screen();
            Village.Click(Sections + "StatusSection/DisableButton");

            Assert.Equal("Storage", Play.Text(screen, Sections + "TitleSectionOccupant/Name"));
            Assert.Matches(@"^\d+/50$", Play.Text(screen, Sections + "StorageSection/Grid/Wood/AmountLabel"));
            Assert.Equal(2f, priority);
            Assert.True(Village.Occupant(world, Storage).Disabled);
            Assert.Equal("on", Play.Text(marked, Sections + "StatusSection/PriorityMiddleButton/ToggledImage"));
            Assert.Null(Play.Text(marked, Sections + "StatusSection/PriorityHighButton/ToggledImage"));
            Assert.Equal("on", Play.Text(Screen(), Sections + "StatusSection/DisableButton/ToggledImage"));
        }

        /// <summary>
        /// A gatherer's worker section adds a worker with its plus button; its worker icon selects
        /// that worker, whose panel shows the berry it carries only while it carries it, and whose
        /// workplace button selects the gatherer again. A worker without a workplace, clicked next,
        /// shows none.
        /// </summary>
        [Fact]
        public void AWorkplaceAndItsWorkerSelectEachOtherThroughTheirButtons()
        {
            World world = Village.Start();
            GridPosition cell = Village.Build(world, Village.Setting("Gatherer"), new GridPosition(38, 31));
            Village.Step(300);
            EntityID building = (EntityID)Village.Occupant(world, cell).ID;
            Village.ClickOn(Village.Occupant(world, cell));

            Village.Click(Sections + "WorkerSection/PlusButton");
            int target = Village.Occupant(world, cell).TargetWorkerCount;
            Village.Click(Sections + "WorkerSection/WorkerIconContainer/WorkerIconPrefab(Clone)[0]/Button");
            bool workerSelected = world.GetWorker(world.Input.SelectedEntity, out Worker worker) && worker.Employer == Village.Occupant(world, cell).ID;
            string workerScreen = Screen();
            // At full speed until it carries something and has put it down again.
            EngineHost.TapKey(KeyCode.Alpha3);
            for (int i = 0; i < 3000 && worker.CarryAmount == 0; i++)
                Village.Step();
            Village.Step();
            string carrying = Screen();
            for (int i = 0; i < 3000 && worker.CarryAmount > 0; i++)
                Village.Step();
            Village.Step();
            string putDown = Screen();
            EngineHost.TapKey(KeyCode.Alpha1);
            Village.Click(Sections + "WorkerWorkplaceSection/WorkPlaceParent/WorkplaceButton/SelectBuildingButton");
            EntityID selectedAgain = world.Input.SelectedEntity;
            Village.Click(Sections + "WorkerSection/WorkerIconContainer/WorkerIconPrefab(Clone)[0]/Button");
            // The camera settles on the worker, then another, without a workplace, is clicked.
            Village.Step(60);
            Village.ClickOn(world.Workers.Values.First(w => !w.Hidden && w.Employer == FieldOccupantID.None));
            bool unemployedSelected = world.GetWorker(world.Input.SelectedEntity, out Worker other) && other.Employer == FieldOccupantID.None;

            Assert.Equal(2, target);
            Assert.True(workerSelected);
            Assert.Equal("Gatherer", Play.Text(workerScreen, Sections + "WorkerWorkplaceSection/WorkPlaceParent/WorkplaceButton/BuildingText"));
            Assert.Equal("Berry", Play.Text(carrying, Sections + "WorkerWorkplaceSection/CarryResourceParent/CarryingResource/NameLabel"));
            Assert.DoesNotContain("CarryingResource", putDown);
            Assert.Equal(building, selectedAgain);
            Assert.True(unemployedSelected);
            Assert.DoesNotContain("WorkplaceButton", Screen());
        }

        /// <summary>
        /// A worker's title renames the worker through the input popup, which closes the panel; the
        /// worker clicked again (the game paused, so it stands still) shows the new name.
        /// </summary>
        [Fact]
        public void AWorkerIsRenamedThroughTheTitlesInputPopup()
        {
            World world = Village.Start();
            EngineHost.TapKey(KeyCode.Space);
            Worker worker = world.Workers.Values.First(w => !w.Hidden);
            string oldName = worker.Name;
            Village.ClickOn(worker);

            Village.Click(Sections + "TitleSectionWorker/ChangeNameButton");
            string popup = Screen();
            Village.Click("UIRoot/GlobalInputPopup/InputField");
            EngineHost.TypeText(new string('\b', 20) + "Mira");
            Village.Step(2);
            Village.Click("UIRoot/GlobalInputPopup/YesButton");
            Village.Step(30);
            Village.ClickOn(worker);

            Assert.Equal(oldName, Play.Text(popup, "UIRoot/GlobalInputPopup/InputField"));
            Assert.Equal("Mira", worker.Name);
            Assert.Equal("Mira", Play.Text(Screen(), Sections + "TitleSectionWorker/Name"));
        }
    }
}
