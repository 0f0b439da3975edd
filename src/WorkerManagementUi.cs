/*
 * Lets the player set a target worker count for one building type with a slider that counts in
 * steps of _increment workers. Init sets the label, step size, range and visibility. UpdateUi is
 * polled to apply gamepad axis input and report the target back in real workers. SetSlideValues
 * resets the range and target from outside. Selection state comes from the EventSystem and gamepad
 * selection, and it drives both axis input and the highlighter.
 */
using System;
using I2.Loc;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WorkerManagementUi : Selectable
{
    [ActionIdProperty(typeof(GameActions.Action))]
    public int Axis1DAction = -1;

    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI AmountCurrentLabel;
    public TextMeshProUGUI AmountTotalLabel;
    public ExposedSlider Slider;
    public Image Highlighter;
    
    private int _previousAmount;
    /// <summary>
    /// Seconds an axis must be held before the value starts repeating every frame.
    /// </summary>
    private float _delay = 0.6f;
    private bool _isSelected;
    private Action<RectTransform> _scrollToView;
    private RectTransform _rectTransform;
    /// <summary>
    /// Time the axis has been held past the threshold; zero means the next push takes an immediate
    /// single step.
    /// </summary>
    private float _timeDiff;
    /// <summary>
    /// Number of workers per slider step; it is 1 unless the building needs full staffing.
    /// </summary>
    private int _increment = 1;
    
    public void Init(World world, WorkerManagementData data, Action<RectTransform> scrollToViewAction)
    {
        OccupantSettings settings = data.Setting;
        if (data.IsWorkerManagementBuilding) 
        {
            var labelText = LocalizationManager.GetTermTranslation("MainScene/WorkermanagementDisplay/WorkerPostName", false);
            LocalizationManager.ApplyLocalizationParams(ref labelText, "Specialization", data.JobType.ToLocalizedString(true));
            labelText = LocalizationManager.FixRTL_IfNeeded(labelText);
            NameLabel.text = labelText;
        }
        else
        {
            NameLabel.text = settings.Name.ToString();
        }
        // Full-staff buildings move in whole crews. For example, with MaxWorkerCount 4 and 12
        // total workers, the slider runs 0–3. A target of 7 truncates to 1, which reports 4.
        if (FieldOccupantUtil.FullStaffRequired(settings))
        {
            _increment = settings.Building.MaxWorkerCount;
        }
        _previousAmount = data.PreviousTargetWorkers/_increment;
        
        Slider.minValue = 0;
        Slider.maxValue = data.PreviousTotalWorkers/_increment;
        Slider.value = _previousAmount;
        Slider.wholeNumbers = true;
        
        UpdateLabels();

        _scrollToView = scrollToViewAction;
        _rectTransform = GetComponent<RectTransform>();
        
        // The row is only shown if the building type is researched and at least one such occupant
        // exists.
        gameObject.SetActive(world.Research.IsUnlocked(settings) && WorldUtil.GetFieldOccupantCount(world, o => o.Settings == settings) > 0);
    }
    
    public void UpdateUi(out int targetAmount)
    {
        if (_isSelected && Axis1DAction != -1)
        {
            var value = UISystem.GetAxis(Axis1DAction);
            if (Mathf.Abs(value) > Game.Settings.DeviceInputSettings.StrengthTresholdVertical)
            {
                Slider.ForcePressedState(true);

                // The first frame past the threshold steps once. After _delay seconds of holding,
                // it steps every frame because _timeDiff is not reset while held. Unscaled time
                // keeps this working when the game is paused.
                if (_timeDiff <= 0)
                {
                    SetValue(Slider.value + (value < 0 ? -1 : 1));
                }
                
                _timeDiff += Time.unscaledDeltaTime;
                if (_timeDiff >= _delay)
                {
                    SetValue(Slider.value + (value < 0 ? -1 : 1));
                }
            }
            else
            {
                // Releasing the axis re-arms the immediate step and drops the slider from pressed
                // back to hover.
                _timeDiff = 0;
                Slider.ForceHoverState(true);
            }
        }
        else
        {
            Slider.ForceHoverState(false);
            _timeDiff = 0;
        }

        // Labels are only rewritten when the whole-step value actually changes.
        var newValue = (int) Slider.value;
        if (newValue != _previousAmount)
        {
            _previousAmount = newValue;
            UpdateLabels();
        }

        // The slider holds steps, so the reported target is converted back to workers.
        targetAmount = _previousAmount * _increment;

        if (Highlighter != null && Highlighter.IsActive() != _isSelected)
        {
            Highlighter.gameObject.SetActive(_isSelected);
        }
    }

    /// <summary>
    /// Writes the value without firing the slider's change callbacks; the slider clamps it to its
    /// range.
    /// </summary>
    public void SetValue(float value)
    {
        Slider.SetValueWithoutNotify(value);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        
        if (Highlighter != null)
        {
            Highlighter.gameObject.SetActive(false);
        }
        
        // Releases any forced pressed look so the slider doesn't stay pressed after being hidden.
        Slider?.ForcePressedState(false);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        
        if (EventSystem.current != null)
        {
            // Selection may have changed while the row was disabled, so it is read back from the
            // EventSystem.
            _isSelected = EventSystem.current.currentSelectedGameObject == gameObject;
        }

        if (_isSelected)
        {
            _scrollToView?.Invoke(_rectTransform);
        }
    }
    
    /// <summary>
    /// Only gamepad selection marks the row as selected and scrolls it into view; other devices
    /// leave it unselected.
    /// </summary>
    public override void OnSelect(BaseEventData eventData)
    {
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            base.OnSelect(eventData);
            _isSelected = true;
            _scrollToView?.Invoke(_rectTransform);
        }
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        _isSelected = false;
    }
    public void SetSlideValues(int target, int total)
    {
        Slider.minValue = 0;
        Slider.maxValue = total/_increment;
        
        _previousAmount = target/_increment;
        Slider.value = _previousAmount;
        
        UpdateLabels();
    }
    
    private void UpdateLabels()
    {
        // Both labels show worker counts, converting slider steps back by multiplying with
        // _increment.
        AmountCurrentLabel.text = ((int)(Slider.value* _increment)).ToString();
        AmountTotalLabel.text = ((int)(Slider.maxValue * _increment)).ToString();
    }
}
