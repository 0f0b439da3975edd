/*
 * Picks one of three endings from the animal's trust, the number of parasite buildings and true
 * productivity, then steps through that ending's slides, one per Continue press. Show chooses the
 * ending and hides every slide of all three settings, and UpdateUi then switches on only the
 * current slide each frame. Pressing Continue past the last slide unlocks the ending's monument
 * research and closes the panel.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DeadOnbuPanel : PopUpComponent
{
    public ExposedButton ContinueButton;

    public EndingResearchSetting CooperationEnding;
    public EndingResearchSetting OnbuEnding;
    public EndingResearchSetting PeopleEnding;

    int _currentSlideIndex;

    EndingResearchSetting _activeEnding;

    /// <summary>
    /// Pairs a research to unlock with the ordered slides shown for one ending.
    /// </summary>
    [Serializable]
    public class EndingResearchSetting
    {
        // monument to unlock
        public ResearchSetting MonumentResearchSetting;

        // end slides
        public GameObject[] Slides;
    }

    public override void Init(World world)
    {
        // Opens as a pausing, unclosable pop-up that closes others and locks keys, and starts
        // hidden.
        InitPopUp(-1, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable | PopUpWindowOption.LockAllKeys);
        gameObject.SetActive(false);
        base.Init(world);
    }

    public override void Show(World world, bool show)
    {
        base.Show(world, show);
        // Because the index is reset here, both opening and closing restart from the first slide.
        _currentSlideIndex = 0;

        AnimalStatSettings animalStatSettings = Game.Settings.AnimalStatSettings;

        float trust = world.Animal.Stats[(int)AnimalSystem.Trust];
        float productivity = world.Productivity.TrueProductivity;
        int parasiteCount = WorldUtil.GetFieldOccupantCount(world, o => animalStatSettings.ParasiteBuildings.Contains(o.Settings));
        // The people ending is tested first, so it wins when both sets of thresholds match; a
        // state matching neither falls back to cooperation.
        if (trust <= animalStatSettings.VillagerEndingMaxTrust
            && parasiteCount >= animalStatSettings.VillagerEndingMinParasiteBuildingAmount
            && productivity >= animalStatSettings.VillagerEndingMinProductivity)
        {
            _activeEnding = PeopleEnding;
        }
        else if (trust >= animalStatSettings.OnbuEndingMinTrust
                && parasiteCount <= animalStatSettings.OnbuEndingMaxParasiteBuildingAmount
                && productivity <= animalStatSettings.OnbuEndingMaxProductivity)
        {
            _activeEnding = OnbuEnding;
        }
        else
        {
            _activeEnding = CooperationEnding;
        }

        // Every slide is hidden here, and the active ending's current slide is switched on by
        // UpdateSlides on the next UpdateUi.
        UpdateSettingSlides(CooperationEnding, false);
        UpdateSettingSlides(OnbuEnding, false);
        UpdateSettingSlides(PeopleEnding, false);
    }

    private void UpdateSlides()
    {
        UpdateSettingSlides(_activeEnding, true);
    }

    private void UpdateSettingSlides(EndingResearchSetting setting, bool active)
    {
        for (int i = 0; i < setting.Slides.Length; i++)
        {
            var slide = setting.Slides[i];
            if (!active)
            {
                slide.gameObject.SetActive(false);
            }
            else
            {
                // Example: with three slides and index 1, only the second slide is active.
                slide.gameObject.SetActive(i == _currentSlideIndex);
            }
        }
    }

    public override void UpdateUi(World world)
    {
        if (IsShown())
        {
            UpdateSlides();
            if (ContinueButton.Pressed())
            {
                _currentSlideIndex++;
                // Reaching Slides.Length means the last slide was just dismissed; with two slides
                // this happens on the second press.
                if (_currentSlideIndex >= _activeEnding.Slides.Length)
                {
                    world.Research.ToggleResearch(_activeEnding.MonumentResearchSetting.ID, true);
                    Show(world, false);
                }
            }
        }
    }
}
