/*
 * Binds five sliders, each ranging from 0 to 1, to the volume fields of GameSettings.Instance and
 * chains them for navigation from master down to interface. UpdateUi forwards every frame to each
 * slider. ApplySettings copies the slider values into GameSettings and applies the sound settings
 * once. RevertSettings puts back each slider's old value, applies it and clears the changed flags.
 * The panel reports a change when any slider has one.
 */
namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    /// <summary>
    /// Settings panel for the five volumes GameSettings keeps for the mixer (master, music,
    /// environment, effects, interface). Apply writes to GameSettings; revert restores the values
    /// the sliders had when Init ran.
    /// </summary>
    public class AudioSettingsPanel : SubSettingsPanel
    {
        public ValueSlider MasterVolumeSlider;
        public ValueSlider MusicVolumeSlider;
        public ValueSlider EnvironmentVolumeSlider;
        public ValueSlider SfxVolumeSlider;
        public ValueSlider UIVolumeSlider;

        public override void Init()
        {
            // Each slider starts from the current GameSettings value with the same label-key
            // pattern, range and final flag.
            MasterVolumeSlider.Init("StartScene/Settings/Audio/MasterVolume", 0f, 1f, GameSettings.Instance.MasterVolume, true);
            MusicVolumeSlider.Init("StartScene/Settings/Audio/MusicVolume", 0f, 1f, GameSettings.Instance.MusicVolume, true);
            EnvironmentVolumeSlider.Init("StartScene/Settings/Audio/EnvironmentVolume", 0f, 1f, GameSettings.Instance.EnvironmentVolume, true);
            SfxVolumeSlider.Init("StartScene/Settings/Audio/SfxVolume", 0f, 1f, GameSettings.Instance.SfxVolume, true);
            UIVolumeSlider.Init("StartScene/Settings/Audio/UIVolume", 0f, 1f, GameSettings.Instance.UIVolume, true);
            SetupNavigation();
            FirstSelected = MasterVolumeSlider.gameObject;
        }

        protected override void SetupNavigation()
        {
            // The third argument links to the slider above and the fifth to the one below; the
            // ends get null, so navigation stops at master and at interface instead of wrapping.
            SetNavigation(MasterVolumeSlider.gameObject, null, null, null, MusicVolumeSlider.gameObject);
            SetNavigation(MusicVolumeSlider.gameObject, null, MasterVolumeSlider.gameObject, null, EnvironmentVolumeSlider.gameObject);
            SetNavigation(EnvironmentVolumeSlider.gameObject, null, MusicVolumeSlider.gameObject, null, SfxVolumeSlider.gameObject);
            SetNavigation(SfxVolumeSlider.gameObject, null, EnvironmentVolumeSlider.gameObject, null, UIVolumeSlider.gameObject);
            SetNavigation(UIVolumeSlider.gameObject, null, SfxVolumeSlider.gameObject, null, null);
        }

        public override void UpdateUi(World world)
        {
            // The base update runs before the five sliders refresh.
            base.UpdateUi(world);
            MasterVolumeSlider.UpdateUi();
            MusicVolumeSlider.UpdateUi();
            EnvironmentVolumeSlider.UpdateUi();
            SfxVolumeSlider.UpdateUi();
            UIVolumeSlider.UpdateUi();
        }

        public override void ApplySettings()
        {
            // Values come straight from the sliders, so applying after a reset to defaults stores
            // the defaults they now show.
            GameSettings.Instance.MasterVolume = MasterVolumeSlider.GetValue();
            GameSettings.Instance.MusicVolume = MusicVolumeSlider.GetValue();
            GameSettings.Instance.EnvironmentVolume = EnvironmentVolumeSlider.GetValue();
            GameSettings.Instance.SfxVolume = SfxVolumeSlider.GetValue();
            GameSettings.Instance.UIVolume = UIVolumeSlider.GetValue();
            // The sound settings are applied once, after all five fields are written.
            GameSettings.Instance.ApplySoundSettings();
        }

        public override void RevertSettings()
        {
            MasterVolumeSlider.SetValue(MasterVolumeSlider.GetOldValue());
            MusicVolumeSlider.SetValue(MusicVolumeSlider.GetOldValue());
            EnvironmentVolumeSlider.SetValue(EnvironmentVolumeSlider.GetOldValue());
            SfxVolumeSlider.SetValue(SfxVolumeSlider.GetOldValue());
            UIVolumeSlider.SetValue(UIVolumeSlider.GetOldValue());
            // Reverting takes effect at once, unlike resetting to defaults; clearing the changed
            // flags afterwards stops the panel from reporting the restored values as changes.
            ApplySettings();
            ResetWasChanged();
        }

        public override void ResetToDefaultSettings()
        {
            DefaultSettings defaultSettings = GameSettings.Instance.Default;
            MasterVolumeSlider.SetValue(defaultSettings.MasterVolume);
            MusicVolumeSlider.SetValue(defaultSettings.MusicVolume);
            EnvironmentVolumeSlider.SetValue(defaultSettings.EnvironmentVolume);
            SfxVolumeSlider.SetValue(defaultSettings.SfxVolume);
            UIVolumeSlider.SetValue(defaultSettings.UIVolume);
            // As on the general panel, the defaults take effect when ApplySettings is called.
        }

        public override bool WasChanged()
        {
            // Stops at the first slider that reports a change.
            return MasterVolumeSlider.WasChanged()
                   || MusicVolumeSlider.WasChanged()
                   || EnvironmentVolumeSlider.WasChanged()
                   || SfxVolumeSlider.WasChanged()
                   || UIVolumeSlider.WasChanged();
        }

        public override void ResetWasChanged()
        {
            // RevertSettings calls this after applying, so the restored values count as unchanged.
            MasterVolumeSlider.ResetChanged();
            MusicVolumeSlider.ResetChanged();
            EnvironmentVolumeSlider.ResetChanged();
            SfxVolumeSlider.ResetChanged();
            UIVolumeSlider.ResetChanged();
        }
    }
}
