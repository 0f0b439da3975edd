/*
 * Gives the game one static entry point for the Rewired player's input and for the scene's UI
 * root. SetPlayer binds player 0 to the configured device, and Init calls it if needed. Each
 * frame, PreUpdate clears the per-frame button cache and detects which device was used last. On a
 * device change, AdaptCursorAndSelection re-applies the enabled controller-map categories for the
 * camera mode, open popups and open menus. The input queries, hotkey tags and glyph lookups read
 * the same player and shared scratch lists, so they depend on SetPlayer having run; most other
 * methods forward show, close and focus requests to UI root panels or build TextMeshPro link tags.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using Rewired;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using I2.Loc;
using MSLib.Linq;
using UnityEngine.UI;

/// <summary>
/// All members are static, so the player, the button cache and the current device type are shared
/// by every caller and last for the whole run.
/// </summary>
public static class UISystem
{
    /// <summary>
    /// Stays null until SetPlayer runs; most input methods below dereference it without a check, so
    /// they must not be called before SetPlayer or Init.
    /// </summary>
    private static Player _player;
    /// <summary>
    /// Holds one ButtonData per action id, created the first time GetButton asks for it; SetPlayer
    /// empties it.
    /// </summary>
    private static Dictionary<int, ButtonData> _buttonDataStore;

    /// <summary>
    /// Raised by SetPlayer and by SetCurrentDeviceType when the device type changes, but not when
    /// one gamepad is swapped for another.
    /// </summary>
    public static event System.Action<InputDeviceType> InputDeviceChanged;

    /// <summary>
    /// Assigns controllers to player 0 from the saved InputDevice setting, then syncs the map
    /// categories and raises InputDeviceChanged; later device switches go through
    /// SetCurrentDeviceType instead.
    /// </summary>
    public static void SetPlayer()
    {
        // Once a player exists, repeated calls do nothing, so the configured device is applied
        // only on the first call.
        if (_player != null)
            return;

        _player = ReInput.players.GetPlayer(0);
        
        if (_buttonDataStore == null)
            _buttonDataStore = new Dictionary<int, ButtonData>();

        _buttonDataStore.Clear();

        // Removes every controller first so that only the devices added below feed the player.
        _player.controllers.ClearAllControllers();
        switch (GameSettings.Instance.Default.InputDevice)
        {
            case InputDeviceType.KeyboardMouse:
                _player.controllers.AddController(ReInput.controllers.Keyboard, false);
                _player.controllers.AddController(ReInput.controllers.Mouse, false);
                _currentDeviceType = InputDeviceType.KeyboardMouse;
                break;
            case InputDeviceType.Gamepad:
                // Uses the first joystick that exposes at least one template, the same condition
                // SetCurrentDeviceType requires before it accepts a joystick.
                if (ReInput.controllers.joystickCount > 0)
                {
                    _player.controllers.AddController(ReInput.controllers.Joysticks
                        .FirstOrDefault(j => j.templateCount > 0), false);
                }
                else
                {
                    // With no pad connected, this pauses the game through ShowControllerLostPopUp,
                    // but the device type is still recorded as Gamepad below.
                    ShowControllerLostPopUp(true);
                }

                _currentDeviceType = InputDeviceType.Gamepad;
                break;
            // Any other setting leaves _currentDeviceType as it was, which is None on the first
            // call.
            default:
                break;
        }

        // Maps are adapted before listeners hear of the device, so handlers of InputDeviceChanged
        // see the final map state.
        AdaptCursorAndSelection(_currentDeviceType);
        InputDeviceChanged?.Invoke(_currentDeviceType);
    }

    /// <summary>
    /// The player is set up before the UI root initialises, and the camera-mode maps are applied
    /// last, so this call also fixes the starting input categories.
    /// </summary>
    public static void Init(World world)
    {
        if (_player == null)
            SetPlayer();

        Game.SceneReferences.UIRoot.Init(world);

        SetSpecificGeneralInputActionMap(world.CameraMovement.CameraMode);
    }

    /// <summary>
    /// Returns the cached ButtonData for an action and refreshes it from the player at most once
    /// per frame. _buttonAsked is cleared in PreUpdate, so the first call in a frame updates the
    /// entry and later calls in the same frame reuse it.
    /// </summary>
    public static ButtonData GetButton(int action)
    {
        if (ReInput.isReady && _buttonDataStore != null)
        {
            if (!_buttonDataStore.ContainsKey(action))
            {
                _buttonDataStore.Add(action, new ButtonData(action));
            }

            // HashSet.Add returns false for an action already asked this frame, which skips the
            // second Update.
            if (_buttonAsked.Add(action)) _buttonDataStore[action].Update(_player);

            return _buttonDataStore[action];
        }
        else
        {
            // Before Rewired is ready or before SetPlayer, every caller gets the same shared
            // placeholder with action id -1.
            return _emptyButton;
        }
    }
    
    /// <summary>
    /// Action ids already refreshed in the current frame; emptied at the start of each frame by
    /// PreUpdate.
    /// </summary>
    private static HashSet<int>      _buttonAsked  = new HashSet<int>();
    private static ButtonData  _emptyButton   = new ButtonData(-1);
    private static InputDeviceType _currentDeviceType = InputDeviceType.None;
    /// <summary>
    /// Scratch list shared by CreateHotkeyTag and GetActionElements, so its contents only hold
    /// until the next call to either.
    /// </summary>
    private static List<ActionElementMap> _tmpElementMap = new List<ActionElementMap>();
    /// <summary>
    /// Scratch list that receives template element targets in CreateHotkeyTag and
    /// GetDeivceInputGlyph.
    /// </summary>
    private static List<ControllerTemplateElementTarget> _tempResultList = new List<ControllerTemplateElementTarget>();

    /// <summary>
    /// Reads straight from the player, so this needs SetPlayer to have run.
    /// </summary>
    public static  Vector2 GetAxis2D(int actionX, int actionY)
    {
        return _player.GetAxis2D(actionX, actionY);
    }

    public static float GetAxis(int action)
    {
        return _player.GetAxis(action);
    }

    public static void Update(World world)
    {
        Game.SceneReferences.UIRoot.UpdateUi(world);
    }

    /// <summary>
    /// A gamepad has no pointer, so the screen centre stands in for it; for example, on a 1920x1080
    /// screen this returns (960, 540).
    /// </summary>
    public static Vector2 GetMousePosition()
    {
        if (_currentDeviceType == InputDeviceType.Gamepad)
        {
            return new Vector2(Screen.width / 2f, Screen.height / 2f);
        }
        else
        {
            return ReInput.controllers.Mouse.screenPosition;
        }
    }

    /// <summary>
    /// Builds a TextMeshPro link tag keyed by occupant id; an occupant with ID 5 named Tree gives
    /// &lt;link=oc:5&gt;Tree&lt;/link&gt;. In right-to-left languages the name goes through
    /// ToStringNoRTL and a trailing space follows the tag.
    /// </summary>
    public static string GetOccupantLink(FieldOccupant occupant)
    {
        if (LocalizationManager.IsRight2Left)
        {
            return $"<link=oc:{occupant.ID.ID}>{occupant.Settings.Name.ToStringNoRTL()}</link> ";
        }
        return
            $"<link=oc:{occupant.ID.ID}>{occupant.Settings.Name}</link>";
    }
    
    /// <summary>
    /// Same pattern with the wk prefix; in right-to-left mode a space goes inside the tag before
    /// the name and another after the closing tag.
    /// </summary>
    public static string GetWorkerLink(Worker worker)
    {
        if (LocalizationManager.IsRight2Left)
        {
            return $"<link=wk:{worker.ID.ID}> {worker.Name}</link> ";
        }
        return $"<link=wk:{worker.ID.ID}>{worker.Name}</link>";
    }
    
    /// <summary>
    /// Uses the glr prefix with the resource setting's ID and the same right-to-left handling as
    /// the occupant link.
    /// </summary>
    public static string CreateGlossaryResourceLink(ResourceSetting resource)
    {
        if (LocalizationManager.IsRight2Left)
        {
            return $"<link=glr:{resource.ID}>{resource.Name.ToStringNoRTL()}</link> ";
        }
        return $"<link=glr:{resource.ID}>{resource.Name}</link>";
    }

    internal static bool IsPlayerReady()
    {
        return ReInput.isReady && _player != null;
    }

    /// <summary>
    /// Uses the glo prefix with the occupant settings ID and the same right-to-left handling.
    /// </summary>
    public static string CreateGlossaryOccupantLink(OccupantSettings occupant)
    {
        if (LocalizationManager.IsRight2Left)
        {
            return $"<link=glo:{occupant.ID}>{occupant.Name.ToStringNoRTL()}</link> ";
        }
        return $"<link=glo:{occupant.ID}>{occupant.Name}</link>";
    }

    /// <summary>
    /// The page name is inserted as given, with no right-to-left handling.
    /// </summary>
    public static string CreateGlossaryLink(string pageName, string linkText)
    {
        return $"<link=gl:{pageName}>{linkText}</link>";
    }

    public static string CreateWebsiteLink(string website, string linkText)
    {
        return $"<link=url:{website}>{linkText}</link>";
    }
    /// <summary>
    /// The tag carries only the fixed wishlist target; appId does not appear in the output.
    /// </summary>
    public static string CreateWishlistLink(int appId, string linkText)
    {
        return $"<link=wishlist>{linkText}</link>";
    }
    
    /// <summary>
    /// Wraps a single placeholder and value pair in a dictionary and forwards it to the overload
    /// below.
    /// </summary>
    public static NotificationData ShowNotification(World world, NotificationSetting setting, string paramPlaceholder, string paramText)
    {
        return ShowNotification(world, setting, new Dictionary<string, string> { { paramPlaceholder, paramText } });
    }

    /// <summary>
    /// Stamps the notification with the current world time and registers it with the world before
    /// the log panel shows it. It returns the same object so the caller can later pass it to
    /// RemoveNotification.
    /// </summary>
    public static NotificationData ShowNotification(World world,  NotificationSetting setting, Dictionary<string, string> locaParams = null)
    {
        NotificationData data = new NotificationData
        {
            Time = world.Time.Time,
            Setting = setting,
            LocaParams = locaParams
        };

        world.Notifications.AddNotification(data, false);
        Game.SceneReferences.UIRoot.LogPanel.AddNotification(world, data);
        return data;
    }

    /// <summary>
    /// Removal goes only through world.Notifications; the log panel is not called here.
    /// </summary>
    public static void RemoveNotification(World world, NotificationData data, bool resetUi = false)
    {
        world.Notifications.RemoveNotification(data, resetUi);
    }

    /// <summary>
    /// Linear search by sprite name; a miss logs a warning and returns null, so callers must handle
    /// null.
    /// </summary>
    public static Sprite GetNotificationSprite(string spriteName)
    {
        Sprite sprite =Game.Settings.NotificationIcons.FirstOrDefault(s => s.name == spriteName);
        if (sprite == null)
        {
            Debug.LogWarning($"Notification Sprite {spriteName} not found");
        }

        return sprite;
    }
    
    /// <summary>
    /// A static class cannot run coroutines, so the UI root hosts this one.
    /// </summary>
    public static void ShowErrorPopup(string title, string description, System.Action confirmAction)
    {
        Game.SceneReferences.UIRoot.StartCoroutine(ShowErrorPopupCoroutine(title, description, confirmAction));
    }

    private static IEnumerator ShowErrorPopupCoroutine(string title, string description, System.Action confirmAction)
    {
        // The loading screen would cover the popup, so it is hidden instantly while the popup
        // shows and then restored.
        bool wasInLoadingScreen = false;
        if (Game.SceneReferences.UIRoot.LoadingScreenCanvas.gameObject.activeInHierarchy)
        {
            wasInLoadingScreen = true;
            yield return ShowLoadingScreen(false, true);
        }

        // Waits on the popup's own enumerator before anything after it runs.
        yield return Game.SceneReferences.UIRoot.ErrorPopup.Show(title, description);

        // if in loadingscreen set it visible again
        if (wasInLoadingScreen)
        {
            yield return ShowLoadingScreen(true, true);
        }
        
        // Called only after the loading screen is back, and invoked directly, so callers must pass
        // a non-null action.
        confirmAction();
    }

    /// <summary>
    /// Has three modes. Instantly sets active state and alpha with no wait. Otherwise it fades over
    /// 0.5 seconds and waits the same 0.5 seconds in real time, so the wait still ends while the
    /// game's time scale is paused.
    /// </summary>
    public static IEnumerator ShowLoadingScreen(bool show, bool instantly = false)
    {
        if (instantly)
        {
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.gameObject.SetActive(show);
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.alpha = show ? 1 : 0;
        }
        else if (show)
        {
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.gameObject.SetActive(true);
                
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.DOFade(1, 0.5f);
            yield return new WaitForSecondsRealtime(0.5f);
        }
        else
        {
            // On hide the canvas is deactivated and LoadScreen reset only after the fade finishes,
            // so the fade stays visible.
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.DOFade(0, 0.5f);
            yield return new WaitForSecondsRealtime(0.5f);
            Game.SceneReferences.UIRoot.LoadingScreenCanvas.gameObject.SetActive(false);
            Game.SceneReferences.UIRoot.LoadScreen.Reset();
        }
    }

    public static bool IsControllerLostOpen()
    {
        return false;
    }

    /// <summary>
    /// Only the show case acts: it pauses the world's time and logs a warning. Passing false does
    /// nothing.
    /// </summary>
    public static void ShowControllerLostPopUp(bool show)
    {
        if (show && Game.SceneReferences != null)
        {
            TimeSystem.Pause(Game.Data.World, true);

            Debug.LogWarning("Controller Disconnected");
        }
    }

    /// <summary>
    /// Acts only when a joystick leaves and the player has none left. In gamepad mode the game
    /// pauses; otherwise the UI selection is cleared so no highlighted element stays from pad
    /// navigation.
    /// </summary>
    public static void DeviceDisconnected(ControllerStatusChangedEventArgs args)
    {
        if (args.controllerType == ControllerType.Joystick)
        {
            if (_player.controllers.joystickCount == 0)
            {
                if (_currentDeviceType == InputDeviceType.Gamepad)
                {
                    ShowControllerLostPopUp(true);
                }
                else
                {
                    if (ReInput.controllers.Keyboard != null)
                    {
                        // Assumes an EventSystem exists in the scene, since EventSystem.current is
                        // dereferenced directly.
                        if (EventSystem.current.currentSelectedGameObject!=null)
                        {
                            EventSystem.current.SetSelectedGameObject(null);
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides the lost-controller state only when IsControllerLostOpen reports it open and a
    /// joystick is assigned again.
    /// </summary>
    public static void DeviceConnected(ControllerStatusChangedEventArgs args)
    {
        if (args.controllerType == ControllerType.Joystick)
        {
            if (IsControllerLostOpen() && _player.controllers.joystickCount > 0)
            {
                ShowControllerLostPopUp(false);
            }
        }
    }


    /// <summary>
    /// Extension method: a component counts as hovered only while the camera is not being dragged
    /// with the mouse.
    /// </summary>
    public static bool IsHover(this Component component, World world)
    {
        return !world.CameraMovement.IsDraggingWithMouse && InputSystem.IsOverUIElement(world, component);
    }

    
    /// <summary>
    /// Toggles blocksRaycasts on the CanvasGroup next to each raycaster, which requires every
    /// raycaster's object to carry a CanvasGroup. The world argument is not used.
    /// </summary>
    public static void EnableMouseInteraction(World world, bool enable)
    {
        foreach(GraphicRaycaster raycaster in Game.SceneReferences.UIRoot.GraphicRaycasters)
        {
            raycaster.gameObject.GetComponent<CanvasGroup>().blocksRaycasts = enable;
        }
    }

    public static void SetExclusiveToolTip(bool onoff)
    {
        Game.SceneReferences.UIRoot.SetExclusiveToolTip(onoff);
    }
    
    public static void SetToolTip(string text)
    {
        Game.SceneReferences.UIRoot.SetToolTipText(text);
    }

    public static void SetToolTip(string text, string shortcut)
    {
        Game.SceneReferences.UIRoot.SetToolTipText(text, shortcut);
    }

    public static void SetToolTip(string text, Sprite shortcut)
    {
        Game.SceneReferences.UIRoot.SetToolTipText(text, shortcut);
    }

    public static void ShowTechTree(World world, bool show = true)
    {
        Game.SceneReferences.UIRoot.ResearchWindow.Show(world, show);
        if (show)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.ResearchPopUpSound, Vector3.zero);
        }
    }

    /// <summary>
    /// A null show toggles the panel: if it is shown now it is hidden, and the reverse. An explicit
    /// value forces that state.
    /// </summary>
    public static void ShowWorkerManagement(World world, bool? show = null)
    {
        bool showWorkerManagement = show.HasValue ? show.Value : !Game.SceneReferences.UIRoot.WorkerManagementDisplay.IsShown();
        Game.SceneReferences.UIRoot.WorkerManagementDisplay.Show(world, showWorkerManagement);
    }

    public static void ShowDeadOnbuPanel(World world, bool show)
    {
        Game.SceneReferences.UIRoot.DeadOnbuPanel.Show(world, show);
    }
    public static void ShowGameEndPanel(World world, bool show)
    {
        Game.SceneReferences.UIRoot.GameEndPanel.Show(world, show);
    }

    public static void ShowGlossary(World world, bool show)
    {
        Game.SceneReferences.UIRoot.Glossary.Show(world, show);
    }

    public static void ShowResearchPopup(World world, bool show)
    {
        Game.SceneReferences.UIRoot.ResearchPopup.Show(world, show);
        if (show)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.ResearchPopUpSound, Vector3.zero);
        }
    }

    public static void ShowDecisionPanel(World world, GlobalEventData data)
    {
        Game.SceneReferences.UIRoot.DecisionPopup.InitDecisionDisplay(world, data);
    }

    public static void ShowBuildingPanel(World world, bool show)
    {
        Game.SceneReferences.UIRoot.BuildingDisplay.Show(world, show);
    }

    internal static bool IsTwitchPollRuning()
    {
        return Game.SceneReferences.UIRoot.TwitchPollPopup.IsShown();
    }

    /// <summary>
    /// A null stayOpen closes every popup, a popup stayOpen closes only the others, and any other
    /// component closes no popups. In all three cases the non-full panels are closed afterwards.
    /// </summary>
    public static void CloseAllOtherWindows(CloseableUIComponent stayOpen, World world)
    {
        if (stayOpen == null)
        {
            PopUpComponent.TryCloseAllPopUps(world);
        }
        else if (stayOpen is PopUpComponent p)
        {
            p.TryCloseOtherPopUps(world);
        }
        CloseAllNonFullPopups(stayOpen, world);
    }

    /// <summary>
    /// Closes or unfocuses the persistent panels, sparing stayOpen only where it is compared below.
    /// </summary>
    public static void CloseAllNonFullPopups(CloseableUIComponent stayOpen, World world)
    {
        // A pinned building display stays open.
        if ( (Game.SceneReferences.UIRoot.BuildingDisplay != stayOpen)
                && Game.SceneReferences.UIRoot.BuildingDisplay.IsShown()
                && !Game.SceneReferences.UIRoot.BuildingDisplay.GetPinned())
        {
            Game.SceneReferences.UIRoot.BuildingDisplay.Show(world, false);
        }
        // The detail display is closed indirectly by clearing the selected entity.
        if ( (Game.SceneReferences.UIRoot.DetailDisplay != stayOpen)
                && (Game.SceneReferences.UIRoot.DetailDisplay.IsVisible(world)))
        {
            world.Input.SelectedEntity = EntityID.None;
        }
        // Clears the world-map selection and drops the location panel's focus.
        if (Game.SceneReferences.UIRoot.WorldMapLocationDisplay != stayOpen)
        {
            world.WorldMap.SelectedObject = null;
            Game.SceneReferences.UIRoot.WorldMapLocationDisplay.SetFocus(world, false);
        }
        // These six unfocus calls run unconditionally, even when stayOpen is one of those panels.
        Game.SceneReferences.UIRoot.TopBarDisplay.SelectTopBar(world, false);
        Game.SceneReferences.UIRoot.SideInformationHolder.SetNavigation(world, false);
        Game.SceneReferences.UIRoot.LogPanel.SetLogFocus(world, false);
        Game.SceneReferences.UIRoot.AnimalInteractionDisplay.SetFocus(world, false, false);
        Game.SceneReferences.UIRoot.ResourceDisplay.SetFocus(world, false);
        Game.SceneReferences.UIRoot.AnimalStatusDisplay.SetFocus(world, false);
    }

    /// <summary>
    /// Each panel check becomes 0 or 1 and the values are combined with bitwise OR, so all six are
    /// evaluated, with no short-circuit, and the result is true if any is active. The component
    /// passed in is left out of the check.
    /// </summary>
    public static bool IsAnyNonPopUpOpen( UIComponent component = null)
    {
        return ((Game.SceneReferences.UIRoot.SideInformationHolder != component && Game.SceneReferences.UIRoot.SideInformationHolder.Navigator.enabled ? 1 : 0) |
               (Game.SceneReferences.UIRoot.TopBarDisplay != component && Game.SceneReferences.UIRoot.TopBarDisplay.Navigator.enabled ? 1 : 0) |
               (Game.SceneReferences.UIRoot.LogPanel != component && Game.SceneReferences.UIRoot.LogPanel.Navigator.enabled ? 1 : 0) |
               (Game.SceneReferences.UIRoot.ResourceDisplay != component && Game.SceneReferences.UIRoot.ResourceDisplay.HasFocus() ? 1 : 0) |
               (Game.SceneReferences.UIRoot.AnimalInteractionDisplay != component && Game.SceneReferences.UIRoot.AnimalInteractionDisplay.HasFocus ? 1 : 0) |
               (Game.SceneReferences.UIRoot.AnimalStatusDisplay != component && Game.SceneReferences.UIRoot.AnimalStatusDisplay.Navigator.enabled ? 1 : 0)) != 0;
    }

    /// <summary>
    /// Which panels count depends on the camera mode: Strategy checks the building and detail
    /// displays, Overview checks the world-map location display, and an open popup counts in every
    /// mode.
    /// </summary>
    public static bool IsAnotherMenuOpen(CloseableUIComponent currentMenu, World world)
    {
        return ((world.CameraMovement.CameraMode == CameraMode.Strategy && Game.SceneReferences.UIRoot.BuildingDisplay != currentMenu && Game.SceneReferences.UIRoot.BuildingDisplay.IsShown() ? 1 : 0) |
               (world.CameraMovement.CameraMode == CameraMode.Strategy && Game.SceneReferences.UIRoot.DetailDisplay != currentMenu && Game.SceneReferences.UIRoot.DetailDisplay.IsVisible(world) ? 1 : 0) |
               (world.CameraMovement.CameraMode == CameraMode.Overview && Game.SceneReferences.UIRoot.WorldMapLocationDisplay != currentMenu && Game.SceneReferences.UIRoot.WorldMapLocationDisplay.IsShown(world) ? 1 : 0) |
               (PopUpComponent.AnyPopUpOpen() ? 1 : 0)) != 0;
    }

    /// <summary>
    /// Looks at category 10 maps for the joystick when on gamepad and for the mouse otherwise. A
    /// null result allows zooming; an empty list gives false, because Any on no elements is false.
    /// </summary>
    public static bool IsCameraZoomingAllowed()
    {
        IEnumerable<ControllerMap> controllerMaps = _player.controllers.maps.GetAllMapsInCategory(10, GetCurrentInputDeviceType() == InputDeviceType.Gamepad ? ControllerType.Joystick : ControllerType.Mouse);
        return controllerMaps == null || controllerMaps.Any(m => m.enabled);
    }

    /// <summary>
    /// Convenience overloads; checkDisabledMaps and first default to true, and the range defaults
    /// to Positive.
    /// </summary>
    internal static string GetActionButtonElementName(int action, AxisRange range)
    {
        return GetActionButtonElementName(action, range, true, true);
    }

    internal static string GetActionButtonElementName(int action, AxisRange range, bool first)
    {
        return GetActionButtonElementName(action, range, true, first);
    }

    internal static string GetActionButtonElementName(int action, bool checkDisabledMaps = true)
    {
        return GetActionButtonElementName(action, AxisRange.Positive, checkDisabledMaps, true);
    }

    /// <summary>
    /// Returns the display name of the key or pad element bound to an action, or an empty string
    /// when nothing usable is found.
    /// </summary>
    internal static string GetActionButtonElementName(int action, AxisRange range, bool checkDisabledMaps, bool first)
    {
        if (action >= 0 && _player != null && ReInput.isReady)
        {
            // Uses the keyboard unless the current device is a gamepad; the mouse is never looked
            // at here.
            Controller controller = GetCurrentInputDeviceType() != InputDeviceType.Gamepad ? ReInput.controllers.Controllers.FirstOrDefault(c => c.type == ControllerType.Keyboard) : ReInput.controllers.Controllers.FirstOrDefault(c => c.type == ControllerType.Joystick);
            List<ActionElementMap> actionElementMapList = new List<ActionElementMap>();
            // The flag is passed negated, so checkDisabledMaps = true includes bindings from
            // disabled maps.
            _player.controllers.maps.GetElementMapsWithAction(controller, action, !checkDisabledMaps, actionElementMapList);
            if (actionElementMapList.Count > 0)
            {
                ActionElementMap[] array = null;
                // Full and Positive use the same filter: buttons that push the axis positive, or
                // axes bound on the full or positive range. Negative keeps only the negative
                // counterparts.
                switch (range)
                {
                    case AxisRange.Full:
                    case AxisRange.Positive:
                        array = actionElementMapList.Where(e => e.elementType == ControllerElementType.Button && e.axisContribution == Pole.Positive  || e.elementType == ControllerElementType.Axis && (e.axisRange == AxisRange.Full || e.axisRange == AxisRange.Positive)).ToArray();
                        break;
                    case AxisRange.Negative:
                        array = actionElementMapList.Where(e => e.elementType == ControllerElementType.Button && e.axisContribution == Pole.Negative || e.elementType == ControllerElementType.Axis && e.axisRange == AxisRange.Negative).ToArray();
                        break;
                }
                ActionElementMap actionElementMap = null;
                if (array != null && array.Length != 0)
                {
                    // first takes the first match. Otherwise the second binding is used only when
                    // there are exactly two; with more than two, a warning is logged and no name
                    // is chosen, so the result is empty.
                    if (first)
                    {
                        actionElementMap = array[0];
                    }
                    else if (array.Length == 2)
                    {
                        actionElementMap = array[1];
                    }
                    else if (array.Length > 2)
                    {
                        Debug.LogWarning("more than two keybindingsfound");

                    }
                    
                }

                // An element with an identifier id of 0 or below gives an empty string, even when
                // a map matched.
                if (actionElementMap != null && actionElementMap.elementIdentifierId > 0)
                    return actionElementMap.elementIdentifierName;
            }
        }
        return string.Empty;
    }
    
    /// <summary>
    /// Returns a fresh copy of the shared scratch list, so later reuse of _tmpElementMap does not
    /// change what the caller holds. Returns null when the player or Rewired is not ready, or when
    /// action is negative.
    /// </summary>
    public static List<ActionElementMap> GetActionElements(int action, bool checkDisabledMaps, ControllerType controllerType)
    {
        if (action >= 0 && _player != null && ReInput.isReady)
        {
            _tmpElementMap.Clear();
            
            _player.controllers.maps.GetElementMapsWithAction(controllerType, action, !checkDisabledMaps, _tmpElementMap);
            return _tmpElementMap.ToList();
        }
        return null;
    }

    public static bool IsGamepadActionEnabled(int action)
    {
        // Passing true skips disabled maps, so only a binding in an enabled joystick map counts.
        return IsPlayerReady() && action != -1 && _player.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, action, true) != null;
    }

    /// <summary>
    /// With the default -1, all category 8 maps are switched. Otherwise every button map in
    /// category 8 is switched except those bound to selfaction, which keep their current state.
    /// </summary>
    public static void EnablePopUpAction(bool enable, int selfaction = -1)
    {
        if (selfaction == -1)
        {
            _player.controllers.maps.SetMapsEnabled(enable, 8);
        }
        else
        {
            foreach (ControllerMap actionBindings in _player.controllers.maps.GetAllMapsInCategory(8))
            {
                foreach (ActionElementMap buttonMap in actionBindings.ButtonMaps)
                {
                    if (buttonMap.actionId != selfaction)
                        buttonMap.enabled = enable;
                }
            }
        }
    }

    /// <summary>
    /// Turns every map off; only the later SetMapsEnabled calls in the methods below turn them back
    /// on.
    /// </summary>
    public static void DisableAllInput()
    {
        _player.controllers.maps.SetAllMapsEnabled(false);
    }

    /// <summary>
    /// The guard reads as (another menu open and disabling) or camera transition. So closing one
    /// menu while another is still open leaves the maps alone, and nothing changes during a camera
    /// transition.
    /// </summary>
    public static void EnableSettingsActionMaps(World world, bool enable, CloseableUIComponent menu = null)
    {
        if (IsAnotherMenuOpen(menu, world) && !enable || world.CameraMovement.IsInCameraTransition)
            return;
        
        bool isGamepad = GetCurrentInputDeviceType() == InputDeviceType.Gamepad;
        if (enable)
        {
            // Categories 12 and 10 stay on only for keyboard and mouse; category 3 turns on and 14
            // turns off.
            _player.controllers.maps.SetMapsEnabled(GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse, 12);
            _player.controllers.maps.SetMapsEnabled(true, 3);
            
            _player.controllers.maps.SetMapsEnabled(false, 14);
            _player.controllers.maps.SetMapsEnabled(GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse, 10);
            // On gamepad, opening a settings menu also moves the interaction mode to UI, and
            // disabling returns to Standard only if the mode is still UI.
            if (isGamepad)
                world.StateManager.ChangeInteractionMode(world, InteractionMode.UI);

        }
        else
        {
            _player.controllers.maps.SetMapsEnabled(true, 12);
            _player.controllers.maps.SetMapsEnabled(false, 3);
            
            _player.controllers.maps.SetMapsEnabled(true, 14);
            _player.controllers.maps.SetMapsEnabled(true, 10);
            if (isGamepad && world.StateManager.GetCurrentMode() == InteractionMode.UI)
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
        }
    }
    
    /// <summary>
    /// Enables categories 0 and 3 and disables the nine listed ones. When the player is not ready,
    /// it only logs.
    /// </summary>
    public static void SetMenuInputActionMaps()
    {
        
        if (!IsPlayerReady())
        {
            Debug.Log("--------------------  Not Ready ------------------------------");
            return;
        }

        _player.controllers.maps.SetMapsEnabled(true, 0);
        _player.controllers.maps.SetMapsEnabled(true, 3);

        _player.controllers.maps.SetMapsEnabled(false, 12);
        _player.controllers.maps.SetMapsEnabled(false, 10);
        _player.controllers.maps.SetMapsEnabled(false, 5);
        _player.controllers.maps.SetMapsEnabled(false, 6);
        _player.controllers.maps.SetMapsEnabled(false, 4);
        _player.controllers.maps.SetMapsEnabled(false, 7);
        _player.controllers.maps.SetMapsEnabled(false, 14);
        _player.controllers.maps.SetMapsEnabled(false, 2);
        _player.controllers.maps.SetMapsEnabled(false, 9);
    }

    /// <summary>
    /// First enables the shared categories and all popup actions, then sets the mode-specific ones.
    /// A camera mode outside these three cases leaves categories 3, 12, 4, 5, 6 and 9 as they were.
    /// </summary>
    public static void SetSpecificGeneralInputActionMap(CameraMode mode)
    {
        _player.controllers.maps.SetMapsEnabled(true, 0);
        _player.controllers.maps.SetMapsEnabled(true, 7);
        _player.controllers.maps.SetMapsEnabled(true, 14);
        _player.controllers.maps.SetMapsEnabled(true, 2);
        _player.controllers.maps.SetMapsEnabled(true, 10);

        EnablePopUpAction(true);

        switch (mode)
        {
            case CameraMode.Strategy:
                _player.controllers.maps.SetMapsEnabled(false, 3);
                _player.controllers.maps.SetMapsEnabled(true, 12);
                _player.controllers.maps.SetMapsEnabled(true, 4);
                _player.controllers.maps.SetMapsEnabled(false, 5);
                _player.controllers.maps.SetMapsEnabled(false, 6);
                // Category 9 follows the device, on only for gamepad, in Strategy and Overview.
                _player.controllers.maps.SetMapsEnabled(GetCurrentInputDeviceType() == InputDeviceType.Gamepad, 9);
                break;
            case CameraMode.Animal:
                _player.controllers.maps.SetMapsEnabled(false, 3);
                _player.controllers.maps.SetMapsEnabled(false, 12);
                _player.controllers.maps.SetMapsEnabled(false, 4);
                _player.controllers.maps.SetMapsEnabled(true, 5);
                _player.controllers.maps.SetMapsEnabled(false, 6);
                _player.controllers.maps.SetMapsEnabled(false, 9);
                break;
            case CameraMode.Overview:
                _player.controllers.maps.SetMapsEnabled(false, 3);
                _player.controllers.maps.SetMapsEnabled(GetCurrentInputDeviceType() == InputDeviceType.Gamepad, 12);
                _player.controllers.maps.SetMapsEnabled(false, 4);
                _player.controllers.maps.SetMapsEnabled(false, 5);
                _player.controllers.maps.SetMapsEnabled(true, 6);
                _player.controllers.maps.SetMapsEnabled(GetCurrentInputDeviceType() == InputDeviceType.Gamepad, 9);
                break;
        }
    }

    /// <summary>
    /// Builds a text tag for the bindings of an action named actionname on the last active
    /// controller: sprite glyphs where a glyph set matches, or names in parentheses otherwise.
    /// Returns false only when the player is not ready or no action matches; true can still come
    /// with an empty tag.
    /// </summary>
    public static bool CreateHotkeyTag(string actionname, out string tag)
    {
        tag = string.Empty;

        if (!IsPlayerReady())
            return false;

        // With no recent input, the first assigned joystick is used, and the keyboard when there
        // is none.
        Controller activeController = _player.controllers.GetLastActiveController();
        bool noTemplateFound = false;
        if (activeController == null)
        {
            if (_player.controllers.joystickCount > 0)
            {
                activeController = _player.controllers.Joysticks[0];
            }
            else
            {
                activeController= _player.controllers.Keyboard;
            }
        }

        // The name may match the action's name or either of its descriptive names; the first match
        // wins.
        Rewired.InputAction action = ReInput.mapping.Actions.FirstOrDefault(a => a.name == actionname || a.negativeDescriptiveName == actionname || a.positiveDescriptiveName == actionname);
        if (action == null)
            return false;
        
        // Glyph sets are matched first by the controller's hardware GUID, then by its first
        // template's GUID. If neither matches on a templated controller the tag stays empty, while
        // a controller with no templates falls through to text names.
        ControlerGlyphSetSetting glyphSetting = Game.Settings.InputImageSettings.ControllerGlyphSets.FirstOrDefault(s => s.GUID == activeController.hardwareTypeGuid.ToString());
        if (glyphSetting == null && activeController.templateCount > 0)
        {
            IControllerTemplate template = activeController.Templates[0];
            glyphSetting = Game.Settings.InputImageSettings.ControllerGlyphSets.FirstOrDefault(s => s.GUID == template.typeGuid.ToString());
            if (glyphSetting == null) return true;
            // Set when the glyph set came from the template, so element ids below are translated
            // through the template instead of being read from the map.
            noTemplateFound = true;
        }

        _player.controllers.maps.GetElementMapsWithAction(activeController, action.id, false, _tmpElementMap);
        // Keyboard and mouse share bindings, so when one has none the other is tried.
        if (_tmpElementMap.Count() == 0)
        {
            if (activeController == _player.controllers.Keyboard)
            {
                _player.controllers.maps.GetElementMapsWithAction(_player.controllers.Mouse, action.id, false,
                    _tmpElementMap);
            }
            else if (activeController == _player.controllers.Mouse)
            {
                _player.controllers.maps.GetElementMapsWithAction(_player.controllers.Keyboard, action.id, false,
                    _tmpElementMap);
            }
        }

        if (_tmpElementMap.Count() == 0)
            return true;
        

        string s = string.Empty;
        int index = 0;
        foreach (var map in _tmpElementMap)
        {
            // Bindings with an unusable element id are skipped (below 0 on a joystick, exactly 0
            // on other devices).
            if ((activeController.type == ControllerType.Joystick && map.elementIdentifierId < 0) ||
                (activeController.type != ControllerType.Joystick && map.elementIdentifierId == 0))
            {
                // When a skipped binding is the last one, the trailing space left by the entry
                // before it is removed. With two bindings, the first valid and the second skipped,
                // s is "(A) " after the first; the skip raises index to 2, which equals Count, so
                // s becomes "(A)".
                if (index < _tmpElementMap.Count)
                    index += 1;

                if (index == _tmpElementMap.Count && !string.IsNullOrEmpty(s))
                {
                    s = s.Substring(0, s.Length - 1);
                }
                continue;
            }

            int elementIdentifierId = 0;
            if (noTemplateFound)
            {
                // Maps the binding to the template's element and uses the first target's id, or 0
                // when there is none.
                activeController.Templates[0].GetElementTargets(map, _tempResultList);
                elementIdentifierId = _tempResultList.Count > 0 ? _tempResultList.First().element.id : 0;
            }
            else
            {
                elementIdentifierId = map.elementIdentifierId;
            }

            // Without a glyph set the element name is shown in parentheses; in right-to-left mode
            // the parentheses are written in swapped order around the name.
            if (glyphSetting == null)
            {
                if (LocalizationManager.IsRight2Left)
                {
                    s = $"{s})" + map.elementIdentifierName + "(";
                }
                else
                {
                    s = $"{s}({map.elementIdentifierName})";
                }
            }
            else
            {
                var glyph =
                    glyphSetting.LookUpTable.FirstOrDefault(e => e.ElementIdentifierID == elementIdentifierId);

                // Falls back to the parenthesised name when the lookup table has no entry or the
                // entry has no emoji name.
                if (glyph != null && !string.IsNullOrEmpty(glyph.AtlasEmojiName))
                {
                    s = $"{s}<sprite name=\"{glyph.AtlasEmojiName}\"> <space=0em>";
                }
                else
                {
                    s = $"{s}({map.elementIdentifierName})";
                }
            }

            index += 1;
            // A space separates entries while more remain. In right-to-left mode a space is always
            // added, including after the last entry.
            if ((index < _tmpElementMap.Count && s.Length > 0) || LocalizationManager.IsRight2Left) s += " ";
        }

        tag = s;
        return true;

    }

    /// <summary>
    /// Returns the glyph sprite for an action's first binding on the active gamepad, or null when
    /// not on gamepad, with no pad, no binding, no glyph set or no table entry.
    /// </summary>
    public static Sprite GetDeivceInputGlyph(int action)
    {
        if (GetCurrentInputDeviceType() != InputDeviceType.Gamepad || _player==null)
            return null;

        Controller activeController = _player.controllers.GetLastActiveController();
        if (activeController == null)
        {
            if (_player.controllers.joystickCount > 0)
            {
                activeController = _player.controllers.Joysticks[0];
            }
            else
                return null;
        }

        ActionElementMap actionElementMap = _player.controllers.maps.GetFirstElementMapWithAction(activeController, action, false);
        if (actionElementMap == null)
            return null;

        ControlerGlyphSetSetting glyphSetting = Game.Settings.InputImageSettings.ControllerGlyphSets.FirstOrDefault(s => s.GUID == activeController.hardwareTypeGuid.ToString());
        int id = -1;
        // When the hardware GUID has no glyph set, the first template's set is used and the
        // element id is translated through the template targets; zero targets returns null.
        if (glyphSetting == null && activeController.templateCount > 0)
        {
            IControllerTemplate template = activeController.Templates[0];
            glyphSetting = Game.Settings.InputImageSettings.ControllerGlyphSets.FirstOrDefault(s => s.GUID == template.typeGuid.ToString());
            if (template.GetElementTargets(actionElementMap, _tempResultList) == 0) return null;
            id = _tempResultList[0].element.id;
        }
        else
        {
            id = actionElementMap.elementIdentifierId;
        }

        if (glyphSetting == null)
            return null;
        
        var el = glyphSetting.LookUpTable.FirstOrDefault(e => e.ElementIdentifierID == id);

        return el?.Glyph.Sprite;
    }


    /// <summary>
    /// Re-syncs UI selection and input maps after a device change. With a world loaded, the
    /// camera-mode maps are applied first and then overridden by popup or menu maps; without scene
    /// references, only the menu maps apply.
    /// </summary>
    static void AdaptCursorAndSelection(InputDeviceType type)
    {
        // Keyboard and mouse users point and click, so any selection left from gamepad navigation
        // is cleared.
        if (type == InputDeviceType.KeyboardMouse)
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(null);
                
            }
        }

        if (Game.SceneReferences != null)
        {
            if (Game.Data.World!=null)
            {
                World world = Game.Data.World;

                
                SetSpecificGeneralInputActionMap(world.CameraMovement.CameraMode);
                // An open popup replaces the gameplay maps with the menu set; a popup with
                // LockAllKeys also turns off the category 8 actions.
                if (PopUpComponent.AnyPopUpOpen())
                {
                    SetMenuInputActionMaps();
                    PopUpComponent popup = PopUpComponent.GetOpenPopUp();
                    if (popup!=null && popup.HasOption(PopUpWindowOption.LockAllKeys))
                    {
                        EnablePopUpAction(false);
                    }
                }
                else
                {
                    // Settings maps are re-enabled only if another menu or non-popup panel is
                    // active and the interaction mode is already UI.
                    if (IsAnotherMenuOpen(null, world) || IsAnyNonPopUpOpen(null))
                    {
                        if (world.StateManager.GetCurrentMode() == InteractionMode.UI)
                        {
                            EnableSettingsActionMaps(world, true);
                        }
                    }
                }
            }
        }
        else
        {
            // Runs when Game.SceneReferences is null. With scene references but no world, nothing
            // is changed here.
            SetMenuInputActionMaps();
        }
    }

    /// <summary>
    /// Must run at the start of each frame, before any GetButton call, so button data is refreshed
    /// once per frame and the device type is current.
    /// </summary>
    public static void PreUpdate()
    {
        _buttonAsked.Clear();
        SetCurrentDeviceType();

        if (GetCurrentInputDeviceType() == InputDeviceType.Gamepad && EventSystem.current.currentSelectedGameObject != null)
        {
            TMP_InputField inputField = EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>();
            // The Special2 release is only read while a gamepad has an input field selected and
            // the on-screen keyboard is closed. That keeps the keyboard from being opened again
            // while it is up.
            if (inputField != null && !IsOnScreenKeyboardOpen() && GetButton(GameActions.Action.Special2).ReleasedThisFrame(true))
            {
                // The placeholder's text becomes the keyboard description when the field has one;
                // otherwise the field's current text is used.
                TMP_Text placeholder = inputField.placeholder != null ? inputField.placeholder.GetComponent<TMP_Text>() : null;
                OpenOnScreenKeyboard(inputField, placeholder != null ? placeholder.text : inputField.text);
            }
        }
    }

    /// <summary>
    /// Detects which device the player last pressed a button on and reassigns controllers to match.
    /// Keyboard and mouse are checked first and win over any joystick in the same frame; if nothing
    /// is pressed, the type stays as it was.
    /// </summary>
    private static void SetCurrentDeviceType()
    {
        bool lastDeviceChanged = false;
        InputDeviceType inputDeviceType = _currentDeviceType;

        if (Game.Settings != null && _player != null && ReInput.isReady)
        {
            // Keyboard checks are skipped while the on-screen keyboard is open, so its input does
            // not switch the device to keyboard and mouse.
            if (!Game.Settings.Debug.KeyBoardRestricted.Enabled && !IsOnScreenKeyboardOpen())
            {
                // Only button presses count, so moving the mouse alone does not switch devices.
                if ((ReInput.controllers.Keyboard != null && ReInput.controllers.Keyboard.GetAnyButton()) || 
                    (ReInput.controllers.Mouse != null && ReInput.controllers.Mouse.GetAnyButton()))
                {
                    if (!_player.controllers.hasKeyboard || !_player.controllers.hasMouse)
                    {
                        _player.controllers.ClearAllControllers();
                        _player.controllers.AddController(ReInput.controllers.Keyboard, false);
                        _player.controllers.AddController(ReInput.controllers.Mouse, false);
                    }

                    inputDeviceType = InputDeviceType.KeyboardMouse;
                    // Jumps past the joystick scan once keyboard or mouse input is found.
                    goto FinishInputCheck;// found Input device continue
                }
            }

            if (!Game.Settings.Debug.GamepadRestricted.Enabled)
            {
                for (int i = 0; i < ReInput.controllers.joystickCount; i++)
                {
                    Joystick joystick = ReInput.controllers.Joysticks[i];
                    // Only joysticks with a template are accepted. Every pressed joystick is
                    // checked in order, so if two are pressed in one frame the higher index ends
                    // up assigned.
                    if (joystick.templateCount > 0 && joystick.GetAnyButton())
                    {
                        if (!_player.controllers.ContainsController(joystick))
                        {
                            _player.controllers.ClearAllControllers();
                            _player.controllers.AddController(joystick, false);
                            // Marks a swap from one gamepad to another: the maps are re-adapted
                            // below, but InputDeviceChanged is not raised because the device type
                            // did not change.
                            lastDeviceChanged = inputDeviceType == InputDeviceType.Gamepad; 
                        }

                        inputDeviceType = InputDeviceType.Gamepad;
                    }
                }
            }
        }

        FinishInputCheck:

        if (inputDeviceType != _currentDeviceType || lastDeviceChanged)
        {
            _currentDeviceType = inputDeviceType;
            AdaptCursorAndSelection(inputDeviceType);
            if (!lastDeviceChanged)
            {
                InputDeviceChanged?.Invoke(inputDeviceType);
            }
        }
    }

    /// <summary>
    /// Returns the type cached by the last SetCurrentDeviceType or SetPlayer; it is None until one
    /// of them sets it.
    /// </summary>
    public static InputDeviceType GetCurrentInputDeviceType()
    {
        return _currentDeviceType;
    }

    internal static bool GameOverlayOpen()
    {
        return SteamworkManager.IsOverlayOpen();
    }

    public static bool IsOnScreenKeyboardOpen()
    {
        return SteamworkManager.IsKeyboardOpen();
    }

    /// <summary>
    /// Does nothing while the keyboard is already open, so repeated requests do not stack; success
    /// or failure is only logged.
    /// </summary>
    public static void OpenOnScreenKeyboard(TMP_InputField inputfield, string description)
    {
        if (!IsOnScreenKeyboardOpen())
        {
            if (SteamworkManager.OpenOnScreenKeyboard(inputfield, description))
            {
                Debug.Log("Try open keyboard");
                Debug.Log("worked");
            }
            else
            {
                Debug.Log("nope");
            }
        }
    }

    private static void SetInputField(int hr, string entry)
    {
        
    }
}
