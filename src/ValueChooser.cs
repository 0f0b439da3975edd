/*
 * Lets the user cycle through a list of values with two buttons or an axis, showing the current
 * value in a label with enums and bools localized. Init stores the values and resets the index.
 * UpdateUi must be called each frame to read input, step the index with wraparound and
 * auto-repeat, and update the hover visuals. WasChanged reports whether any step happened since
 * Init or ResetChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Rewired;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class ValueChooser : Selectable
{
    public ExposedButton LeftButton;
    public ExposedButton RightButton;
    public TextMeshProUGUI ValueLabel;
    public TextMeshProUGUI TypeLabel;
    public GameObject HoverImage;

    public GameObject ScaleGameObject;
    public float ScaleOnHover = 1.1f;

    [ActionIdProperty(typeof(GameActions.Action))]
    public int Axis1DInput = -1;

    private string _titleTerm;
    /// <summary>
    /// Held by reference, so later edits to a list passed to the non-generic Init show up here.
    /// </summary>
    private List<object> _values;
    private int _selectedIndex;
    private bool _isSelected;
    private bool _wasChanged;
    private Tweener _tween;

    /// <summary>
    /// Seconds the axis has been held; 0 allows a step, and the value wraps to 0 after passing
    /// _delay so that a held axis repeats.
    /// </summary>
    private float _timeWaited;
    private float _delay = 0.3f;

    public bool UseAutoNavigation = true;


    private void Settings_OnLanguageChange()
    {
        if (!string.IsNullOrWhiteSpace(_titleTerm))
        {
            if (TypeLabel != null)
            {
                TypeLabel.text = LocalizationManager.GetTermTranslation(_titleTerm);
            }

            SetSelectedIndex(_selectedIndex);
        }
    }

    /// <summary>
    /// Boxes the values into a new list, so value-type items compare by value in SetSelectedValue.
    /// </summary>
    public void Init<T>(string titleTerm, List<T> values)
    {
        Init(titleTerm, values.Cast<object>().ToList());
    }

    public void Init(string titleTerm, List<object> values)
    {
        _wasChanged = false;
        _values = values;

        _titleTerm = titleTerm;
        if (TypeLabel != null)
        {
            TypeLabel.text = LocalizationManager.GetTermTranslation(_titleTerm);
            if (string.IsNullOrEmpty(TypeLabel.text))
            {
                TypeLabel.text = titleTerm;
            }
        }

        // An empty list gives index -1, which GetSelectedValue turns into null; with one value or
        // none the arrow buttons are hidden.
        SetSelectedIndex(_values.Count > 0 ? 0 : -1);

        bool interactable = _values.Count > 1;
        LeftButton.SetActive(interactable);
        RightButton.SetActive(interactable);

        // The mode is set on a copy and assigned back because navigation is a struct.
        if (!UseAutoNavigation)
        {
            var nav = navigation;
            nav.mode = Navigation.Mode.None;
            navigation = nav;
        }
    }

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

    private void Hover(bool hover)
    {
        if (!interactable)
        {
            return;
        }

        if (ScaleGameObject != null)
        {
            // Tweens the scale over 0.1 s toward ScaleOnHover while the axis is pushed and back to
            // 1 otherwise; the tween is kept so OnDisable can stop it.
            _tween = ScaleGameObject.transform.DOScale(hover ? ScaleOnHover : 1, 0.1f);
        }
    }

    public void UpdateUi()
    {
        if (!interactable)
        {
            return;
        }

        // The image is shown only for gamepad selection, and it is touched only when its state
        // differs from _isSelected.
        if (HoverImage != null && HoverImage.activeInHierarchy != _isSelected)
        {
            HoverImage.gameObject.SetActive(
                _isSelected && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad);
        }

        float input = Axis1DInput != -1 ? UISystem.GetAxis(Axis1DInput) : 0;
        var left = input < -Game.Settings.DeviceInputSettings.StrengthTresholdVertical;
        var right = input > Game.Settings.DeviceInputSettings.StrengthTresholdVertical;

        if (_isSelected)
        {
            // Example with _delay 0.3: the first pushed frame steps because the timer is 0, then
            // the timer grows. Once it exceeds 0.3 it is zeroed here and that frame steps again,
            // so a held axis repeats about every 0.3 s. Button presses alone never advance the
            // timer, so each frame in which Pressed reports true steps once.
            if (_timeWaited > _delay)
            {
                _timeWaited = 0;
            }
            LeftButton.ForceHover(left);
            RightButton.ForceHover(right);
            Hover(left || right);
        }

        if (LeftButton.Pressed() || (_isSelected && left))
        {
            if (_timeWaited <= 0)
            {
                // Wraps at both ends: with 3 values, index 0 going left becomes 2 and index 2
                // going right becomes 0.
                _selectedIndex--;
                if (_selectedIndex < 0)
                {
                    _selectedIndex += _values.Count;
                }

                SetSelectedIndex(_selectedIndex);
                _wasChanged = true;
            }
        }

        if (RightButton.Pressed() || (_isSelected && right))
        {
            if (_timeWaited <= 0)
            {
                _selectedIndex++;
                if (_selectedIndex >= _values.Count)
                {
                    _selectedIndex -= _values.Count;
                }

                SetSelectedIndex(_selectedIndex);
                _wasChanged = true;
            }
        }

        if (left || right)
        {
            _timeWaited += Time.unscaledDeltaTime;
        }
        else
        {
            _timeWaited = 0;
        }
    }

    /// <summary>
    /// A value not in the list gives index -1, which leaves the label unchanged.
    /// </summary>
    public void SetSelectedValue(object selected)
    {
        SetSelectedIndex(_values.IndexOf(selected));
    }

    /// <summary>
    /// The label gets ToString first and is replaced by the localized text for enums and bools. A
    /// null value, such as from index -1, leaves the label as it was.
    /// </summary>
    public void SetSelectedIndex(int index)
    {
        _selectedIndex = index;

        var selectedValue = GetSelectedValue();
        if (ValueLabel != null && selectedValue != null)
        {
            ValueLabel.text = selectedValue.ToString();
            if (selectedValue is Enum)
            {
                ValueLabel.text = ((Enum)selectedValue).ToLocalizedString();
                return;
            }

            if (selectedValue is bool)
            {
                bool selectedValueBool = (bool)selectedValue;
                ValueLabel.text = selectedValueBool.ToLocalizedString();
            }
        }
    }

    public object GetSelectedValue()
    {
        if (_selectedIndex < 0)
        {
            return null;
        }

        return _values[_selectedIndex];
    }

    /// <summary>
    /// This is an unboxing cast: a stored value of another type throws InvalidCastException, and no
    /// selection gives default(T).
    /// </summary>
    public T GetSelectedValue<T>()
    {
        if (_selectedIndex < 0)
        {
            return default;
        }

        return (T)(_values[_selectedIndex]);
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

        if (ScaleGameObject != null)
        {
            _tween?.Kill();
            ScaleGameObject.transform.localScale = Vector3.one;
        }

        if (HoverImage != null)
        {
            HoverImage.gameObject.SetActive(false);
        }

        // Clears the EventSystem selection if it points here, so a hidden chooser does not keep
        // focus.
        if (UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == gameObject)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public bool WasChanged()
    {
        return _wasChanged;
    }

    public void ResetChanged()
    {
        _wasChanged = false;
    }
}
