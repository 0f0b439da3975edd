/*
 * Builds the general-settings page from sliders and choosers, and moves their values between the
 * page and GameSettings.Instance. Init fills each control from the stored settings and snapshots
 * the values that RevertSettings will need later. ApplySettings writes the controls back and calls
 * ApplyGeneralSettings. The tutorial chooser is shown only when a world is loaded and its
 * difficulty has a tutorial, and that visibility decides both the navigation chain and whether the
 * tutorial flag is applied or reverted. LanguageSetting pairs an I2 localization code with its
 * display name and serves as the language chooser's value type.
 */
using I2.Loc;
using System.Collections.Generic;
using MSLib.Linq;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    public class GeneralSettingsPanel : SubSettingsPanel
    {
        public ValueSlider ScrollSensitivitySlider;
        public ValueChooser ScrollDirectionChooser;
        public ValueSlider MovementSensitivitySlider;
        public ValueChooser EdgeScrollChooser;
        public ValueChooser AutosaveIntervalChooser;
        public ValueChooser LanguageChooser;
        public ValueChooser TutorialChooser;

        /// <summary>
        /// Snapshots taken in Init for RevertSettings; edge scroll and autosave have no snapshot
        /// because revert rereads them from GameSettings.Instance.
        /// </summary>
        private EScrollDirection _oldScrollDirection;
        private LanguageSetting _oldLanguage;
        private bool _oldTutorial;

        public override void Init()
        {
            // Both sliders span 0 to 1 and start from the stored sensitivity, which is passed
            // last.
            ScrollSensitivitySlider.Init("StartScene/Settings/General/ScrollSensitivity", 0f, 1f, 0.5f, GameSettings.Instance.ScrollSensitivity);
            // The order of each list is the order in which the chooser offers its values.
            ScrollDirectionChooser.Init("StartScene/Settings/General/ScrollDirection", new List<EScrollDirection> { EScrollDirection.Normal, EScrollDirection.Inverted });
            MovementSensitivitySlider.Init("StartScene/Settings/General/MovementSensitivity", 0f, 1f, 0.5f, GameSettings.Instance.MovementSensitivity);
            EdgeScrollChooser.Init("StartScene/Settings/General/EdgeScrollEnabled", new List<bool> { true, false });
            AutosaveIntervalChooser.Init("StartScene/Settings/General/AutosaveInterval", new List<EAutosaveInterval> { EAutosaveInterval.Off, EAutosaveInterval.Slow, EAutosaveInterval.Normal, EAutosaveInterval.High, EAutosaveInterval.VeryHigh });

            // Selection happens after Init has given each chooser its list, so the stored value is
            // picked from those entries.
            EdgeScrollChooser.SetSelectedValue(GameSettings.Instance.EdgeScrollEnabled);
            ScrollDirectionChooser.SetSelectedValue(GameSettings.Instance.ScrollDir);
            AutosaveIntervalChooser.SetSelectedValue(GameSettings.Instance.AutoSaveInterval);

            _oldScrollDirection = GameSettings.Instance.ScrollDir;

            var languages = GetAllLanguages();
            LanguageChooser.Init("StartScene/Settings/General/Language", languages);
            // An empty stored code means no language has been saved yet, so the first language
            // reported by LocalizationManager is used.
            if (string.IsNullOrEmpty(GameSettings.Instance.LanguageCode))
            {
                _oldLanguage = languages.First();
            }
            else
            {
                _oldLanguage = LanguageSetting.FromCode(GameSettings.Instance.LanguageCode);
            }
            if (string.IsNullOrEmpty(_oldLanguage.Name))
            {
                //Selected language was no longer present, so we found nothing => default to first one
                _oldLanguage = languages.First();
            }
            // LanguageSetting keeps default struct equality, which compares both Code and Name, so
            // the snapshot matches a list entry only when both fields agree.
            LanguageChooser.SetSelectedValue(_oldLanguage);

            // With no world loaded, the tutorial row is hidden; otherwise Init(world) decides from
            // the world's difficulty.
            World world = Game.Data.World;
            if (world != null)
            {
                Init(world);
            }
            else
            {
                TutorialChooser.gameObject.SetActive(false);
            }
            // Runs after the tutorial row's visibility is set, because SetupNavigation reads
            // activeInHierarchy to decide whether to skip that row.
            SetupNavigation();
            FirstSelected = ScrollSensitivitySlider.gameObject;
        }

        /// <summary>
        /// _oldTutorial is set only on the tutorial branch; when the row is hidden, revert and
        /// apply both skip it through their activeSelf checks.
        /// </summary>
        public override void Init(World world)
        {
            if (!world.Difficulty.HasTutorial)
            {
                TutorialChooser.gameObject.SetActive(false);
            }
            else
            {
                // Offered as false then true; the world's current flag is selected and also kept
                // as the revert snapshot.
                TutorialChooser.Init("StartScene/Settings/General/TutorialActive", new List<bool> { false, true });
                TutorialChooser.SetSelectedValue(world.Tutorial.TutorialEnabled);
                _oldTutorial = world.Tutorial.TutorialEnabled;
                TutorialChooser.gameObject.SetActive(true);
            }
        }

        protected override void SetupNavigation()
        {
            // Only the third and fifth arguments are set, linking each row to the one above and
            // the one below in a single column: scroll sensitivity, movement sensitivity, scroll
            // direction, edge scroll, autosave, tutorial, language.
            SetNavigation(ScrollSensitivitySlider.gameObject, null, null, null, MovementSensitivitySlider.gameObject);
            SetNavigation(MovementSensitivitySlider.gameObject, null, ScrollSensitivitySlider.gameObject, null, ScrollDirectionChooser.gameObject);
            SetNavigation(ScrollDirectionChooser.gameObject, null, MovementSensitivitySlider.gameObject, null, EdgeScrollChooser.gameObject);
            SetNavigation(EdgeScrollChooser.gameObject, null, ScrollDirectionChooser.gameObject, null, AutosaveIntervalChooser.gameObject);
            SetNavigation(AutosaveIntervalChooser.gameObject, null, EdgeScrollChooser.gameObject, null, TutorialChooser.gameObject.activeInHierarchy ? TutorialChooser.gameObject : LanguageChooser.gameObject);
            SetNavigation(TutorialChooser.gameObject, null, AutosaveIntervalChooser.gameObject, null, LanguageChooser.gameObject);
            SetNavigation(LanguageChooser.gameObject, null, TutorialChooser.gameObject.activeInHierarchy ? TutorialChooser.gameObject : AutosaveIntervalChooser.gameObject, null, null);
        }

        public override void UpdateUi(World world)
        {
            // The base call keeps the gamepad selection scrolled into view before each control
            // refreshes.
            base.UpdateUi(world);
            ScrollSensitivitySlider.UpdateUi();
            MovementSensitivitySlider.UpdateUi();
            ScrollDirectionChooser.UpdateUi();
            LanguageChooser.UpdateUi();
            TutorialChooser.UpdateUi();
            EdgeScrollChooser.UpdateUi();
            AutosaveIntervalChooser.UpdateUi();
        }

        public override void ApplySettings()
        {
            GameSettings.Instance.ScrollSensitivity = ScrollSensitivitySlider.GetValue();
            GameSettings.Instance.MovementSensitivity = MovementSensitivitySlider.GetValue();
            GameSettings.Instance.ScrollDir = ScrollDirectionChooser.GetSelectedValue<EScrollDirection>();
            GameSettings.Instance.EdgeScrollEnabled = EdgeScrollChooser.GetSelectedValue<bool>();
            // Only the language code is stored; the display name is looked up again from the code
            // by FromCode on the next Init.
            GameSettings.Instance.LanguageCode = LanguageChooser.GetSelectedValue<LanguageSetting>().Code;
            GameSettings.Instance.AutoSaveInterval = AutosaveIntervalChooser.GetSelectedValue<EAutosaveInterval>();
            GameSettings.Instance.ApplyGeneralSettings();

            World world = Game.Data.World;
            // The tutorial flag lives on the world, not in GameSettings, so it is written only
            // when a world exists and its row is visible.
            if (world != null && TutorialChooser.gameObject.activeSelf)
            {
                world.Tutorial.TutorialEnabled = TutorialChooser.GetSelectedValue<bool>();
            }
        }

        /// <summary>
        /// Sliders restore their own old value, scroll direction and language use the Init
        /// snapshots, and edge scroll and autosave take the values still held in
        /// GameSettings.Instance. ApplySettings then pushes everything back, and only afterwards
        /// are the change flags cleared.
        /// </summary>
        public override void RevertSettings()
        {
            ScrollSensitivitySlider.SetValue(ScrollSensitivitySlider.GetOldValue());
            MovementSensitivitySlider.SetValue(MovementSensitivitySlider.GetOldValue());
            ScrollDirectionChooser.SetSelectedValue(_oldScrollDirection);
            LanguageChooser.SetSelectedValue(_oldLanguage);
            EdgeScrollChooser.SetSelectedValue(GameSettings.Instance.EdgeScrollEnabled);
            AutosaveIntervalChooser.SetSelectedValue(GameSettings.Instance.AutoSaveInterval);
            if (TutorialChooser.gameObject.activeSelf)
            {
                TutorialChooser.SetSelectedValue(_oldTutorial);
            }
            ApplySettings();
            ResetWasChanged();
        }

        public override void ResetToDefaultSettings()
        {
            // Every value except language comes from the defaults. Language is reselected from the
            // stored code, so a reset keeps the current language, and the tutorial is switched on
            // when its row is shown.
            DefaultSettings defaultSettings = GameSettings.Instance.Default;
            EdgeScrollChooser.SetSelectedValue(defaultSettings.EdgeScrollEnabled);
            ScrollSensitivitySlider.SetValue(defaultSettings.ScrollSensitivity);
            MovementSensitivitySlider.SetValue(defaultSettings.MovementSensitivity);
            ScrollDirectionChooser.SetSelectedValue(defaultSettings.ScrollDirection);
            AutosaveIntervalChooser.SetSelectedValue(defaultSettings.AutosaveInterval);
            LanguageChooser.SetSelectedValue(LanguageSetting.FromCode(GameSettings.Instance.LanguageCode));
            if (TutorialChooser.gameObject.activeSelf)
            {
                TutorialChooser.SetSelectedValue(true);
            }
            // Unlike revert, reset does not apply; the defaults stay marked as changed and take
            // effect when ApplySettings is called later.
        }

        public override bool WasChanged()
        {
            // The panel counts as changed if any single control does; the check stops at the first
            // control that reports a change.
            return ScrollSensitivitySlider.WasChanged()
                  || MovementSensitivitySlider.WasChanged()
                  || EdgeScrollChooser.WasChanged()
                  || ScrollDirectionChooser.WasChanged()
                  || LanguageChooser.WasChanged()
                  || AutosaveIntervalChooser.WasChanged()
                  || TutorialChooser.WasChanged();
        }

        public override void ResetWasChanged()
        {
            ScrollSensitivitySlider.ResetChanged();
            MovementSensitivitySlider.ResetChanged();
            ScrollDirectionChooser.ResetChanged();
            LanguageChooser.ResetChanged();
            TutorialChooser.ResetChanged();
            AutosaveIntervalChooser.ResetChanged();
            EdgeScrollChooser.ResetChanged();
        }

        /// <summary>
        /// Wraps each language name from LocalizationManager with FromLanguage, keeping the
        /// manager's order, so languages.First() in Init is its first language.
        /// </summary>
        private List<LanguageSetting> GetAllLanguages()
        {
            var list = new List<LanguageSetting>();
            foreach (var language in LocalizationManager.GetAllLanguages())
            {
                list.Add(LanguageSetting.FromLanguage(language));
            }
            return list;
        }
    }

    /// <summary>
    /// Chooser value that pairs a localization code with a language name.
    /// </summary>
    public struct LanguageSetting
    {
        public string Code;
        public string Name;

        public override string ToString()
        {
            //Fix for when RTL not enabled
            if (LocalizationManager.IsRTL(Code))
            {
                return LocalizationManager.ApplyRTLfix(Name);
            }
            return Name;
        }

        /// <summary>
        /// Builds the setting from a code by looking up the name; Init treats an empty Name as a
        /// code that matched no language.
        /// </summary>
        public static LanguageSetting FromCode(string code)
        {
            return new LanguageSetting {Code = code, Name = LocalizationManager.GetLanguageFromCode(code)};
        }

        /// <summary>
        /// The reverse of FromCode: builds the setting from a language name by looking up its code.
        /// </summary>
        public static LanguageSetting FromLanguage(string lang)
        {
            return new LanguageSetting
            {
                Code = LocalizationManager.GetLanguageCode(lang),
                Name = lang
            };
        }
    }
}
