/*
 * Runs the bottom building menu: category tabs, a paged strip of building buttons, the tool
 * toggles with their filter panels, and the pin and ring-menu controls. UpdateUi is the per-frame
 * driver. It handles input glyphs and tool modes even while the menu is hidden, and handles
 * category, paging and per-button updates only while it is shown. Paging state is kept as a
 * first-visible index per category, which FillBuildingButtons resets and UpdateArrowButtonLogic
 * changes. Visibility lives in the Animator's "isHidden" bool, which Show sets and IsShown reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildingDisplay : CloseableUIComponent
{
    public RectTransform CategoryButtonContainer;
    public RectTransform BuildingButtonContainer;

    public BuildingButtonTooltip BuildingToolTip;

    public ExposedButton RightButton;
    public Image RightResearchHighlight;
    public Image MenuRightImage;

    public ExposedButton LeftButton;
    public Image LeftResearchHighlight;
    public Image MenuLeftImage;

    public ExposedButton MainButton;

    public BuildingButton BuildingButtonPrefab;
    public Animator Animator;
    public Animator FilterAnimator;
    public ExposedButtonListNavigator CategoryNavigator;
    public ExposedButtonListNavigator TypeNavigator;

    public CollectionFilter CollectionFilter;
    public PriorityFilter PriorityFilter;
    public DeconstructionFilter DeconstructionFilter;
    public DisEnableFilter DisableFilter;
    public RepairFilter RepairFilter;

    [Header("Ringmenu")]
    [ActionIdProperty(typeof(GameActions.Action))]
    public int OpenRingmenuAction = -1;
    public Image RingmenuImage;
    public Transform RingmenuParent;
    public Image FocusImage;

    [Header("Toolbar Buttons")]
    public ExposedButton HarvestToolButton;
    public ExposedButton DestroyToolButton;
    public ExposedButton PriorityToolButton;
    public ExposedButton DisableToolButton;
    public ExposedButton RepairToolButton;

    public ExposedButton PinButton;
    public ExposedButton TechTreeButton;
    public ExposedButton WorkerManagementButton;

    private List<BuildingCategoryButton> _categoryButtons;
    private List<BuildingButton> _buildingButtons;
    /// <summary>
    /// Index of the first visible building button per category. It moves in steps of
    /// NumberOfBuildingButtons and scrolls the container horizontally.
    /// </summary>
    private Dictionary<BuildingCategory, int> _currentPositions;

    [NonSerialized]
    public BuildingCategoryButton SelectedCategory;
    private BuildingCategory _currentCategory;
    /// <summary>
    /// Read from the prefab once; the container is shifted by a multiple of this width.
    /// </summary>
    private float _buildingButtonWidth;
    /// <summary>
    /// Page size: how many building buttons are visible at once.
    /// </summary>
    private const int NumberOfBuildingButtons = 7;
    private OccupantSettings _hoveredBuilding;
    /// <summary>
    /// Navigator index from the previous update, compared with the current one to tell whether the
    /// gamepad selection crossed a page edge forward or backward.
    /// </summary>
    private int _lastSelectedPosition;
    /// <summary>
    /// Unscaled time after which a hidden menu may clear IsUsingUI. A value above zero also marks
    /// that the menu has been hidden before.
    /// </summary>
    private float _deactivateUsingUiTime;

    internal bool _pinned;

    public override void Init(World world)
    {
        // The pin state is persisted in game settings, and GetPinned honors it only with keyboard
        // and mouse.
        _pinned = GameSettings.Instance.BuidlingMenuPinned;
        CategoryNavigator?.Init();
        _currentPositions = new Dictionary<BuildingCategory, int>();

        _buildingButtonWidth = BuildingButtonPrefab.GetComponent<RectTransform>().rect.width;

        _categoryButtons = new List<BuildingCategoryButton>();
        foreach (BuildingCategoryButton bb in CategoryButtonContainer.GetComponentsInChildren<BuildingCategoryButton>())
        {
            bb.Init();
            _categoryButtons.Add(bb);
            // Dictionary.Add throws on a repeated key, so each category button must carry a
            // distinct category.
            _currentPositions.Add(bb.Category, 0);
        }

        // First() throws on an empty sequence, so the container needs at least one category
        // button.
        SelectedCategory = _categoryButtons.First();

        if (FocusImage != null)
            FocusImage.sprite = null;

        // The filters are initialised before the first fill and before any UpdateUi calls their
        // UpdateUi or Show.
        CollectionFilter.Init(world);
        PriorityFilter.Init(world);
        DisableFilter.Init(world);
        RepairFilter.Init(world);
        DeconstructionFilter.Init(world);

        FillBuildingButtons(world, SelectedCategory);

        BuildingToolTip.gameObject.SetActive(false);
        _hoveredBuilding = null;

        RingmenuImage.sprite = null;
        RingmenuParent.gameObject.SetActive(false);

        // The menu starts hidden. Because _deactivateUsingUiTime is still zero here, Show plays no
        // close sound.
        Show(world, false);
        TypeNavigator.enabled = false;
    }

    private void SetObjectsVisible()
    {
        // Gamepad users get the ring-menu glyph, and the mouse-only toolbar buttons are hidden.
        // Keyboard and mouse users get the reverse.
        bool visible = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad;
        // The ring-menu parent is toggled only after its glyph sprite has been resolved in
        // UpdateUi.
        if (RingmenuImage.sprite != null)
        {
            RingmenuParent.gameObject.SetActive(visible);
        }
        PinButton.SetActive(!visible);
        HarvestToolButton.SetActive(!visible);
        PriorityToolButton.SetActive(!visible);
        DisableToolButton.SetActive(!visible);
        DestroyToolButton.SetActive(!visible);
        RepairToolButton.SetActive(!visible);
        TechTreeButton.SetActive(!visible);
        WorkerManagementButton.SetActive(!visible);
    }

    public override void UpdateUi(World world)
    {
        // Glyph sprites are looked up once, the first time they are missing, and then kept.
        if (FocusImage != null && FocusImage.sprite == null)
        {
            FocusImage.sprite = UISystem.GetDeivceInputGlyph(GameActions.Action.Focus);
        }

        if (RingmenuImage.sprite == null && UISystem.IsPlayerReady())
        {
            RingmenuImage.sprite = UISystem.GetDeivceInputGlyph(OpenRingmenuAction);
        }

        // Outside strategy camera mode, an open pop-up suspends all menu and tool handling for
        // this frame.
        if (world.CameraMovement.CameraMode != CameraMode.Strategy
            && PopUpComponent.AnyPopUpOpen())
        {
            return;
        }

        SetObjectsVisible();

        var show = IsShown();
        // IsUsingUI is released only after the menu has been hidden for the 0.2 second grace
        // period set in Show.
        if (world.Input.IsUsingUI &&
            !show &&
            Time.unscaledTime > _deactivateUsingUiTime)
        {
            world.Input.IsUsingUI = false;
        }

        // This only ever clears the flag. An open, unpinned menu blocks the pause menu for this
        // frame.
        world.Input.CanShowPauseMenu &= (!show) || GetPinned();

        if (MainButton.Pressed())
        {
            // The buttons are rebuilt if the selected category differs from the one they were last
            // built for.
            if (_currentCategory != SelectedCategory.Category)
            {
                FillBuildingButtons(world, SelectedCategory);
            }
            UISystem.ShowBuildingPanel(world, !show);
            // The local flag is flipped so the rest of this frame acts on the new state without
            // re-reading the Animator.
            show = !show;
        }

        // Tool shortcuts are processed whether or not the menu is shown.
        UpdateToolButtons(world);

        if (PinButton.Pressed())
        {
            _pinned = !_pinned;
            GameSettings.Instance.BuidlingMenuPinned = _pinned;
            GameSettings.Instance.SaveSettings();
        }
        PinButton.Toggle(GetPinned());

        if (!show)
        {
            BuildingToolTip.gameObject.SetActive(false);
            _hoveredBuilding = null;
        }

        FocusImage?.gameObject.SetActive(UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad && !show);
        if (!show)
            return;

        CategoryNavigator?.UpdateUI();
        
        foreach (var c in _categoryButtons)
        {
            if (c.Button.Pressed())
            {
                // The category must be set before filling, because FillBuildingButtons reads
                // SelectedCategory for its paging key.
                ChangeCategory(c);
                FillBuildingButtons(world, c);
            }
            c.UpdateUI(world, SelectedCategory.Category);
        }

        // A change in the number of unlocked buildings, for example after a research completes,
        // triggers a rebuild of the strip.
        if (SelectedCategory.GetUnlockedBuildings(world).Length != _buildingButtons.Count)
        {
            FillBuildingButtons(world, SelectedCategory);
        }

        TypeNavigator?.UpdateUI();
        UpdateArrowButtonLogic();
        foreach (var building in _buildingButtons)
        {
            building.UpdateUI(world);
        }

        // When the menu is not pinned, releasing the in-game menu action closes it.
        if (!GetPinned() && UISystem.GetButton(GameActions.Action.InGameMenu).ReleasedThisFrame(false))
        {
            UISystem.ShowBuildingPanel(world, false);
        }

        BuildingToolTip.UpdateUI(world);
    }

    private void UpdateToolButtons(World world)
    {
        // Set when the player turns off an active tool or opens a side window; either one returns
        // interaction to Standard mode below.
        var toolSelected = false;

        if (WorkerManagementButton.Pressed()
            || UISystem.GetButton(GameActions.Action.ToggleWorkerManagement).ReleasedThisFrame(true))
        {
            UISystem.ShowWorkerManagement(world, !Game.SceneReferences.UIRoot.WorkerManagementDisplay.IsShown());
            toolSelected = true;
        }

        if (TechTreeButton.Pressed()
            || UISystem.GetButton(GameActions.Action.ToggleTechTree).ReleasedThisFrame(true))
        {
            UISystem.ShowTechTree(world, !Game.SceneReferences.UIRoot.ResearchWindow.IsShown());
            toolSelected = true;
        }

        // Destroy is checked on its own, while repair, harvest, priority and disable form an
        // else-if chain. So at most one of those four is handled per frame, but destroy can be
        // handled alongside one of them.
        if (DestroyToolButton.Pressed() || UISystem.GetButton(GameActions.Action.ToolDestroy).ReleasedThisFrame(true))
        {
            // Pressing an inactive tool switches to its mode. Pressing the active one sets
            // toolSelected, which turns it off below.
            if (!DestroyToolButton.IsToggled())
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.DestructionTool);
            }
            else
            {
                toolSelected = true;
            }
        }

        if (RepairToolButton.Pressed() || UISystem.GetButton(GameActions.Action.ToolRepair).ReleasedThisFrame(true))
        {
            if (!RepairToolButton.IsToggled())
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.RepairTool);
            }
            else
            {
                toolSelected = true;
            }
        }
        else if (HarvestToolButton.Pressed() || UISystem.GetButton(GameActions.Action.ToolHarvest).ReleasedThisFrame(true))
        {
            if (!HarvestToolButton.IsToggled())
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.CollectionTool);
            }
            else
            {
                toolSelected = true;
            }
        }
        else if (PriorityToolButton.Pressed() || UISystem.GetButton(GameActions.Action.ToolPriority).ReleasedThisFrame(true))
        {
            if (!PriorityToolButton.IsToggled())
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Priority);
            }
            else
            {
                toolSelected = true;
            }
        }
        else if (DisableToolButton.Pressed() || UISystem.GetButton(GameActions.Action.ToolDisable).ReleasedThisFrame(true))
        {
            if (!DisableToolButton.IsToggled())
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.DisableTool);
            }
            else
            {
                toolSelected = true;
            }
        }
        
        // The in-game menu action also drops back to Standard, but only when no selection drag is
        // in progress and no pop-up is open.
        if (toolSelected 
            || (!world.Input.HasStartSelection 
                && UISystem.GetButton(GameActions.Action.InGameMenu).ReleasedThisFrame(false)
                && !PopUpComponent.AnyPopUpOpen()))
        {
            // On a gamepad with the menu hidden, the reset is skipped.
            if (UISystem.GetCurrentInputDeviceType() != InputDeviceType.Gamepad || IsShown())
            {
                world.Input.Reset();
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
            }
        }

        // The mode is read after any switch made above, so the toggles and filters reflect this
        // frame's changes.
        var mode = world.StateManager.GetCurrentMode();
        ShowFilter(world, mode);

        HarvestToolButton.Toggle(mode == InteractionMode.CollectionTool);
        DestroyToolButton.Toggle(mode == InteractionMode.DestructionTool);
        PriorityToolButton.Toggle(mode == InteractionMode.Priority);
        DisableToolButton.Toggle(mode == InteractionMode.DisableTool);
        RepairToolButton.Toggle(mode == InteractionMode.RepairTool);

        switch (mode)
        {
            case InteractionMode.DestructionTool:
                DeconstructionFilter.UpdateUi(world);
                break;
            case InteractionMode.Priority:
                PriorityFilter.UpdateUi(world);
                break;
            case InteractionMode.CollectionTool:
                CollectionFilter.UpdateUi(world);
                break;
            case InteractionMode.DisableTool:
                DisableFilter.UpdateUi(world);
                break;
            case InteractionMode.RepairTool:
                RepairFilter.UpdateUi(world);
                break;
        }

        // The bool is only raised here, and ShowFilter lowers it only in Standard mode. Once a
        // tool mode sets it, it stays set until Standard is reached.
        if (!FilterAnimator.GetBool("FiltersEnabled"))
        {
            FilterAnimator.SetBool("FiltersEnabled", mode == InteractionMode.RepairTool
                                                     || mode == InteractionMode.DisableTool
                                                     || mode == InteractionMode.CollectionTool
                                                     || mode == InteractionMode.Priority
                                                     || mode == InteractionMode.DestructionTool);
        }
    }

    private void ShowFilter(World world, InteractionMode mode)
    {
        CollectionFilter.Show(world, mode == InteractionMode.CollectionTool);
        DeconstructionFilter.Show(mode == InteractionMode.DestructionTool);
        PriorityFilter.Show(mode == InteractionMode.Priority);
        DisableFilter.Show(mode == InteractionMode.DisableTool);
        RepairFilter.Show(mode == InteractionMode.RepairTool);

        if (mode == InteractionMode.Standard
            && FilterAnimator.GetBool("FiltersEnabled"))
        {
            FilterAnimator.SetBool("FiltersEnabled", false);
        }
    }

    /// <summary>
    /// Rebuilds the strip for a category and resets its page to the start. _currentCategory is
    /// taken from SelectedCategory while the buttons come from the argument, so callers set
    /// SelectedCategory first.
    /// </summary>
    private void FillBuildingButtons(World world, BuildingCategoryButton categoryButton)
    {
        _currentCategory = SelectedCategory.Category;
        _buildingButtons = new List<BuildingButton>();

        _lastSelectedPosition = 0;
        _currentPositions[_currentCategory] = 0;

        TypeNavigator.Children.Clear();

        foreach (Transform child in BuildingButtonContainer)
        {
            // Destroy is deferred until the end of the frame, which is why the list and navigator
            // children are cleared separately instead of being read back from the container.
            Destroy(child.gameObject);
        }

        List<OccupantSettings> settings = categoryButton.GetUnlockedBuildings(world).ToList();
        List<int> indeciesNewlyResearched = new List<int>();
        for (int i = 0; i < settings.Count; i++)
        {
            var button = Instantiate(BuildingButtonPrefab, BuildingButtonContainer);
            button.Init(world, settings[i], this);
            _buildingButtons.Add(button);
            TypeNavigator.Children.Add(button.BuildButton);
            
            // Buildings the research system does not yet report as hovered count as newly
            // researched, and drive the arrow highlights.
            if (!world.Research.IsHovered(settings[i]))
            {
                indeciesNewlyResearched.Add(_buildingButtons.Count-1);
            }
        }

        TypeNavigator.Init();

        BuildingToolTip.gameObject.SetActive(TypeNavigator.Children.Count > 0 && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad);

        UpdateArrowButtonVisibility();
        UpdateArrowButtonLogic(indeciesNewlyResearched);
    }

    /// <summary>
    /// Handles paging for the arrow buttons and gamepad navigation, updates the new-research
    /// highlights, and positions the strip. The list is passed in right after a fill; otherwise it
    /// is rebuilt from each button's highlight background.
    /// </summary>
    private void UpdateArrowButtonLogic(List<int> indeciesNewlyResearched = null)
    {
        var current = TypeNavigator.GetSelectedIndex();
        // The strip moves forward when the right arrow is pressed, or when the selection moves
        // forward onto the first slot of a later page. For example, moving from index 6 to 7
        // raises the offset from 0 to 7.
        if (RightButton.Pressed()
            || (current >= NumberOfBuildingButtons
                && current % NumberOfBuildingButtons == 0
                && _lastSelectedPosition < current))
        {
            _currentPositions[_currentCategory] += NumberOfBuildingButtons;
        }

        else if (LeftButton.Pressed()
                 || (current >= 0
                     && current % NumberOfBuildingButtons == NumberOfBuildingButtons-1
                     && _lastSelectedPosition > current
                     && _currentPositions[_currentCategory] > 0))
        {
            _currentPositions[_currentCategory] -= NumberOfBuildingButtons;
        }

        if (indeciesNewlyResearched == null)
        {
            indeciesNewlyResearched = new List<int>();

            for (int i = 0; i < _buildingButtons.Count; i++)
            {
                if (_buildingButtons[i].NewResearchedBackground.IsActive())
                {
                    indeciesNewlyResearched.Add(i);
                }
            }
        }
        
        // The right highlight turns on when a new item lies past the visible page. With offset 0,
        // that means any index of 7 or more.
        RightResearchHighlight.gameObject.SetActive(indeciesNewlyResearched.Any(i =>
        {
            return i >= _currentPositions[_currentCategory] + NumberOfBuildingButtons;
        }));
        LeftResearchHighlight.gameObject.SetActive(indeciesNewlyResearched.Any(i =>
        {
            return i < _currentPositions[_currentCategory];
        }));

        // Saved only after the comparisons above, so the next call can detect direction.
        _lastSelectedPosition = current;
        // The container slides left by whole buttons. For example, offset 7 with a width of 100
        // gives x = -700.
        BuildingButtonContainer.anchoredPosition3D = new Vector3(-_currentPositions[_currentCategory] * _buildingButtonWidth,
            BuildingButtonContainer.anchoredPosition3D.y, BuildingButtonContainer.anchoredPosition3D.z);

        UpdateArrowButtonVisibility();
    }

    private void UpdateArrowButtonVisibility()
    {
        // Paging is off entirely when everything fits on one page.
        if (_buildingButtons.Count <= NumberOfBuildingButtons)
        {
            LeftButton.interactable = false;
            RightButton.interactable = false;
            return;
        }

        LeftButton.interactable = _currentPositions[_currentCategory] > 0;
        // Right is enabled while more than a page remains past the offset. With 10 buttons, offset
        // 0 leaves 10, which enables it; offset 7 leaves 3, which disables it.
        RightButton.interactable = _buildingButtons.Count - _currentPositions[_currentCategory] > NumberOfBuildingButtons;
    }

    private void ChangeCategory(BuildingCategoryButton category)
    {
        SelectedCategory = category;
    }

    public override bool IsShown()
    {
        return !Animator.GetBool("isHidden");
    }

    internal bool GetPinned()
    {
        // Pinning has no effect with a gamepad, even when the saved setting is on.
        return _pinned && UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse;
    }

    public override void Show(World world, bool show)
    {
        bool hide = !show;
        
        Animator.SetBool("isHidden", hide);
        if (hide)
        {
            // Closing the menu leaves the UI interaction mode that a gamepad open switched to.
            if (world.StateManager.GetCurrentMode() == InteractionMode.UI)
            {
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
            }

            if (_deactivateUsingUiTime > 0)
            {
                AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.BuildingMenuCloseSound, transform.position);
            }

            // Starts the 0.2 second grace period that UpdateUi waits out before clearing
            // IsUsingUI.
            _deactivateUsingUiTime = Time.unscaledTime + 0.2f;
        }
        else
        {
            int firstBuildingCategoryPosition = -1;
            int c = -1;
            // Finds the position of the selected category among the tabs, so the navigator reopens
            // on it, or on tab 0 if none matches.
            while (firstBuildingCategoryPosition < 0 && ++c < _categoryButtons.Count)
            {
                if (_categoryButtons[c].Category == SelectedCategory.Category)
                {
                    firstBuildingCategoryPosition = c;
                }
            }
            CategoryNavigator.SelectChild(firstBuildingCategoryPosition < 0? 0 : firstBuildingCategoryPosition, true);

            // Only gamepad users enter UI mode on open; keyboard and mouse users keep their
            // current interaction mode.
            world.Input.IsUsingUI = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad;
            if (world.Input.IsUsingUI)
            {
                world.StateManager.ChangeInteractionMode(world, InteractionMode.UI);
            }

            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.BuildingMenuOpenSound, transform.position);

        }
        UISystem.EnableSettingsActionMaps(world, show, null);

        CategoryNavigator.enabled = show;
        // Building-level navigation is enabled only for a gamepad while the menu is shown.
        TypeNavigator.enabled = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad & show;
    }

    public void HoverBuilding(World world, OccupantSettings buildingSettings, Vector2 buttonPosition, bool isHover)
    {
        if (isHover)
        {
            // A tooltip is opened only for a newly hovered building whose button lies to the right
            // of the container's position. The tooltip aligns to the button's x and keeps its own
            // y.
            if (buildingSettings != _hoveredBuilding
                && buttonPosition.x > BuildingButtonContainer.transform.position.x)
            {
                _hoveredBuilding = buildingSettings;
                BuildingToolTip.gameObject.SetActive(true);
                BuildingToolTip.Init(world, buildingSettings,
                    new Vector2(buttonPosition.x, BuildingToolTip.transform.position.y));
            }
        }
        else if (buildingSettings == _hoveredBuilding)
        {
            _hoveredBuilding = null;
            BuildingToolTip.gameObject.SetActive(false);                
        }
    }
}
