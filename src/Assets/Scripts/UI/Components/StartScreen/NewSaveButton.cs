/*
 * Drives the list entry for starting a new game, which stands for "no save" by holding a null
 * save. Pressing it, or putting gamepad focus on it, selects null in the parent list. On every
 * frame the button toggle is set to match whether the parent's selection is null.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Components.StartScreen
{
    public class NewSaveButton : MonoBehaviour
    {
        public ExposedButton Button;
        
        private SaveFileInformation _save;
        private ISavefileList _parentPanel;
        private RectTransform _rectTransform;

        public void Init(ISavefileList parentPanel)
        {
            // Null stands for a new game, so the parent's SelectedSave being null means this
            // button is the one selected.
            _save = null;
            _parentPanel = parentPanel;
            Button.Toggle(_parentPanel.SelectedSave == _save);
            _rectTransform = GetComponent<RectTransform>();
            Button.UseSpecificNavigation = true;
        }

        public void Update()
        {
            //Handle Pressing the new Game Button separately
            bool isGamepad = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad;
            // With a gamepad, focus alone selects the entry, with no press needed.
            if (Button.Pressed() || (isGamepad && EventSystem.current?.currentSelectedGameObject == gameObject))
            {
                // As _save is always null here, this reduces to "another save is selected", so
                // SetSelectedSave is called only when the selection actually moves to this button.
                if (_parentPanel.SelectedSave == null || _parentPanel.SelectedSave != _save)
                {
                    _parentPanel.SetSelectedSave(_rectTransform, _save, isGamepad);
                }
            }
            Button.Toggle(_parentPanel.SelectedSave == _save);
        }
    }
}
