/*
 * Wraps a slider with a localized title, a progress label shown as a percentage or as value/max,
 * and gamepad axis control. UpdateUi must run each frame: it flags any drift from the value given
 * to Init, moves the slider by the axis while selected, and rewrites the label. Changes are read
 * through WasChanged and cleared with ResetChanged.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using Rewired;

public class ValueSlider : Selectable
{
    public ExposedSlider Slider;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI ProgressText;

    public Image HoverImage;

    [ActionIdProperty(typeof(GameActions.Action))]
    public int Axis1DAction = -1;

    private bool _showPercentage;
    private bool _isSelected;
    private bool _wasChanged;
    /// <summary>
    /// Value that counts as 100 percent; -1, or any value of 0 or less, makes the label use the
    /// slider's full range.
    /// </summary>
    private float _hundredPercent;
    private float _oldValue;
    private string _titleTerm;

    private float _timeDiff;
    private float _delay = 0.3f;
    /// <summary>
    /// Part of a whole-number target lost when the slider rounds, carried into the next frame so
    /// that slow pushes still add up.
    /// </summary>
    private float _axisRemainder;

    private void Settings_OnLanguageChange()
    {
        if (!string.IsNullOrWhiteSpace(_titleTerm) && Title != null)
        {
            HelperMethods.SetLocalizedString(
                Title,
                LocalizationManager.GetTermTranslation(_titleTerm));
        }
    }

    /// <summary>
    /// Fractional slider without a custom 100 percent point; the percentage then spans min to max.
    /// </summary>
    public void Init(string titleTerm, float min, float max, float value, bool showPercentage)
    {
        _titleTerm = titleTerm;
        _wasChanged = false;

        Slider.wholeNumbers = false;
        Slider.minValue = min;
        Slider.maxValue = max;
        Slider.value = value;
        _oldValue = value;

        if (Title != null)
        {
            HelperMethods.SetLocalizedString(
                Title,
                LocalizationManager.GetTermTranslation(titleTerm));
        }

        _showPercentage = showPercentage;
        _hundredPercent = -1;
    }

    public void Init(string titleTerm, float min, float max, float hundredPercent, float value, bool wholeNumbers = false,
        bool showPercentage = true)
    {
        _titleTerm = titleTerm;
        _wasChanged = false;

        Slider.wholeNumbers = wholeNumbers;
        Slider.minValue = min;
        Slider.maxValue = max;
        Slider.value = value;
        _hundredPercent = hundredPercent;
        _oldValue = value;

        if (Title != null)
        {
            HelperMethods.SetLocalizedString(
                Title,
                LocalizationManager.GetTermTranslation(_titleTerm));
        }

        _showPercentage = showPercentage;
    }

    /// <summary>
    /// Only gamepad selection counts, and the axis is read only while _isSelected is true.
    /// </summary>
    public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
    {
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            base.OnSelect(eventData);
            _isSelected = true;
        }
    }

    public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        _isSelected = false;
    }

    public float GetValue()
    {
        return Slider.value;
    }

    /// <summary>
    /// Sets the value without raising the slider's value-changed event and marks the field as
    /// changed.
    /// </summary>
    public void SetValue(float value)
    {
        _wasChanged = true;

        Slider.SetValueWithoutNotify(value);
    }

    public void UpdateUi()
    {
        // ResetChanged keeps _oldValue, so the flag comes back here while the value still differs
        // from the Init value.
        if (!Mathf.Approximately(_oldValue, GetValue()))
        {
            _wasChanged = true;
        }

        if (HoverImage != null && HoverImage.IsActive() != _isSelected)
        {
            HoverImage.gameObject.SetActive(
                _isSelected);
        }

        if (_isSelected && Axis1DAction != -1)
        {
            var axis = UISystem.GetAxis(Axis1DAction);
            if (Mathf.Abs(axis) > Game.Settings.DeviceInputSettings.StrengthTresholdVertical)
            {
                // In right-to-left languages the axis sign is flipped.
                if (LocalizationManager.IsRight2Left)
                {
                    axis *= -1;
                }

                _wasChanged = true;
                Slider.ForcePressedState(true);
                // The first frame of a push moves by a fixed 0.01 (1 for whole numbers); after 0.3
                // seconds the value moves continuously at the axis strength per second.
                if (_timeDiff <= 0)
                {
                    _axisRemainder = 0f;
                    SetValue(Slider.value + Mathf.Sign(axis) * (Slider.wholeNumbers ? 1f : 0.01f));
                }

                _timeDiff += Time.unscaledDeltaTime;
                if (_timeDiff >= _delay)
                {
                    var target = Slider.value + _axisRemainder + axis * Time.unscaledDeltaTime;
                    SetValue(target);
                    // Example with whole numbers at 5, axis 0.8 and 0.016 s frames: the target
                    // 5.0128 rounds back to 5, the 0.0128 left over is carried, and the value
                    // rises by one once the carried amount brings the target to the rounding
                    // point. The clamp keeps the carry within half a step.
                    _axisRemainder = Slider.wholeNumbers ? Mathf.Clamp(target - Slider.value, -0.5f, 0.5f) : 0f;
                }
            }
            else
            {
                _timeDiff = 0;
                // With the axis released, the press timer restarts and the slider is forced into
                // its hover state.
                Slider.ForceHoverState(true);
            }
        }
        else
        {
            Slider.ForceHoverState(false);
            _timeDiff = 0;
        }

        if (_showPercentage)
        {
            float hundredPercent;
            if (_hundredPercent > 0)
            {
                // Measures 100 percent from minValue to the custom point, while the value itself
                // is divided as it is. Example: range 0 to 2, no custom point, value 1.5: one
                // percent is 0.02, and 1.5/0.02 rounds up to 75%.
                hundredPercent = _hundredPercent - Slider.minValue;
            }
            else
            {
                hundredPercent = Slider.maxValue - Slider.minValue;
            }

            float onePercent = hundredPercent / 100;
            var valueInPercent = Mathf.CeilToInt(Slider.value / onePercent);

            ProgressText.text = valueInPercent + "%";
        }
        else
        {
            // Example: value 3 and maximum 10 show 3/10.
            ProgressText.text = Slider.value + "/" + Slider.maxValue;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (GameSettings.Instance != null)
        {
            GameSettings.Instance.OnLanguageChange += Settings_OnLanguageChange;
        }

        if (UnityEngine.EventSystems.EventSystem.current != null)
        {
            _isSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == gameObject;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (GameSettings.Instance != null)
        {
            GameSettings.Instance.OnLanguageChange -= Settings_OnLanguageChange;
        }

        if (HoverImage != null)
        {
            HoverImage.gameObject.SetActive(false);
        }

        // Releases the forced pressed look so it does not remain after the slider is re-enabled.
        Slider.ForcePressedState(false);
    }

    public bool WasChanged()
    {
        return _wasChanged;
    }

    public float GetOldValue()
    {
        return _oldValue;
    }

    public void ResetChanged()
    {
        _wasChanged = false;
    }
}
