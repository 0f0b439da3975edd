/*
 * Builds the Twitch settings page: two on/off choosers backed by GameSettings.Instance, plus a
 * connect button and a connection-status label. Init snapshots both flags for revert and sets the
 * status to not connected. Every UpdateUi call polls the button to start authentication and, once
 * authenticated, rewrites the status with the broadcaster's display name. ApplySettings writes
 * both flags and calls ApplyTwitchSettings.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Components.SettingsDisplay.Twitch
{
    public class TwitchSettingsPanel : SubSettingsPanel
    {
        public ValueChooser ViewerNamesEnabled;
        public ValueChooser OnbuDecisionsEnabled;
        public TextMeshProUGUI ConnectionStatus;
        public ExposedButton ConnectToTwitchButton;

        /// <summary>
        /// Values read in Init, which RevertSettings restores.
        /// </summary>
        private bool _oldViewerNameEnabled;
        private bool _oldOnbuDecsionsEnabled;

        public override void Init()
        {
            ViewerNamesEnabled.Init("StartScene/Settings/Twitch/ViewerNames", new List<bool> { false, true });
            ViewerNamesEnabled.SetSelectedValue(GameSettings.Instance.TwitchViewerNames);
            _oldViewerNameEnabled = GameSettings.Instance.TwitchViewerNames;

            OnbuDecisionsEnabled.Init("StartScene/Settings/Twitch/OnbuDecisions", new List<bool> { false, true });
            OnbuDecisionsEnabled.SetSelectedValue(GameSettings.Instance.TwitchOnbuDecisions);
            _oldOnbuDecsionsEnabled = GameSettings.Instance.TwitchOnbuDecisions;

            SetupNavigation();
            FirstSelected = ViewerNamesEnabled.gameObject;
            // The status goes back to not connected on every Init, that is on every Show; UpdateUi
            // replaces it as soon as authentication is reported.
            HelperMethods.SetLocalizedString(ConnectionStatus, I2.Loc.LocalizationManager.GetTermTranslation("StartScene/Settings/Twitch/NotConnected"));
        }

        public override void Init(World world)
        {
        }

        protected override void SetupNavigation()
        {
            SetNavigation(ViewerNamesEnabled.gameObject, null, null, null, OnbuDecisionsEnabled.gameObject);
            SetNavigation(OnbuDecisionsEnabled.gameObject, null, ViewerNamesEnabled.gameObject, null, null);
        }

        public override void UpdateUi(World world)
        {
            base.UpdateUi(world);
            ViewerNamesEnabled.UpdateUi();
            OnbuDecisionsEnabled.UpdateUi();

            // The button is polled on each UpdateUi call, not handled through an event.
            if (ConnectToTwitchButton.Pressed())
            {
                TwitchManager.Instance.InitiateTwitchAuth();
            }
            // While authenticated, the status text is rebuilt on every update.
            if (TwitchManager.Instance.IsAuthenticated())
            {
                string broadcasterName = TwitchManager.Instance.GetBroadcasterInfo().display_name;
                string translateParameter = I2.Loc.LocalizationManager.GetTranslation("StartScene/Settings/Twitch/Connected", false);
                // The "username" placeholder is filled before FixRTL_IfNeeded runs, so the
                // right-to-left fix covers the inserted name as well.
                I2.Loc.LocalizationManager.ApplyLocalizationParams(ref translateParameter, "username", broadcasterName);
                translateParameter = I2.Loc.LocalizationManager.FixRTL_IfNeeded(translateParameter);
                HelperMethods.SetLocalizedString(ConnectionStatus, translateParameter);
            }
        }

        public override void ApplySettings()
        {
            GameSettings.Instance.TwitchViewerNames = ViewerNamesEnabled.GetSelectedValue<bool>();
            GameSettings.Instance.TwitchOnbuDecisions = OnbuDecisionsEnabled.GetSelectedValue<bool>();
            GameSettings.Instance.ApplyTwitchSettings();
        }

        public override void RevertSettings()
        {
            // Restores the Init snapshots, applies them, and only then clears the change flags.
            ViewerNamesEnabled.SetSelectedValue(_oldViewerNameEnabled);
            OnbuDecisionsEnabled.SetSelectedValue(_oldOnbuDecsionsEnabled);
            ApplySettings();
            ResetWasChanged();
        }

        public override void ResetToDefaultSettings()
        {
            // The Twitch defaults are hard-coded to on, not read from DefaultSettings. Choosers set
            // from code note no change, so reset applies at once, as the graphics panel does.
            ViewerNamesEnabled.SetSelectedValue(true);
            OnbuDecisionsEnabled.SetSelectedValue(true);
            ApplySettings();
            ResetWasChanged();
        }

        public override bool WasChanged()
        {
            return ViewerNamesEnabled.WasChanged() || OnbuDecisionsEnabled.WasChanged();
        }

        public override void ResetWasChanged()
        {
            ViewerNamesEnabled.ResetChanged();
            OnbuDecisionsEnabled.ResetChanged();
        }
    }
}
