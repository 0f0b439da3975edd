/*
 * Text-entry dialog that reports confirm or cancel, together with the entered text, through a
 * callback. Show puts the default text either in the input field or in a separate label, focuses
 * the field and resets the result. Update checks the buttons each frame and hides the dialog after
 * a choice. HasResult lets callers poll for completion.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputDialog : MonoBehaviour
{
    public TextMeshProUGUI TitleLabel;
    public TMP_InputField InputField;
    public TextMeshProUGUI DefaultLabel;
    public ExposedButton YesButton;
    public ExposedButton NoButton;
    
    private bool _hasResult;
    private bool _result;
    private System.Action<bool, string> _action;

    public void Show(string title, string defaultText, bool defaultAsInput, System.Action<bool, string> resultAction) {
        gameObject.SetActive(true);

        // When defaultAsInput is false the field starts empty and the default appears only in
        // DefaultLabel, so Yes stays disabled until the user types.
        if (defaultAsInput) {
            InputField.text = defaultText;
            DefaultLabel.text = string.Empty;
        }
        else {
            InputField.text = string.Empty;
            DefaultLabel.text = defaultText;
        }
        TitleLabel.SetLocalizedString(title);

        EventSystem.current.SetSelectedGameObject(InputField.gameObject);
        _hasResult = false;
        _result = false;
        _action = resultAction;
    }

    public bool HasResult() { return _hasResult; }

    // Update is called once per frame
    public void Update() {
        // This is recomputed every frame, so Yes is interactable only while the text holds a
        // non-whitespace character; "  " disables it. The cancel path also passes the current text
        // to the callback.
        YesButton.interactable = !string.IsNullOrWhiteSpace(InputField.text);
        if (YesButton.Pressed()) {
            _result = true;
            _hasResult = true;
            _action(_result, InputField.text);
            gameObject.SetActive(false);
        }
        else if (NoButton.Pressed()) {
            _result = false;
            _hasResult = true;
            _action(_result, InputField.text);
            gameObject.SetActive(false);
        }
    }
}
