/*
 * Shows one save in the save list: its name, an autosave suffix, last-played date, difficulty, day
 * count and an incompatibility marker. The parent list's selection is set when the load button is
 * pressed, when gamepad focus lands on the load button, or when the row itself is selected. Each
 * frame the load button's toggle is set to match whether the parent has this save selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Components.StartScreen
{
    public class SavefileListItem : Selectable, ISelectHandler
    {
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI DetailsLabel;
        public TextMeshProUGUI DateLabel;
        public GameObject IncompatibleMarker;
        public ExposedButton LoadButton;

        private ISavefileList _parentPanel;

        [System.NonSerialized]
        public SaveFileInformation Save;

        [System.NonSerialized]
        public RectTransform RectTransform;

        public void Init(SaveFileInformation save, ISavefileList parentPanel)
        {
            Save = save;
            _parentPanel = parentPanel;
            // Non-autosaves get an empty suffix after the space.
            NameLabel.text = $"{save.GetDisplayName()} {(save.AutoSave ? I2.Loc.LocalizationManager.GetTermTranslation("StartScene/LoadGame/Autosave") : "")}";
            // "g" is the general short date and time pattern of the current culture.
            DateLabel.text = save.LastPlayedDate.ToString("g");
            string translateParameter = I2.Loc.LocalizationManager.GetTermTranslation("StartScene/LoadGame/SaveDescription", false);
            // Fills the Difficulty and DayCount placeholders first, then applies the right-to-left
            // fix to the finished string.
            I2.Loc.LocalizationManager.ApplyLocalizationParams(ref translateParameter, "Difficulty", save.DifficultyMode.Name.ToStringNoRTL());
            I2.Loc.LocalizationManager.ApplyLocalizationParams(ref translateParameter, "DayCount", save.Days.ToString());
            translateParameter = I2.Loc.LocalizationManager.FixRTL_IfNeeded(translateParameter);
            HelperMethods.SetLocalizedString(DetailsLabel, translateParameter);
            LoadButton.Toggle(_parentPanel.SelectedSave == Save);
            RectTransform = GetComponent<RectTransform>();
            // The marker shows when SaveSystem reports the save as not compatible.
            IncompatibleMarker.SetActive(!SaveSystem.IsCompatible(save));
        }

        public void Update()
        {
            // Update can run before Init; until a parent is set, the item does nothing.
            if (_parentPanel == null || LoadButton == null)
            {
                return;
            }
            bool isGamepad = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad;
            // With a gamepad, focus on the load button selects this save, with no press needed.
            if (LoadButton.Pressed() || (isGamepad && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == LoadButton.gameObject))
            {
                _parentPanel.SetSelectedSave(RectTransform, Save, isGamepad);
            }
            LoadButton.Toggle(_parentPanel.SelectedSave == Save);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            // Pointer selection reports a non-gamepad choice and axis navigation a gamepad one;
            // any other kind of event selects nothing in the parent.
            if (eventData is PointerEventData)
            {
                _parentPanel.SetSelectedSave(RectTransform, Save, false);
            }
            else if (eventData is AxisEventData)
            {
                _parentPanel.SetSelectedSave(RectTransform, Save, true);
            }
        }
    }
}
