using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pop-up for an event that asks the player to decide: title, question, one button per answer
/// whose requirements are shown, and the time left. Choosing an answer marks the event decided
/// and schedules the answer's outcome. A postponable decision can be closed and reopened from its
/// timer; the pop-up closes by itself when the time is up.
/// </summary>
public class DecisionPopup : PopUpComponent
{
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI QuestionLabel;
    public TextMeshProUGUI TimeLabel;
    public Image DecisionImage;
    public Image TimeFill;
    public DecisionOptionUI OptionPrefab;
    public Transform OptionParent;
    public ExposedButton PostponeButton;

    private GlobalEventData _eventData;
    private readonly List<DecisionOptionUI> _options = new List<DecisionOptionUI>();

    public override void Init(World world)
    {
        InitPopUp(-1, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther);
        base.Init(world);
        _eventData = null;
        gameObject.SetActive(false);
    }

    public void InitDecisionDisplay(World world, GlobalEventData data)
    {
        var decision = data.Config.Decision;
        if (decision == null || !decision.Enabled || data.DecisionMade)
        {
            return;
        }

        // A decision that cannot be postponed must be answered before anything else.
        InitPopUp(-1, decision.Postponable
            ? PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther
            : PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable);

        _eventData = data;
        HelperMethods.SetLocalizedString(TitleLabel, decision.Title.ToString());
        HelperMethods.SetLocalizedString(QuestionLabel, decision.Question.ToString());
        DecisionImage.sprite = decision.Image;
        PostponeButton.SetActive(decision.Postponable);

        foreach (var option in _options)
        {
            Destroy(option.gameObject);
        }
        _options.Clear();
        if (Navigator != null)
        {
            Navigator.Children.Clear();
        }

        var selectableNavigator = Navigator != null ? Navigator.GetSelectedChild() : null;
        selectableNavigator?.Children.Clear();
        if (decision.Answers != null)
        {
            foreach (var answer in decision.Answers)
            {
                var option = Instantiate(OptionPrefab, OptionParent);
                option.Init(world, answer);
                _options.Add(option);
                selectableNavigator?.Children.Add(option.Button);
            }
        }
        Navigator?.Init();

        Show(world, true);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
        {
            return;
        }

        // Decided elsewhere or timed out (the event system then takes an answer): the pop-up goes.
        // A close refused right after another pop-up closed is tried again the next frame.
        if (_eventData == null || _eventData.DecisionMade ||
            _eventData.GetRuntime(world) >= _eventData.Config.Decision.DecisionDuration)
        {
            Close(world);
            return;
        }

        var decision = _eventData.Config.Decision;
        if (decision.Postponable)
        {
            // Includes closing with the cancel input, which only postpones.
            base.UpdateUi(world);
        }
        else if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && Navigator != null)
        {
            Navigator.UpdateUI();
        }

        float remaining = decision.DecisionDuration - _eventData.GetRuntime(world);
        TimeFill.fillAmount = decision.DecisionDuration > 0 ? Mathf.Clamp01(remaining / decision.DecisionDuration) : 0;
        TimeLabel.text = TimeSystem.GetTimeString(remaining);

        foreach (var option in _options)
        {
            bool possible = option.Decision.AreRequirementsFullfilled(world);
            option.Button.interactable = possible;
            if (option.Button.Pressed() && possible)
            {
                Decide(world, option.Decision);
                return;
            }
        }

        if (decision.Postponable && PostponeButton.Pressed())
        {
            Close(world);
        }
    }

    private void Decide(World world, EventDecision answer)
    {
        _eventData.DecisionMade = true;
        if (answer.Outcome != null)
        {
            GlobalEventSystem.ScheduleEvent(world, answer.Outcome);
        }
        Close(world);
    }

    /// <summary>
    /// The pop-up may be unclosable for the player; once decided or timed out it closes anyway.
    /// </summary>
    private void Close(World world)
    {
        InitPopUp(-1, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther);
        Show(world, false);
        if (!IsShown())
        {
            _eventData = null;
        }
    }
}
