/*
 * Wraps a TMP input field with a localized title, a hover image shown while it holds gamepad
 * selection, and change tracking against a baseline text. Init sets the baseline, UpdateUi
 * recomputes the changed flag from it on every call, and ResetChanged moves the baseline to the
 * current text.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using UnityEngine.EventSystems;

public class TextInputField : Selectable
{
    public TextMeshProUGUI Title;
    public TMP_InputField InputField;
    public Image HoverImage;

    private bool _isSelected;
    private bool _wasChanged;
    private string _oldValue;
    private string _titleTerm;

    /// <summary>
    /// Subscribed in OnEnable; re-translates the title from the term stored by Init, and does
    /// nothing before Init or with a blank term.
    /// </summary>
    private void Settings_OnLanguageChange()
    {
        if (!string.IsNullOrWhiteSpace(_titleTerm) && Title != null)
        {
            HelperMethods.SetLocalizedString(
                Title,
                LocalizationManager.GetTermTranslation(_titleTerm));
        }
    }

    public void Init(string titleTerm, string text)
    {
        _titleTerm = titleTerm;
        _wasChanged = false;
        _oldValue = text;

        InputField.text = text;

        if (Title != null)
        {
            HelperMethods.SetLocalizedString(
                Title,
                LocalizationManager.GetTermTranslation(titleTerm));
        }
    }

    /// <summary>
    /// Selections made while the current device is not a gamepad are ignored, so the hover image
    /// stays off for them.
    /// </summary>
    public override void OnSelect(BaseEventData eventData)
    {
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            base.OnSelect(eventData);
            _isSelected = true;
        }
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        _isSelected = false;
    }

    public string GetText()
    {
        return InputField.text;
    }

    /// <summary>
    /// The flag set here lasts only until the next UpdateUi, which replaces it with a comparison
    /// against the baseline.
    /// </summary>
    public void SetText(string text)
    {
        _wasChanged = true;

        InputField.text = text;
    }

    public void UpdateUi()
    {
        if (HoverImage != null && HoverImage.IsActive() != _isSelected)
        {
            HoverImage.gameObject.SetActive(
                _isSelected);
        }

        // Text equal to the baseline clears the flag again, e.g. after editing back to the
        // original text.
        _wasChanged = _oldValue != InputField.text;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (GameSettings.Instance != null)
        {
            GameSettings.Instance.OnLanguageChange += Settings_OnLanguageChange;
        }

        // Reads the current selection directly, whatever the device.
        if (EventSystem.current != null)
        {
            _isSelected = EventSystem.current.currentSelectedGameObject == gameObject;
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
    }

    public bool WasChanged()
    {
        return _wasChanged;
    }

    public string GetOldText()
    {
        return _oldValue;
    }

    public void ResetChanged()
    {
        _oldValue = InputField.text;
        _wasChanged = false;
    }
}
