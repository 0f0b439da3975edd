using TMPro;
using UnityEngine;

namespace Assets.Scripts.Components.StartScreen
{
    /// <summary>
    /// Welcome message shown once at the first start of a session; OK closes it and hands the
    /// selection back to the start screen.
    /// </summary>
    public class DemoWelcomeScreen : PanelBase
    {
        public ExposedButton OkButton;
        public TextMeshProUGUI TitleLabel;
        public TextMeshProUGUI DescriptionLabel;
        public TranslationTerm TitleTerm = new TranslationTerm("StartScene/Welcome/Title");
        public TranslationTerm DescriptionTerm = new TranslationTerm("StartScene/Welcome/Description");

        public override void Init(UI.Components.StartScreen.IParentUi parentUi)
        {
            base.Init(parentUi);
            FirstSelected = OkButton.gameObject;
            // Starts hidden; the start screen shows it when the session has just begun.
            gameObject.SetActive(false);
        }

        public override void Init(World world)
        {
        }

        public override void Show(bool show)
        {
            if (show)
            {
                HelperMethods.SetLocalizedString(TitleLabel, TitleTerm.ToString());
                HelperMethods.SetLocalizedString(DescriptionLabel, DescriptionTerm.ToString());
            }
            base.Show(show);
        }

        public override void UpdateUi(World world)
        {
            if (!IsShown())
            {
                return;
            }

            if (OkButton.Pressed())
            {
                Show(false);
            }
        }
    }
}
