/*
 * Hosts one sub-panel per ESettingsCategory behind a row of tab buttons; ShowPanel shows the
 * sub-panel for a category, hides the rest and highlights the matching tab. Each frame UpdateUi
 * handles tab, Default, Apply and Back presses, then lets the active sub-panel update itself.
 * Apply commits every changed sub-panel; Back with pending changes asks whether to keep them, and
 * declining reverts those sub-panels before applying. Navigation buttons are disabled while the
 * confirmation dialog is open or the active sub-panel reports it cannot close.
 */
using System.Collections.Generic;
using Assets.Scripts.UI.Components.SettingsDisplay;
using I2.Loc;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.StartScreen
{
    public class SettingsPanel : PanelBase
    {
        public ExposedButton BackButton;
        public ExposedButton ApplyButton;
        public ExposedButton DefaultButton;
        public ExposedButton GeneralButton;
        public ExposedButton AudioButton;
        public ExposedButton GraphicsButton;
        public ExposedButton ControlsButton;
        public ExposedButton GamepadControlsButton;
        public ExposedButton TwitchButton;
        public ConfirmationDialog ConfirmationDialog;
        public ExposedButtonListNavigator navigator;
        [HideInInspector] public SubSettingsPanel ActivePanel { get; private set; }

        public List<SubSettingsPanel> SubSettingPanels;

        /// <summary>
        /// Sub-panels are initialised before ShowPanel because ShowPanel calls Show on each of
        /// them; the screen opens on the General tab.
        /// </summary>
        public override void Init(UI.Components.StartScreen.IParentUi startScreenUi)
        {
            base.Init(startScreenUi);
            foreach (SubSettingsPanel subSettingPanel in SubSettingPanels)
            {
                subSettingPanel.Init();
            }

            ShowPanel(ESettingsCategory.General);

            navigator?.Init();
        }

        /// <summary>
        /// Forwards the world to every sub-panel.
        /// </summary>
        public override void Init(World world)
        {
            foreach (SubSettingsPanel subSettingPanel in SubSettingPanels)
            {
                subSettingPanel.Init(world);
            }
        }

        /// <summary>
        /// Shows every sub-panel whose category matches and makes the last such one ActivePanel; if
        /// none match, ActivePanel keeps its previous value.
        /// </summary>
        public void ShowPanel(ESettingsCategory category)
        {
            foreach (SubSettingsPanel subSettingPanel in SubSettingPanels)
            {

                if (subSettingPanel.SettingsCategory == category)
                {
                    subSettingPanel.Show(true);
                    ActivePanel = subSettingPanel;
                }
                else
                {
                    subSettingPanel.Show(false);
                }
            }

            // The keyboard controls tab is hidden on a Steam Deck or when no keyboard is present,
            // and the gamepad tab is shown only while at least one joystick is connected. These
            // checks run on each tab switch, so they reflect the devices at that moment.
            if (SteamworkManager.Initialized && SteamworkManager.RunsOnSteamdeck())
            {
                ControlsButton.SetActive(false);
            }

            if (ReInput.controllers.Keyboard == null)
            {
                ControlsButton.SetActive(false);
            }

            GamepadControlsButton.SetActive(ReInput.controllers.joystickCount > 0);
            GeneralButton.Toggle(category == ESettingsCategory.General);
            GraphicsButton.Toggle(category == ESettingsCategory.Graphics);
            ControlsButton.Toggle(category == ESettingsCategory.Controls);
            GamepadControlsButton.Toggle(category == ESettingsCategory.Gamepad);
            TwitchButton.Toggle(category == ESettingsCategory.Twitch);
            AudioButton.Toggle(category == ESettingsCategory.Audio);
        }

        public override void UpdateUi(World world)
        {
            if (IsShown())
            {
                // Back, Default and Apply are disabled while the dialog is open or the active
                // sub-panel refuses to close.
                var navigationEnabled = !ConfirmationDialog.IsShown() && ActivePanel.CanClose();
                BackButton.interactable = navigationEnabled;
                DefaultButton.interactable = navigationEnabled;
                ApplyButton.interactable = navigationEnabled;

                // Tab presses are checked in order, so if two register in one frame the later
                // ShowPanel call wins.
                navigator.UpdateUI();

                if (GeneralButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.General);
                }
                if (GraphicsButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Graphics);
                }
                if (ControlsButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Controls);
                }
                if (GamepadControlsButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Gamepad);
                }
                if (TwitchButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Twitch);
                }
                if (AudioButton.Pressed())
                {
                    ShowPanel(ESettingsCategory.Audio);
                }

                // Reverting to defaults affects only the active sub-panel, and only after the
                // player confirms.
                if (DefaultButton.Pressed())
                {
                    ConfirmationDialog.Show(LocalizationManager.GetTermTranslation("StartScene/Settings/RevertToDefault"),
                        LocalizationManager.GetTermTranslation("StartScene/Settings/RevertToDefaultWarning"), yes =>
                        {
                            SetInteractable(true);
                            if (yes)
                            {
                                ActivePanel.ResetToDefaultSettings();
                            }
                        });
                }

                // Apply and Back are handled only when the active sub-panel can close.
                if (ActivePanel.CanClose())
                {
                    if (ApplyButton.Pressed())
                    {
                        // Only changed sub-panels are applied, and their change flag is cleared so
                        // a later Back does not prompt again.
                        foreach (SubSettingsPanel subSettingPanel in SubSettingPanels)
                        {
                            if (subSettingPanel.WasChanged())
                            {
                                subSettingPanel.ApplySettings();
                                subSettingPanel.ResetWasChanged();
                            }
                        }
                        // The parent screen is refreshed after applying so it reflects the new
                        // settings.
                        Show(false);
                        _parentUi.RefreshUi();
                    }

                    if (BackButton.Pressed())
                    {
                        var wasChanged = false;
                        foreach (SubSettingsPanel subSettingPanel in SubSettingPanels)
                        {
                            if (subSettingPanel.WasChanged())
                            {
                                wasChanged = true;
                                break;
                            }
                        }

                        if (wasChanged)
                        {
                            // Yes keeps the edits; No reverts each changed sub-panel first. In
                            // both cases ApplySettings then runs, so with audio and graphics
                            // changed and No chosen, both are reverted and the reverted values are
                            // applied.
                            ConfirmationDialog.Show(LocalizationManager.GetTermTranslation("StartScene/Settings/UnsavedChanges"),
                                LocalizationManager.GetTermTranslation("StartScene/Settings/ApplyChanges"), yes =>
                                {
                                    SetInteractable(true);
                                    foreach (SubSettingsPanel subSettingPanel in SubSettingPanels)
                                    {
                                        if (subSettingPanel.WasChanged())
                                        {
                                            if (!yes)
                                            {
                                                subSettingPanel.RevertSettings();
                                            }

                                            subSettingPanel.ApplySettings();
                                            subSettingPanel.ResetWasChanged();
                                        }
                                    }

                                    Show(false);
                                });
                        }
                        else
                        {
                            Show(false);
                            _parentUi.RefreshUi();
                        }
                    }
                }
                // Runs after the button handling, so a tab switched this frame is already the one
                // updated.
                ActivePanel?.UpdateUi(world);
            }
        }

        public override void Show(bool show)
        {
            base.Show(show);
            if (show)
            {
                // Every time the screen opens it returns to the General tab.
                ShowPanel(ESettingsCategory.General);
            }
        }
    }
}
