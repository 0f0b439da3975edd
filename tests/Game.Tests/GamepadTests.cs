using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    [Collection(InProcessCollection.Name)]
    public class GamepadTests
    {
        private const string Ring = "UIRoot/RingMenu/";

        [Fact]
        public void AGamepadOpensTheRingMenuWhoseSectorSwitchesToTheToolAndReplacesTheMouseTools()
        {
            using var run = new PlayerRun();
            string output = run.Run(Play.Then(
                "screen", "gamepad connect", "gamepad tap Start", "wait 3", "screen", "gamepad tap B", "wait 3", "screen",
                "gamepad tap Back", "wait 2", "gamepad axis Left Stick X -0.7", "gamepad axis Left Stick Y 0.7", "wait 2", "screen",
                "gamepad axis Left Stick X 0", "gamepad axis Left Stick Y 0", "gamepad tap Back", "wait 3", "screen",
                "gamepad disconnect", "wait 3", "screen", "key LeftShift", "wait 3", "screen"));
            List<string> screens = Play.Screens(output);

            // Start opens the pause menu, B backs out of it.
            Assert.Contains("button UIRoot/PauseMenu/ResumeButton", screens[1]);
            Assert.DoesNotContain("UIRoot/PauseMenu/", screens[2]);
            // With the mouse the building bar offers its tool buttons; on the gamepad they give way
            // to the ring menu, which lists its sectors and names the one the stick points at.
            Assert.Contains("button UIRoot/BuildingDisplay/HarvestToolButton", screens[0]);
            Assert.DoesNotContain("UIRoot/BuildingDisplay/HarvestToolButton", screens[3]);
            foreach (string sector in new[] { "RingTop", "RingTopLeft", "RingLeft", "RingBottomLeft", "RingBottom", "RingBottomRight", "RingRight", "RingTopRight" })
                Assert.Contains("button " + Ring + sector + "\n", screens[3]);
            Assert.Equal("Harvest Tool", Play.Text(screens[3], Ring + "InfoText"));
            // Releasing the ring button on the sector closes the menu and takes up the harvest tool.
            Assert.DoesNotContain(Ring, screens[4]);
            Assert.Contains("button UIRoot/BuildingDisplay/CollectionFilter/Trees", screens[4]);
            // Unplugged, the game stays on the gamepad's look (the code's controller-lost pop-up
            // only pauses a running world) until a key is pressed.
            Assert.DoesNotContain("UIRoot/BuildingDisplay/HarvestToolButton", screens[5]);
            Assert.Contains("button UIRoot/BuildingDisplay/HarvestToolButton", screens[6]);
            Assert.DoesNotContain("[player]", output);
            Assert.DoesNotContain("[exception]", output);
        }

        private static void Tap(string button)
        {
            ReInput.JoystickButton(button, true);
            Village.Step(1);
            ReInput.JoystickButton(button, false);
            Village.Step(3);
        }

        /// <summary>
        /// X opens the building menu; in the pause menu the D-pad steps the selection down the
        /// buttons and A presses the selected one.
        /// </summary>
        [Fact]
        public void XOpensTheBuildingMenuAndThePauseMenuIsSteppedAndPressedWithTheDPadAndA()
        {
            Village.Start();
            UIRoot ui = Object.FindObjectOfType<UIRoot>();
            ReInput.ConnectJoystick();
            try
            {
                Tap("X");
                Assert.True(ui.BuildingDisplay.IsShown());
                Tap("X");
                Tap("Start");
                Assert.Equal(ui.PauseMenu.ResumeButton.gameObject, EventSystem.current.currentSelectedGameObject);
                Tap("D-Pad Down");
                Tap("D-Pad Down");
                Tap("D-Pad Down");
                Assert.Equal(ui.PauseMenu.SettingsButton.gameObject, EventSystem.current.currentSelectedGameObject);
                Assert.False(ui.PauseMenu.SettingsPanel.IsShown());
                Tap("A");
                Assert.True(ui.PauseMenu.SettingsPanel.IsShown());
            }
            finally
            {
                ReInput.DisconnectJoystick();
                EngineHost.TapKey(KeyCode.LeftShift);
                Village.Step(2);
            }
        }

        /// <summary>
        /// In the open building menu the gamepad's shoulder buttons step the selection through the
        /// category tabs, wrapping around at the ends.
        /// </summary>
        [Fact]
        public void TheShoulderButtonsStepTheBuildingCategoriesRoundTheEnds()
        {
            Village.Start();
            BuildingDisplay menu = Object.FindObjectOfType<UIRoot>().BuildingDisplay;
            ReInput.ConnectJoystick();
            try
            {
                Tap("D-Pad Up");
                Village.Click("UIRoot/BuildingDisplay/MainButton");
                Assert.True(menu.IsShown());

                var selected = new List<int>();
                foreach (string shoulder in new[] { "Right Shoulder", "Right Shoulder", "Left Shoulder", "Left Shoulder", "Left Shoulder" })
                {
                    Tap(shoulder);
                    selected.Add(menu.CategoryNavigator.GetSelectedIndex());
                    Assert.Equal(menu.CategoryNavigator.Children[selected[^1]].gameObject, EventSystem.current.currentSelectedGameObject);
                }
                int last = menu.CategoryNavigator.Children.Count - 1;
                Assert.Equal(new[] { 1, 2, 1, 0, last }, selected);
            }
            finally
            {
                // Back to keyboard and mouse for the tests after this one.
                ReInput.DisconnectJoystick();
                EngineHost.TapKey(KeyCode.LeftShift);
                Village.Step(2);
            }
        }
    }
}
