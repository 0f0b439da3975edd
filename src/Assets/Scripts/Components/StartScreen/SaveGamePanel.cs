/*
 * Lists the save files as selectable buttons under a leading "new save" entry, and lets the player
 * overwrite the selected save, create a new one or delete one, each after a dialog.
 * UpdateSaveButtons rebuilds the list and its navigator whenever the panel is shown and after a
 * delete. UpdateUi runs every frame: while a dialog is open the panel is made non-interactable,
 * and each dialog callback restores interactivity before it acts. Saving is disabled while the
 * world map is rebuilding. SelectedSave decides the path: null means a new file is created,
 * otherwise that save is overwritten.
 */
using System.Linq;
using I2.Loc;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Components.StartScreen
{
    public class SaveGamePanel : PanelBase, ISavefileList
    {
        public UI.Components.StartScreen.SavefileListItem SaveButtonPrefab;
        public UI.Components.StartScreen.NewSaveButton CreateNewSavePrefab;

        public ScrollRect ScrollRect;
        public ExposedButton BackButton;
        public ExposedButton DeleteButton;
        public ExposedButton SaveButton;
        public ConfirmationDialog ConfirmationDialog;
        public InputDialog InputDialog;
        public Transform SaveFileList;
        public ExposedButtonListNavigator Navigator;

        private bool _showDeleteButton;

        public SaveFileInformation SelectedSave { get; private set; }



        /// <summary>
        /// Records which save a later Save or Delete press acts on; null means Save creates a new
        /// file. When scroll is true, canvases are rebuilt first so the target's layout position is
        /// current before the scroll rect moves to it.
        /// </summary>
        public void SetSelectedSave(RectTransform target, SaveFileInformation save, bool scroll)
        {
            SelectedSave = save;
            if (scroll)
            {
                Canvas.ForceUpdateCanvases();
                ScrollRect.ScrollToCenter(target, 0f);
            }
        }

        /// <summary>
        /// Delete starts disabled because nothing is selected yet; the stored flag also gates
        /// Delete's interactability in every later UpdateUi.
        /// </summary>
        public void Init(UI.Components.StartScreen.IParentUi startScreenUi, bool showDeleteButton)
        {
            base.Init(startScreenUi);

            _showDeleteButton = showDeleteButton;
            DeleteButton.interactable = false;
            SaveButton.interactable = true;
            DeleteButton.gameObject.SetActive(showDeleteButton);
        }

        public override void Init(World world)
        {

        }

        public override void UpdateUi(World world)
        {
            // Presses are only handled while the panel is shown and interactable, but the button
            // states at the end of the method are refreshed every frame either way.
            if (IsShown() && interactable)
            {
                if (BackButton.Pressed())
                {
                    Show(false);
                }

                Navigator.UpdateUI();
                SaveButton.interactable = !world.WorldMap.IsRebuilding;

                if (SaveButton.Pressed())
                {
                    SetInteractable(false);

                    // With a save selected the player confirms an overwrite; with none selected a
                    // name prompt creates a new file.
                    if (SelectedSave != null)
                    {
                        ConfirmationDialog.Show(LocalizationManager.GetTermTranslation("StartScene/SaveGame/ReallyOverwrite"), SelectedSave.GetDisplayName(), yes =>
                        {
                            SetInteractable(true);
                            if (yes)
                            {
                                SaveSystem.Save(SelectedSave);
                                Game.CurrentSaveFile = SelectedSave;
                                Show(false);
                            }
                            else
                            {
                                // Declining the overwrite clears the selection and moves focus
                                // back to the new-save entry at the top of the list.
                                var target = FirstSelected.GetComponent<RectTransform>();
                                SetSelectedSave(target, null, true);
                                SelectFirst();
                            }
                        });
                    }
                    else
                    {
                        SetInteractable(false);
                        string name = LocalizationManager.GetTermTranslation("MainScene/SaveGamePanel/EnterName");
                        bool hideCancel = false;
                        // If a save is already in use, its name is prefilled and the dialog's
                        // cancel option is hidden.
                        if (Game.CurrentSaveFile != null)
                        {
                            name = Game.CurrentSaveFile.Name;
                            hideCancel = true;
                        }
                        InputDialog.Show(LocalizationManager.GetTermTranslation("MainScene/SaveGamePanel/CreateNew"), name, hideCancel, (yes, savename) =>
                        {
                            SetInteractable(true);
                            if (!yes)
                            {
                                return;
                            }
                            // The new save is stamped with the world's current day count and
                            // difficulty.
                            SaveFileInformation saveFile =
                                SaveFileInformation.GenerateNew(savename, world.Time.Days,
                                    world.DifficultyMode,
                                    world.Difficulty);
                            SaveSystem.Save(saveFile);
                            Game.CurrentSaveFile = saveFile;
                            Show(false);
                        });
                    }
                }

                if (DeleteButton.Pressed())
                {
                    SetInteractable(false);
                    ConfirmationDialog.Show(LocalizationManager.GetTermTranslation("StartScene/SaveGame/ReallyDelete"), SelectedSave.GetDisplayName(), yes =>
                    {
                        SetInteractable(true);
                        if (!yes)
                        {
                            return;
                        }
                        SaveSystem.DeleteSave(SelectedSave);
                        // After deleting, the parent screen refreshes its own save-dependent
                        // buttons and this list is rebuilt so the removed entry disappears.
                        _parentUi.RefreshUi();
                        UpdateSaveButtons();
                        SelectFirst();
                    });
                }
            }

            BackButton.interactable = interactable;
            SaveButton.interactable = interactable && !(IsShown() && world.WorldMap.IsRebuilding);
            // Delete needs a selected save, the flag from Init and an interactable panel; the Save
            // rule keeps it off while shown during a map rebuild.
            DeleteButton.interactable = SelectedSave != null && _showDeleteButton && interactable;
        }

        public override void Show(bool show)
        {
            if (show)
            {
                // The list is rebuilt before the base show, so it reflects the current files once
                // visible.
                UpdateSaveButtons();
            }

            base.Show(show);
        }

        public void UpdateSaveButtons()
        {
            foreach (Transform child in SaveFileList)
            {
                Destroy(child.gameObject);
            }
            // The navigator's list is cleared separately from the destroyed objects so it holds no
            // buttons from the old list.
            Navigator.Children.Clear();


            UI.Components.StartScreen.NewSaveButton newSaveButton = Instantiate(CreateNewSavePrefab, SaveFileList);
            newSaveButton.Init(this);
            // The new-save button is always the first entry and the default focus target for
            // SelectFirst.
            FirstSelected = newSaveButton.gameObject;
            Navigator.Children.Add(newSaveButton.Button);

            foreach (SaveFileInformation save in SaveSystem.GetAllSaveFiles().ToList())
            {
                UI.Components.StartScreen.SavefileListItem instance = Instantiate(SaveButtonPrefab, SaveFileList);
                instance.Init(save, this);
                if (Game.CurrentSaveFile != null && save.Name == Game.CurrentSaveFile.Name)
                {
                    var target = instance.LoadButton;
                    SelectedSave = save;
                }

                instance.LoadButton.UseSpecificNavigation = true;
                Navigator.Children.Add(instance.LoadButton);
            }
            
            // The navigator is initialised only after every button is added. The selection is then
            // cleared, so the panel opens with nothing selected and Delete disabled.
            Navigator.Init();
            SelectedSave = null;
            DeleteButton.interactable = false;
        }
    }
}
