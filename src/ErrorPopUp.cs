/*
 * Shows a localized error message and keeps it active until the close button is pressed. The Show
 * coroutine waits on _isOpen. Update clears _isOpen on a press, which ends the wait loop, and the
 * coroutine then deactivates the popup.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ErrorPopUp : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI DescriptionLabel;
    public ExposedButton CloseButton;

    private bool _isOpen;

    public IEnumerator Show(string title, string description) {
        gameObject.SetActive(true);
        Title.SetLocalizedString(title);
        DescriptionLabel.SetLocalizedString(description);
        _isOpen = true;

        while (_isOpen) {
            yield return true;
        }
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    public void Update() {
        if (CloseButton.Pressed()) {
            _isOpen = false;
        }
    }
}
