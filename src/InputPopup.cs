/*
 * Modal text prompt. The overloaded Show opens it, sets the title and starting text, focuses the
 * input field and stores a callback. UpdateUi keeps Yes disabled while the field is empty or
 * whitespace. On Yes or No it passes true or false, with the current text, to the callback and
 * then closes.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputPopup : PopUpComponent
{
    public TextMeshProUGUI TitleLabel;
    public TMP_InputField InputField;
    public TextMeshProUGUI DefaultLabel;
    public ExposedButton YesButton;
    public ExposedButton NoButton;

    System.Action<bool, string> _action;

    public override void Init(World world)
    {
        InitPopUp(-1, PopUpWindowOption.Stackable | PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable | PopUpWindowOption.LockAllKeys);
        base.Init(world);
        Show(world, false);
    }

    /// <summary>
    /// defaultAsInput decides whether defaultText is prefilled as editable text or shown only in
    /// DefaultLabel while the field starts empty.
    /// </summary>
    public void Show(World world, string title, string defaultText, bool defaultAsInput, System.Action<bool, string> resultAction)
    {
        // The single-argument Show returns early when the pop-up is already open, so calling this
        // again while open still replaces the text, title and callback.
        Show(world, true);

        // default text
        if (defaultAsInput)
        {
            InputField.text = defaultText;
            DefaultLabel.text = string.Empty;
        }
        else
        {
            InputField.text = string.Empty;
            DefaultLabel.text = defaultText;
        }

        // title
        HelperMethods.SetLocalizedString(TitleLabel, title);

        // focus
        if (EventSystem.current != null)
        {
            // Selecting the field lets the player type at once without clicking it.
            EventSystem.current.SetSelectedGameObject(InputField.gameObject);
        }

        // callback
        _action = resultAction;
    }

    public override void UpdateUi(World world)
    {
        if (IsShown() == false) return;

        YesButton.interactable = !string.IsNullOrWhiteSpace(InputField.text);

        // Only one of the two buttons is handled per frame, so the callback runs at most once
        // before the pop-up closes.
        if (YesButton.Pressed())
        {
            _action(true, InputField.text);
            Show(world, false);
        }
        else if (NoButton.Pressed())
        {
            _action(false, InputField.text);
            Show(world, false);
        }
    }

    public override void Show(World world, bool show)
    {
        if (show == IsShown()) return;

        base.Show(world, show);
    }

    public void Toggle(World world)
    {
        Show(world, !IsShown());
    }
}
