/*
 * Shows a yes/no dialog with a localized title and description, and reports the choice through a
 * stored callback. Show and ShowAndWait both reset the result state and store the callback. Update
 * then checks the two buttons each frame, calls the callback and hides the dialog. ShowAndWait is
 * a coroutine form that also makes the given panel non-interactable and yields until Update
 * records a result, then restores it.
 */
using System.Collections;
using TMPro;

public class ConfirmationDialog : CloseableUIComponent
{
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI DescriptionLabel;
    public ExposedButton YesButton;
    public ExposedButton NoButton;

    private bool _hasResult;
    private bool _result;
    private System.Action<bool> _action;

    public IEnumerator ShowAndWait(string title, string description, PanelBase panel, System.Action<bool> resultAction) {
        panel.SetInteractable(false);
        Show(true);
        
        TitleLabel.SetLocalizedString(title);
        DescriptionLabel.SetLocalizedString(description);
        _hasResult = false;
        _result = false;
        _action = resultAction;
        
        // Update sets _hasResult when either button is pressed; until then this yields every frame
        // and the panel stays non-interactable.
        while (!_hasResult) {
            yield return true;
        }
        
        panel.SetInteractable(true);
    }

    public void Show(string title, string description, System.Action<bool> resultAction) {
        Show(true);
        
        TitleLabel.SetLocalizedString(title);
        DescriptionLabel.SetLocalizedString(description);
        _hasResult = false;
        _result = false;
        _action = resultAction;
    }

    // Update is called once per frame
    public void Update() {
        // Yes is checked first, so if both buttons report a press in one frame only true is
        // delivered. _action must have been set by Show or ShowAndWait before any press.
        if (YesButton.Pressed()) {
            _result = true;
            _hasResult = true;
            _action(_result);
            Show(false);
        }
        else if (NoButton.Pressed()) {
            _result = false;
            _hasResult = true;
            _action(_result);
            Show(false);
        }
    }

    public override void Init(World world) {
    }

    public override void UpdateUi(World world) {
    }
}
