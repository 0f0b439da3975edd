using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Root of the main scene's UI: holds every panel, initialises them with the world and updates
/// them once per frame; also owns the shared tooltip, the HUD toggle and the per-view alpha.
/// Panels are public fields because tutorial objectives look them up by field name.
/// </summary>
public class UIRoot : MonoBehaviour
{
    public RingMenuDisplay RingMenu;
    public BuildingDisplay BuildingDisplay;
    public DetailDisplay DetailDisplay;
    public TopBarDisplay TopBarDisplay;
    public ResourceDisplay ResourceDisplay;
    public NotificationLogPanel LogPanel;
    public SideDisplayHolder SideInformationHolder;
    public AnimalStatusDisplay AnimalStatusDisplay;
    public AnimalInteractionDisplay AnimalInteractionDisplay;
    public WorkerManagementDisplay WorkerManagementDisplay;
    public ResearchWindow ResearchWindow;
    public NewResearchPopup ResearchPopup;
    public DecisionPopup DecisionPopup;
    public DeadOnbuPanel DeadOnbuPanel;
    public GameEndPanel GameEndPanel;
    public GameOverScreen GameOverScreen;
    public TutorialDisplay TutorialDisplay;
    public GlossaryDisplay Glossary;
    public PauseMenu PauseMenu;
    public ExitWishlistPopup ExitWishlistPopup;
    public ErrorPopUp ErrorPopup;
    public InputPopup GlobalInputPopup;
    public TwitchPollPopup TwitchPollPopup;
    public UserReportPanel UserReportPanel;
    public WorldMapLocationDisplay WorldMapLocationDisplay;
    public WorldMapScavengingPartyDisplay WorldMapScavengingPartyDisplay;
    public DebugInfoUi DebugInfo;

    [Space]
    public LoadScreen LoadScreen;
    public CanvasGroup LoadingScreenCanvas;

    [Space]
    public List<GraphicRaycaster> GraphicRaycasters = new List<GraphicRaycaster>();
    public GraphicRaycaster LogCanvasRaycaster;

    [Space]
    public CanvasGroup StrategyUi;
    public CanvasGroup AnimalUi;
    public CanvasGroup WorldMapUi;
    public CanvasGroup HudCanvas;

    [Space]
    public GameObject ToolTip;
    public TextMeshProUGUI ToolTipLabel;
    public TextMeshProUGUI ToolTipShortcutLabel;
    public Image ToolTipShortcutImage;

    /// <summary>
    /// Set by the HideHUD action; panels read it to hide themselves.
    /// </summary>
    [System.NonSerialized]
    public bool UIHidden;

    private bool _exclusiveToolTip;
    private bool _toolTipSetThisFrame;
    private readonly PointerEventData _pointerData = new PointerEventData(null);
    private readonly List<RaycastResult> _raycastResults = new List<RaycastResult>();

    /// <summary>
    /// Pop-ups are listed in update order: the ones that open above others come first, so they
    /// read the shared close input before the windows below them.
    /// </summary>
    private IEnumerable<UIComponent> PopUps()
    {
        yield return GlobalInputPopup;
        yield return TwitchPollPopup;
        yield return UserReportPanel;
        yield return DecisionPopup;
        yield return ResearchPopup;
        yield return ResearchWindow;
        yield return WorkerManagementDisplay;
        yield return Glossary;
        yield return RingMenu;
        yield return DeadOnbuPanel;
        yield return GameEndPanel;
        yield return GameOverScreen;
        yield return TutorialDisplay;
        yield return ExitWishlistPopup;
        yield return PauseMenu;
    }

    private IEnumerable<UIComponent> Panels()
    {
        yield return TopBarDisplay;
        yield return ResourceDisplay;
        yield return LogPanel;
        yield return SideInformationHolder;
        yield return AnimalStatusDisplay;
        yield return AnimalInteractionDisplay;
        yield return BuildingDisplay;
        yield return DetailDisplay;
        yield return WorldMapLocationDisplay;
        yield return WorldMapScavengingPartyDisplay;
        yield return DebugInfo;
    }

    /// <summary>
    /// The load screen sits on the loading canvas and the tooltip texts on the tooltip, so each
    /// shows and hides with its parent.
    /// </summary>
    public void Awake()
    {
        AttachTo(LoadScreen != null ? LoadScreen.transform : null, LoadingScreenCanvas != null ? LoadingScreenCanvas.transform : null);
        AttachTo(ToolTipLabel.transform, ToolTip.transform);
        AttachTo(ToolTipShortcutLabel.transform, ToolTip.transform);
        AttachTo(ToolTipShortcutImage.transform, ToolTip.transform);
    }

    private static void AttachTo(Transform child, Transform parent)
    {
        if (child != null && parent != null && !child.IsChildOf(parent))
        {
            child.SetParent(parent, false);
        }
    }

    public void Init(World world)
    {
        UIHidden = false;
        _exclusiveToolTip = false;
        SetToolTipText(string.Empty);

        if (ErrorPopup != null)
        {
            ErrorPopup.gameObject.SetActive(false);
        }

        // Dialogs inside the panels open only when asked.
        foreach (var dialog in GetComponentsInChildren<ConfirmationDialog>(true))
        {
            dialog.gameObject.SetActive(false);
        }
        foreach (var dialog in GetComponentsInChildren<InputDialog>(true))
        {
            dialog.gameObject.SetActive(false);
        }

        foreach (var panel in Panels())
        {
            Run(panel, p => p.Init(world));
        }

        // Pop-ups start closed, as they are kept in the scene; their Init then only registers
        // them, since a pop-up refuses to close again within moments of another one closing.
        foreach (var popUp in PopUps())
        {
            if (popUp != null)
            {
                popUp.gameObject.SetActive(false);
            }
        }

        foreach (var popUp in PopUps())
        {
            Run(popUp, p => p.Init(world));
        }
    }

