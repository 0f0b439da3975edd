using Assets.Scripts.UI.Components.StartScreen;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Components.StartScreen
{
    /// <summary>
    /// Full-screen intro played between the new-game form and the main scene. It runs for
    /// IntroDuration seconds of real time, can be skipped, and then starts the new game once.
    /// </summary>
    public class VideoPanel : MonoBehaviour
    {
        /// <summary>
        /// Action ID for cancel, which skips the intro like the skip button.
        /// </summary>
        private const int CancelActionId = GameActions.Action.Reset;

        public GameObject Panel;
        public ExposedButton SkipButton;
        public TextMeshProUGUI SkipLabel;
        public TextMeshProUGUI IntroLabel;
        public TranslationTerm IntroTerm = new TranslationTerm("StartScene/Intro/Text");
        public TranslationTerm SkipTerm = new TranslationTerm("StartScene/Intro/Skip");
        public float IntroDuration = 8f;

        private IParentUi _parentUi;
        private StartGamePanel _startGamePanel;
        private float _playTime;
        private bool _started;

        public void Init(IParentUi parentUi, StartGamePanel startGamePanel)
        {
            _parentUi = parentUi;
            _startGamePanel = startGamePanel;
            _started = false;
            SetVisible(false);
        }

        /// <summary>
        /// The skip button and labels are switched with the panel, wherever they sit in the
        /// hierarchy.
        /// </summary>
        private void SetVisible(bool visible)
        {
            Panel.SetActive(visible);
            SkipButton.gameObject.SetActive(visible);
            SkipLabel.gameObject.SetActive(visible);
            IntroLabel.gameObject.SetActive(visible);
        }

        public void ShowIntro()
        {
            _playTime = 0f;
            _started = false;
            SetVisible(true);
            HelperMethods.SetLocalizedString(SkipLabel, SkipTerm.ToString());
            HelperMethods.SetLocalizedString(IntroLabel, IntroTerm.ToString());
        }

        public void UpdateUi(World world)
        {
            if (!Panel.activeSelf || _started)
            {
                return;
            }

            // Real time, so a time scale left at zero by a paused game cannot hold the intro.
            _playTime += Time.unscaledDeltaTime;

            bool skipped = SkipButton.Pressed() || UISystem.GetButton(CancelActionId).ReleasedThisFrame();
            if (skipped || _playTime >= IntroDuration)
            {
                // The panel stays up until the scene change so the start screen does not flash
                // back; the flag keeps the game from being started twice.
                _started = true;
                SkipButton.gameObject.SetActive(false);
                _parentUi?.ShowLoadingScreen();
                _startGamePanel.StartNewGame();
            }
        }
    }
}
