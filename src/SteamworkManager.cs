using System.Text;
using System;
using TMPro;
using AOT;
using Steamworks;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Singleton that owns the Steam API lifetime, dispatches its callbacks and wraps overlay, store
/// and on-screen keyboard calls.
/// </summary>
[DisallowMultipleComponent]
public class SteamworkManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives scene loads. It is set only after a successful SteamAPI.Init and
    /// makes a second initialization in one session throw.
    /// </summary>
    protected static bool s_EverInitialized = false;

    protected static SteamworkManager s_instance;
    public static SteamworkManager Instance
    {
        get { return s_instance; }
    }

    protected bool _initialized;

    public static bool Initialized
    {
        get { return Instance != null && Instance._initialized; }
    }

    /// <summary>
    /// Kept in a field so the delegate handed to native code stays referenced for as long as the
    /// hook is set.
    /// </summary>
    protected SteamAPIWarningMessageHook_t _steamAPIWarningMessageHook;

    /// <summary>
    /// Marked for AOT builds so native code can call this static method back.
    /// </summary>
    [AOT.MonoPInvokeCallback(typeof(SteamAPIWarningMessageHook_t))]
    protected static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText)
    {
        Debug.LogWarning(pchDebugText);
    }

    Callback<GameOverlayActivated_t> GameOverlayActivated;
    static bool _keyboardOpened;
    static bool _overlayOpened;

    Callback<GamepadTextInputDismissed_t> GamepadTextInputDismissed;
    static TMP_InputField _textField;

    #region INITALIZE_ON_PLAY

    /// <summary>
    /// Statics are cleared at subsystem registration so each play session starts with no instance
    /// and no prior init, even when they would otherwise survive.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void InitOnPlayMode()
    {
        s_EverInitialized = false;
        s_instance = null;
    }

    #endregion

    // This should only ever get called on first load and after an Assembly reload, You should never Disable the Steamworks Manager yourself.
    protected virtual void Awake()
    {
        // Only one instance of SteamManager at a time!
        if (s_instance != null)
        {
            // A later duplicate removes its whole GameObject, and the first instance stays
            // registered.
            Destroy(gameObject);
            return;
        }

        s_instance = this;

        if (s_EverInitialized)
        {
            // This is almost always an error.
            // The most common case where this happens is when SteamManager gets destroyed because of Application.Quit(),
            // and then some Steamworks code in some other OnDestroy gets called afterwards, creating a new SteamManager.
            // You should never call Steamworks functions in OnDestroy, always prefer OnDisable if possible.
            throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
        }

        // We want our SteamManager Instance to persist across scenes.
        DontDestroyOnLoad(gameObject);

        // These checks only log. Initialization is still attempted after a failed check.
        if (!Packsize.Test())
        {
            Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
        }

        if (!DllCheck.Test())
        {
            Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
        }

        try
        {
            _initialized = SteamAPI.Init();
        }
        catch
        {
            // An exception from SteamAPI.Init counts the same as a false return.
            _initialized = false;
        }

        if (!_initialized)
        {
            Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);
            return;
        }

        s_EverInitialized = true;
    }

    protected virtual void OnEnable()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }

        if (!_initialized)
        {
            return;
        }

        // Initializes the GameOverlayActivated Callback. Can be used for example to pause the game when the user opens the in-game overlay. See the Steamworks.NET Documentation for more information.
        if (GameOverlayActivated == null)
            GameOverlayActivated = new Callback<GameOverlayActivated_t>(OnOverlayActivated);

        // Initializes the GamepadTextInputDismissed_t Callback. Event to signal if Gamepad text entry has been dismissed.
        if (GamepadTextInputDismissed == null)
            GamepadTextInputDismissed = new Callback<GamepadTextInputDismissed_t>(OnGamepadTextInputDismissed);

        if (_steamAPIWarningMessageHook == null)
        {
            // Set up our callback to receive warning messages from Steam.
            // You must launch with "-debug_steamapi" in the launch args to receive warnings.
            _steamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
            SteamClient.SetWarningMessageHook(_steamAPIWarningMessageHook);
        }
    }

    protected void OnDisable()
    {
        if (s_instance != this)
        {
            return;
        }

        if (!_initialized)
        {
            return;
        }

        // Disposing unregisters the handlers, so no overlay or keyboard events arrive while
        // disabled.
        GameOverlayActivated?.Dispose();
        GameOverlayActivated = null;

        GamepadTextInputDismissed?.Dispose();
        GamepadTextInputDismissed = null;
    }

    protected virtual void OnDestroy()
    {
        if (s_instance != this)
        {
            return;
        }

        // Cleared before shutdown so nothing else can reach a shut-down instance through Instance.
        s_instance = null;

        if (!_initialized)
        {
            return;
        }

        // Only the registered, initialized instance shuts the API down.
        SteamAPI.Shutdown();
    }

    #region CALLBACK_DISPATCH

    protected virtual void Update()
    {
        if (!_initialized)
        {
            return;
        }

        try
        {
            // Run Steam client callbacks
            if(Application.isPlaying)
                SteamAPI.RunCallbacks();
        }
        catch (System.Exception)
        {
        }
    }

    #endregion

    public static void ShowDeveloperPage() {
        // The overlay is used only when Steam is initialized, the overlay is enabled and the game
        // is not in the editor. Otherwise the system browser opens.
        if (Initialized && SteamUtils.IsOverlayEnabled() && !Application.isEditor) {
            SteamFriends.ActivateGameOverlayToWebPage("https://store.steampowered.com/publisher/cydanex/");
        } else {
            Application.OpenURL("https://store.steampowered.com/developer/cydanex/");
        }
    }

    public static void ShowStorePage() {
        if (Initialized && SteamUtils.IsOverlayEnabled() && !Application.isEditor) {
            SteamFriends.ActivateGameOverlayToStore((AppId_t)0u, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        } else {
            Application.OpenURL("https://store.steampowered.com/app/<app-id>/The_Wandering_Village/");
        }
    }

    public static void ShowRoadmapPage() {
        if (Initialized && SteamUtils.IsOverlayEnabled() && !Application.isEditor) {
            SteamFriends.ActivateGameOverlayToWebPage("https://store.steampowered.com/news/app/<app-id>/view/5104290054750324789");
        } else {
            Application.OpenURL("https://store.steampowered.com/news/app/<app-id>/view/5104290054750324789");
        }
    }

    /// <summary>
    /// Checks if the App is running on the SteamDeck
    /// </summary>
    /// <returns></returns>
    public static bool RunsOnSteamdeck() {
        return Initialized && SteamUtils.IsSteamRunningOnSteamDeck();
    }

    /// <summary>
    /// Opens the Steam on-screen keyboard for the specified InputField
    /// </summary>
    public static bool OpenOnScreenKeyboard(TMP_InputField inputfield, string description) {
        bool active = false;
        if (inputfield != null && Initialized) {
            // The Steam keyboard is only requested on Steam Deck or in Big Picture mode. Elsewhere
            // this returns false.
            if (SteamUtils.IsSteamRunningOnSteamDeck() || SteamUtils.IsSteamInBigPictureMode()) {
                // Select the Input Field
                EventSystem.current.SetSelectedGameObject(inputfield.gameObject);

                var corners = new Vector3[4];
                RectTransform rectTransform = inputfield.GetComponent<RectTransform>();
                if (rectTransform != null) {
                    active = SteamUtils.ShowGamepadTextInput(
                        EGamepadTextInputMode.k_EGamepadTextInputModeNormal,
                        EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine,
                        description,
                        (uint)(inputfield.characterLimit > 0 ? inputfield.characterLimit : 2000),
                        inputfield.text);

                    if (active) {
                        // Input stays off until the dismissal callback restores the menu action
                        // maps.
                        UISystem.DisableAllInput();
                    }
                }
            }
        }

        _keyboardOpened = active;
        // Stored even when the keyboard did not open, so a later dismissal writes into the last
        // field passed here.
        _textField = inputfield;

        return active;
    }

    private void OnGamepadTextInputDismissed(GamepadTextInputDismissed_t param) {
        if (param.m_bSubmitted) {
            // This field holds the length of the submitted text, and it is passed on as the read
            // size.
            uint unSubmittedTextLength = param.m_unSubmittedText;
            string enteredText;
            SteamUtils.GetEnteredGamepadTextInput(out enteredText, unSubmittedTextLength);
            _textField.text = enteredText;
        }
        Debug.Log("Keyboard dismissed");
        // Input is restored whether the text was submitted or cancelled.
        _keyboardOpened = false;
        UISystem.SetMenuInputActionMaps();
        UISystem.EnablePopUpAction(true);
    }

    private void OnOverlayActivated(GameOverlayActivated_t param) {
        if (!Initialized) {
            return;
        }
        World world = Game.Data.World;
        // A nonzero flag means the overlay opened. Game time is paused for as long as it stays
        // open.
        if (param.m_bActive != 0) {
            _overlayOpened = true;
            if (world != null) { TimeSystem.Pause(world, true); }
            Debug.Log("Steam Overlay has been opened");
        } else {
            _overlayOpened = false;
            if (world != null) { TimeSystem.Pause(world, false); }
            Debug.Log("Steam Overlay has been closed");
        }
    }

    /// <returns>If the Steam Display Keyboard is open</returns>
    public static bool IsKeyboardOpen() {
        return _keyboardOpened;
    }

    /// <returns>If the Steam In-Game Overlay is open</returns>
    public static bool IsOverlayOpen() {
        // Reports closed while Steam is not initialized, even if the flag was left set.
        if (!Initialized) {
            return false;
        }
        return _overlayOpened;
    }
}
