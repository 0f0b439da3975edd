/*
 * Fills a scroll list with one item per save that SaveSystem reports and acts on the chosen save.
 * Each item is given this panel through Init, and SetSelectedSave records the choice and can
 * scroll it to the centre. UpdateUi reads SelectedSave to load or delete, and it recomputes the
 * three button states every frame. Show(true) rebuilds the list, which clears the selection. A
 * confirmed delete rebuilds the list again or closes the panel when no save remains.
 */
using System.Linq;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Components.StartScreen
{
    /// <summary>
    /// Lists the save files for loading: one entry per save, newest first as SaveSystem orders
    /// them; the load button opens the selected save, delete removes it after a confirmation.
    /// </summary>
    public class LoadGamePanel : PanelBase, ISavefileList
    {
        public UI.Components.StartScreen.SavefileListItem SaveButtonPrefab;

        public ScrollRect ScrollRect;
        public ExposedButton BackButton;
        public ExposedButton DeleteButton;
        public ExposedButton LoadButton;
        public ConfirmationDialog ConfirmationDialog;
        public Transform SaveFileList;
        public ExposedButtonListNavigator Navigator;

        private bool _showDeleteButton;

        public SaveFileInformation SelectedSave { get; private set; }

        public void SetSelectedSave(RectTransform target, SaveFileInformation save, bool scroll)
        {
            SelectedSave = save;
            if (scroll && target != null)
            {
                // Forces a layout pass so the target's rect is current before ScrollToCenter
                // measures it.
                Canvas.ForceUpdateCanvases();
                ScrollRect.ScrollToCenter(target, 0f);
            }
        }

        /// <summary>
        /// Both action buttons start disabled because nothing is selected yet; showDeleteButton
        /// also hides delete for good and is checked again each frame.
        /// </summary>
        public void Init(UI.Components.StartScreen.IParentUi parentUi, bool showDeleteButton)
        {
            base.Init(parentUi);

            _showDeleteButton = showDeleteButton;
            DeleteButton.interactable = false;
            LoadButton.interactable = false;
            DeleteButton.gameObject.SetActive(showDeleteButton);
            // The confirmation opens only when a save is to be deleted.
            ConfirmationDialog.gameObject.SetActive(false);
        }

        public override void Init(World world)
        {
        }

        public override void UpdateUi(World world)
        {
            // Input is handled only while shown and interactable, but the button states below are
            // refreshed in every case.
            if (IsShown() && interactable)
            {
                if (BackButton.Pressed())
                {
                    Show(false);
                    // Returning here skips the load and delete checks in the frame that closes the
                    // panel.
                    return;
                }

                Navigator.UpdateUI();

                // An incompatible save stays listed (with its marker) but cannot be opened.
                if (LoadButton.Pressed() && SelectedSave != null && SaveSystem.IsCompatible(SelectedSave))
                {
                    // Locks the panel while the save loads; nothing here unlocks it again.
                    SetInteractable(false);
                    _parentUi?.ShowLoadingScreen();
                    SaveSystem.LoadSave(SelectedSave);
                }

                if (DeleteButton.Pressed() && SelectedSave != null)
                {
                    // The panel stays locked while the dialog is open, and the callback unlocks it
                    // for both answers.
                    SetInteractable(false);
                    ConfirmationDialog.Show(LocalizationManager.GetTermTranslation("StartScene/SaveGame/ReallyDelete"), SelectedSave.GetDisplayName(), yes =>
                    {
                        SetInteractable(true);
                        if (!yes)
                        {
                            return;
                        }
                        SaveSystem.DeleteSave(SelectedSave);
                        _parentUi?.RefreshUi();
                        // With the last save gone there is nothing left to load.
                        if (SaveSystem.GetAllSaveFiles().Count == 0)
                        {
                            Show(false);
                            return;
                        }
                        // Rebuilding destroys the old items and resets SelectedSave to null before
                        // SelectFirst runs.
                        UpdateSaveButtons();
                        SelectFirst();
                    });
                }
            }

            BackButton.interactable = interactable;
            // Load also needs a compatible selection; delete needs a selection and the flag from
            // Init.
            LoadButton.interactable = interactable && SelectedSave != null && SaveSystem.IsCompatible(SelectedSave);
            DeleteButton.interactable = interactable && SelectedSave != null && _showDeleteButton;
        }

        public override void Show(bool show)
        {
            if (show)
            {
                UpdateSaveButtons();
            }

            base.Show(show);
        }

        public void UpdateSaveButtons()
        {
            // Destroy is deferred to the end of the frame, so the navigator list is cleared
            // directly to drop the old buttons at once.
            foreach (Transform child in SaveFileList)
            {
                Destroy(child.gameObject);
            }
            Navigator.Children.Clear();

            SelectedSave = null;
            FirstSelected = null;
            foreach (SaveFileInformation save in SaveSystem.GetAllSaveFiles().ToList())
            {
                UI.Components.StartScreen.SavefileListItem instance = Instantiate(SaveButtonPrefab, SaveFileList);
                instance.name = save.Name;
                instance.Init(save, this);
                instance.LoadButton.UseSpecificNavigation = true;
                Navigator.Children.Add(instance.LoadButton);
                // The first item's load button becomes FirstSelected; with no saves it stays null.
                if (FirstSelected == null)
                {
                    FirstSelected = instance.LoadButton.gameObject;
                }
            }

            // Navigation is built after every item is added, so it covers the whole list.
            Navigator.Init();
            DeleteButton.interactable = false;
            LoadButton.interactable = false;
        }
    }
}
