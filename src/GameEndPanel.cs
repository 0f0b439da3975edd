/*
 * Watches for a finished ending monument, then after a delay moves the camera to it and shows that
 * ending's slides. UpdateUi drives everything each frame: it picks the ending, advances a timer
 * stored on the world while the end music's first layer is still playing, shows the panel once,
 * and handles slide paging, gamepad scrolling and two external links. The world flags
 * ShowGameEndScreen and GameEndScreenShown carry the state, so the panel opens at most once per
 * world. PlayMusic reads the same timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameEndPanel : PopUpComponent
{
    public float Delay;
    public ExposedButton ContinueButton;
    public ExposedButton DiscordButton;
    public ExposedButton RoadmapButton;
    /// <summary>
    /// Taken from the current slide by UpdateSettingSlides; it is null when that slide has no
    /// ScrollRect.
    /// </summary>
    ScrollRect _slideScrollRect;

    public EndingMonumentSetting CooperationEnding;
    public EndingMonumentSetting OnbuEnding;
    public EndingMonumentSetting PeopleEnding;
    public MusicSetting EndMusic;

    int _currentSlideIndex;

    EndingMonumentSetting _activeEnding;

    [Serializable]
    public class EndingMonumentSetting
    {
        // building to trigger showing the end screen
        public OccupantSettings MonumentSetting;

        // end slides
        public GameObject[] Slides;
    }

    public override void Init(World world)
    {
        InitPopUp(-1, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable | PopUpWindowOption.LockAllKeys);
        gameObject.SetActive(false);
        base.Init(world);
    }

    public override void Show(World world, bool show)
    {
        base.Show(world, show);
        _currentSlideIndex = 0;

        UpdateSettingSlides(CooperationEnding, false);
        UpdateSettingSlides(OnbuEnding, false);
        UpdateSettingSlides(PeopleEnding, false);

        // Moves the scroll content back to its origin, so a reopened slide starts at the top.
        if (show && _slideScrollRect != null)
        {
            _slideScrollRect.content.localPosition = Vector3.zero;
        }
    }

    private void UpdateSlides()
    {
        UpdateSettingSlides(_activeEnding, true);
    }

    private void UpdateSettingSlides(EndingMonumentSetting setting, bool active)
    {
        for (int i = 0; i < setting.Slides.Length; i++)
        {
            GameObject slide = setting.Slides[i];
            if (!active)
            {
                slide.gameObject.SetActive(false);
            }
            else
            {
                slide.gameObject.SetActive(i == _currentSlideIndex);
                if (_currentSlideIndex == i)
                {
                    // This runs every frame while the panel is shown, so after Continue it points
                    // at the new slide's ScrollRect.
                    _slideScrollRect = slide.GetComponentInChildren<ScrollRect>();
                }
            }
        }
    }

    public override void UpdateUi(World world)
    {
        // Check if game end screen should activate
        if (!world.ShowGameEndScreen)
        {
            // Endings are checked in the order cooperation, Onbu, people. The first completed
            // monument decides, and null means no ending yet.
            _activeEnding = WorldUtil.HasCompleteOccupant(world, CooperationEnding.MonumentSetting)
                    ? CooperationEnding : WorldUtil.HasCompleteOccupant(world, OnbuEnding.MonumentSetting)
                    ? OnbuEnding : WorldUtil.HasCompleteOccupant(world, PeopleEnding.MonumentSetting)
                    ? PeopleEnding : null;

            if (_activeEnding != null)
            {
                world.ShowGameEndScreen = true;
            }
        }

        // The timer counts unscaled seconds, so it runs during pause. It stops adding once it
        // passes the first music layer's clip length; for example, with a 60-second clip it stops
        // just past 60.
        if (world.ShowGameEndScreen && world.TimeSinceEndScreen < EndMusic.Layers[0].Clip.length)
        {
            world.TimeSinceEndScreen += world.Time.UnscaledDeltaTime;
        }

        // GameEndScreenShown keeps the panel from reopening after the player has paged through it.
        if (!IsShown() && !world.GameEndScreenShown && world.ShowGameEndScreen && world.TimeSinceEndScreen > Delay)
        {
            // Only the first matching monument becomes the camera target, and the panel still
            // opens if none is found.
            List<FieldOccupant> monuments = FieldOccupantSystem.GetBuildings(world, h => h.SettingsId == _activeEnding.MonumentSetting.ID);
            if (monuments.Count > 0)
            {
                CameraMovementSystem.MoveCameraTowardsOccupant(world, monuments[0].ID);
            }
            Show(world, true);
            world.GameEndScreenShown = true;
        }

        if (IsShown())
        {
            UpdateSlides();

            // If pressed down trigger
            float axisRaw = UISystem.GetAxis(GameActions.Action.SelectionRSVertical);
            // The right stick scrolls the current slide only while a gamepad is the active device.
            // Content y moves opposite to the axis sign, scaled by unscaled delta time and
            // GamepadScrollMultiplier.
            if (axisRaw != 0 && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && _slideScrollRect != null)
            {
                _slideScrollRect.content.localPosition = new Vector3(
                    _slideScrollRect.content.localPosition.x,
                    _slideScrollRect.content.localPosition.y + (Time.unscaledDeltaTime * -axisRaw * Game.Settings.DeviceInputSettings.GamepadScrollMultiplier),
                    _slideScrollRect.content.localPosition.z
                    );
            }

            if (ContinueButton.Pressed())
            {
                if (_slideScrollRect != null)
                {
                    // Resetting before advancing keeps the next slide from inheriting the scroll
                    // offset.
                    _slideScrollRect.content.localPosition = Vector3.zero;
                }
                _currentSlideIndex++;
                if (_currentSlideIndex >= _activeEnding.Slides.Length)
                {
                    Show(world, false);
                }
            }
        }

        // These two link buttons are polled every frame, whether or not the panel is shown.
        if (DiscordButton.Pressed())
        {
            Application.OpenURL("https://discord.gg/exampleinvite");
        }

        if (RoadmapButton.Pressed())
        {
            Application.OpenURL("https://community.example/index.php?/topic/14375-early-access-roadmap/");
        }
    }

    public bool PlayMusic(World world)
    {
        // True while the shared timer is still below the first music layer's clip length.
        return world.TimeSinceEndScreen < EndMusic.Layers[0].Clip.length;
    }
}
