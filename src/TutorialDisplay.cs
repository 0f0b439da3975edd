/*
 * Modal pop-up that shows the StartSlides texts one at a time, advancing on the continue button
 * and allowing gamepad scrolling. After the last slide it turns the tutorial on, marks the choice
 * as made, closes itself and asks the side holder to build the tutorials.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialDisplay : PopUpComponent
{
    public ExposedButton    ContinueButton  = null;
    public TextMeshProUGUI  StartText       = null;
    public TranslationTerm[] StartSlides    = null;

    /// <summary>
    /// Not reset when the pop-up is shown again, so a later showing resumes from the stored slide.
    /// </summary>
    private int _currentSlide = 0;

    public ScrollRect Scroll;

    public override void Init(World world)
    {
        // Registers the window as auto-pausing, unclosable and key-locking before the base setup
        // runs.
        InitPopUp(-1, PopUpWindowOption.AutoPause | PopUpWindowOption.AllClosed | PopUpWindowOption.Unclosable | PopUpWindowOption.LockAllKeys);
        base.Init(world);
        ContinueButton.SetActive(true);
        gameObject.SetActive(false);
    }

    public override void Show(World world, bool show)
    {
        base.Show(world, show);

        if (show) UpdateStartScreen(world);
   }

    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;

        base.UpdateUi(world);

        if (ContinueButton.Pressed())
        {
            _currentSlide++;
            UpdateStartScreen(world);
            // Each new slide starts scrolled back to the top.
            Scroll.content.localPosition = Vector3.zero;
        }

        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            float ver = UISystem.GetAxis(UIAxis.ScrollVertical);
            // Uses unscaled time so the scroll speed does not depend on Time.timeScale; a positive
            // axis value lowers y.
            if (ver != 0) Scroll.content.localPosition = new Vector3(Scroll.content.localPosition.x, (Scroll.content.localPosition.y + ((Time.unscaledDeltaTime * -ver) * Game.Settings.DeviceInputSettings.GamepadScrollMultiplier)), Scroll.content.localPosition.z);
        }
    }

    private void UpdateStartScreen(World world)
    {
        // Past the last slide the flow ends; with an empty StartSlides array this happens on the
        // first Show.
        if (_currentSlide >= StartSlides.Length)
        {
            world.Tutorial.TutorialEnabled = true;
            world.Tutorial.TutorialDecided = true;

            Show(world, false);
            Game.SceneReferences.UIRoot.SideInformationHolder.SetupTutorial(world);

            return;
        }

        StartText.SetLocalizedString(StartSlides[_currentSlide].ToString());
    }
}