    private static void Run(UIComponent component, System.Action<UIComponent> action)
    {
        if (component != null)
        {
            action(component);
        }
    }

    public void UpdateUi(World world)
    {
        _toolTipSetThisFrame = false;

        if (UISystem.GetButton(GameActions.Action.HideHUD).ReleasedThisFrame() && !PopUpComponent.AnyPopUpOpen())
        {
            UIHidden = !UIHidden;
        }

        if (HudCanvas != null)
        {
            HudCanvas.alpha = UIHidden ? 0 : 1;
        }

        // The ring menu button opens it while held (a release over a sector picks that sector).
        if (UISystem.GetButton(GameActions.Action.OpenRingMenu).PressedThisFrame() && !RingMenu.IsShown())
        {
            RingMenu.Show(world, true);
        }

        foreach (var popUp in PopUps())
        {
            // The ring menu reads the action set it builds when it opens, so it runs only while open.
            if (popUp == RingMenu && !RingMenu.IsShown())
            {
                continue;
            }
            Run(popUp, p => p.UpdateUi(world));
        }

        foreach (var panel in Panels())
        {
            Run(panel, p => p.UpdateUi(world));
        }

        // A new game with the tutorial opens with its start slides once loading is done; the
        // slides decide the tutorial, so this stops after they were stepped through.
        if (!world.Tutorial.TutorialDecided && Game.Data.FinishedLoading && !TutorialDisplay.IsShown())
        {
            TutorialDisplay.Show(world, true);
        }

        // Panels clear CanShowPauseMenu while they use the menu input themselves (an open
        // building menu, a selection), so the pause menu opens only when nothing else took it.
        if (world.Input.CanShowPauseMenu && !PopUpComponent.AnyPopUpOpen() &&
            UISystem.GetButton(GameActions.Action.InGameMenu).ReleasedThisFrame())
        {
            PauseMenu.Show(world, true);
        }

        UpdateHoverToolTip(world);
    }

    /// <summary>
    /// With the mouse, the tooltip of the element under the pointer is shown; with nothing under
    /// it the tooltip hides, unless a state claimed it exclusively or set it this frame. Gamepad
    /// tooltips come from the selected element instead.
    /// </summary>
    private void UpdateHoverToolTip(World world)
    {
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            return;
        }

        UITooltip hovered = null;
        _pointerData.position = UISystem.GetMousePosition();
        foreach (var raycaster in GraphicRaycasters)
        {
            if (raycaster == null || !raycaster.enabled)
            {
                continue;
            }

            _raycastResults.Clear();
            raycaster.Raycast(_pointerData, _raycastResults);
            foreach (var result in _raycastResults)
            {
                if (result.gameObject == null)
                {
                    continue;
                }
                hovered = result.gameObject.GetComponentInParent<UITooltip>();
                if (hovered != null)
                {
                    break;
                }
            }

            if (hovered != null)
            {
                break;
            }
        }

        if (hovered != null && !_exclusiveToolTip)
        {
            hovered.ShowTooltip();
        }
        else if (!_exclusiveToolTip && !_toolTipSetThisFrame)
        {
            ShowToolTip(false);
        }
    }

    public void SetExclusiveToolTip(bool exclusive)
    {
        _exclusiveToolTip = exclusive;
        if (!exclusive)
        {
            SetToolTipText(string.Empty);
        }
    }

    public void SetToolTipText(string text)
    {
        SetToolTip(text, string.Empty, null);
    }

    public void SetToolTipText(string text, string shortcut)
    {
        SetToolTip(text, shortcut, null);
    }

    public void SetToolTipText(string text, Sprite shortcut)
    {
        SetToolTip(text, string.Empty, shortcut);
    }

    private void SetToolTip(string text, string shortcut, Sprite shortcutSprite)
    {
        _toolTipSetThisFrame = !string.IsNullOrEmpty(text);

        HelperMethods.SetLocalizedString(ToolTipLabel, text ?? string.Empty);
        ToolTipShortcutLabel.text = shortcut ?? string.Empty;
        ToolTipShortcutLabel.gameObject.SetActive(!string.IsNullOrEmpty(shortcut));
        ToolTipShortcutImage.sprite = shortcutSprite;
        ToolTipShortcutImage.gameObject.SetActive(shortcutSprite != null);

        ShowToolTip(!string.IsNullOrEmpty(text));
    }

    /// <summary>
    /// The labels are switched with the tooltip object, wherever they sit in the hierarchy.
    /// </summary>
    private void ShowToolTip(bool show)
    {
        if (ToolTip.activeSelf != show)
        {
            ToolTip.SetActive(show);
        }
        ToolTipLabel.gameObject.SetActive(show);
        if (!show)
        {
            ToolTipShortcutLabel.gameObject.SetActive(false);
            ToolTipShortcutImage.gameObject.SetActive(false);
        }
    }

    public void SetStategyUiAlpha(float alpha)
    {
        SetGroupAlpha(StrategyUi, alpha);
    }

    public void SetAnimalUIAlpha(float alpha)
    {
        SetGroupAlpha(AnimalUi, alpha);
    }

    public void SetWorldMapUIAlpha(float alpha)
    {
        SetGroupAlpha(WorldMapUi, alpha);
    }

    /// <summary>
    /// A group faded out completely stops catching the pointer, so the view behind it can be
    /// clicked.
    /// </summary>
    private static void SetGroupAlpha(CanvasGroup group, float alpha)
    {
        if (group == null)
        {
            return;
        }

        group.alpha = Mathf.Clamp01(alpha);
        group.blocksRaycasts = group.alpha > 0.01f;
        group.interactable = group.alpha > 0.01f;
    }
}
