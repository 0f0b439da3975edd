/*
 * Fills the headline's localized title and description and remembers the language they were filled
 * in; each UpdateUi refills them when the current language differs and opens the roadmap page on a
 * button press.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Components.StartScreen
{
    /// <summary>
    /// Start screen box with the latest news headline; its button opens the roadmap page.
    /// </summary>
    public class NewsPanel : MonoBehaviour
    {
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI DescriptionLabel;
        public ExposedButton ReadMoreButton;
        public TranslationTerm TitleTerm = new TranslationTerm("StartScene/News/Title");
        public TranslationTerm DescriptionTerm = new TranslationTerm("StartScene/News/Description");

        /// <summary>
        /// Null until the first fill, so an UpdateUi without a prior Init still fills the texts
        /// once, since null differs from any language code.
        /// </summary>
        private string _currentLanguage;

        public void Init()
        {
            FillTexts();
        }

        private void FillTexts()
        {
            _currentLanguage = I2.Loc.LocalizationManager.CurrentLanguageCode;
            HelperMethods.SetLocalizedString(TitleLabel, TitleTerm.ToString());
            HelperMethods.SetLocalizedString(DescriptionLabel, DescriptionTerm.ToString());
        }

        public void UpdateUi(World world)
        {
            // Texts follow a language change made in the settings.
            if (_currentLanguage != I2.Loc.LocalizationManager.CurrentLanguageCode)
            {
                FillTexts();
            }

            // Checked every call, even right after a refill.
            if (ReadMoreButton.Pressed())
            {
                SteamworkManager.ShowRoadmapPage();
            }
        }
    }
}
