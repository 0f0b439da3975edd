/*
 * Holds the player's settings as one object that lasts across scene loads. The first instance
 * picks platform defaults, loads them, then overlays values from Settings.ini in the persistent
 * data folder, checks their ranges, pushes them into Unity and writes the file back. Saving and
 * loading use reflection: every public property tagged with GameSetting becomes a key under its
 * category section, with enums stored as ints. Each Apply method pushes one group of values into
 * QualitySettings, Screen, the AudioMixer or localization and then saves. So changing a property
 * and calling the matching Apply both updates the game and persists the value.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Assets.Scripts.UI.Components.SettingsDisplay;
using DG.Tweening;
using I2.Loc;
using Rewired;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class GameSettings : MonoBehaviour
{
    /// <summary>
    /// The mixer must expose the parameters MasterVolume, EnvironmentVolume, MusicVolume, SFXVolume
    /// and UIVolume, which ApplySoundSettings sets by these exact names.
    /// </summary>
    [SerializeField]
    public AudioMixer MainMixer;

    /// <summary>
    /// Created in Awake if absent, and it must exist before LoadSettings, whose first step is
    /// Keybinds.LoadSettings.
    /// </summary>
    [HideInInspector]
    public KeybindSettings Keybinds;

    /// <summary>
    /// Combined with Application.persistentDataPath in both SaveSettings and LoadSettings, so both
    /// read and write the same file.
    /// </summary>
    const string Filename = "Settings.ini";

    /// <summary>
    /// Replaced in Awake by AssignDefaultSettings with the entry that matches the current platform;
    /// LoadDefaultSettings copies every base value from whatever this holds then.
    /// </summary>
    public DefaultSettings Default;
    public DefaultSettings SteamDeckSettings;

    // general <section>
    
    [GameSetting("General")]
    public float ScrollSensitivity { get; set; }
    /// <summary>
    /// Kept in 0..1 by ValidateSettings; ScrollSensitivity is clamped the same way before
    /// ApplyGeneralSettings scales it.
    /// </summary>
    [GameSetting("General")]
    public float MovementSensitivity { get; set; }
    /// <summary>
    /// Normal keeps scroll sensitivity positive; any other value makes it negative in
    /// ApplyGeneralSettings.
    /// </summary>
    [GameSetting("General")]
    public EScrollDirection ScrollDir { get; set; }
    /// <summary>
    /// Picks both the localization language and the TMP fallback font table in
    /// ApplyGeneralSettings.
    /// </summary>
    [GameSetting("General")]
    public string LanguageCode { get; set; }
    [GameSetting("General")]
    public bool EdgeScrollEnabled{ get; set; }
    /// <summary>
    /// Saved and loaded as its int value.
    /// </summary>
    [GameSetting("General")]
    public InputDeviceType InputDevice { get; set; }

    // video <section>

    [GameSetting("Autosave")]
    public EAutosaveInterval AutoSaveInterval { get; set; }

    /// <summary>
    /// Becomes QualitySettings.vSyncCount: 1 when true, 0 when false.
    /// </summary>
    [GameSetting("Display")]
    public bool VSync { get; set; }

    /// <summary>
    /// Clamped to 30..240 by ValidateSettings and then used as Application.targetFrameRate.
    /// </summary>
    [GameSetting("Display")]
    public int TargetFPS { get; set; }

    /// <summary>
    /// Defaults to Medium on GPUs reporting between 1 and 2047 MB of memory; values outside
    /// Low..High are reset to High.
    /// </summary>
    [GameSetting("Display")]
    public ETextureQuality TextureQuality { get; set; }

    // video.resolution <section>

    [GameSetting("Display")]
    public int ScreenWidth { get; set; }

    /// <summary>
    /// Width or height at or below zero makes ValidateSettings replace both with the monitor's
    /// current resolution.
    /// </summary>
    [GameSetting("Display")]
    public int ScreenHeight { get; set; }

    /// <summary>
    /// Stored as an int; a loaded value outside ExclusiveFullScreen..Windowed falls back to
    /// Windowed.
    /// </summary>
    [GameSetting("Display")]
    public FullScreenMode ScreenMode { get; set; }


    // video.render <section>

    [GameSetting("Display")]
    public EAntiAliasingMode AntiAliasingMode { get; set; }

    /// <summary>
    /// True maps to ShadowQuality.All, false to ShadowQuality.Disable.
    /// </summary>
    [GameSetting("Display")]
    public bool Shadows { get; set; }

    
    // Sound Settings

    [GameSetting("Audio")]
    public float MasterVolume { get; set; }

    /// <summary>
    /// All volumes are fractions in 0..1, clamped by ValidateSettings and turned into decibels only
    /// when sent to the mixer.
    /// </summary>
    [GameSetting("Audio")]
    public float MusicVolume { get; set; }

    [GameSetting("Audio")]
    public float EnvironmentVolume { get; set; }

    [GameSetting("Audio")]
    public float SfxVolume { get; set; }

    [GameSetting("Audio")]
    public float UIVolume { get; set; }

    // Gameplay Settings

    [GameSetting("Gameplay")]
    public bool BuidlingMenuPinned { get; set; }

    [GameSetting("Gameplay")]
    public bool FilterOnlyFullyGrownPlantsEnabled { get; set; }

    [GameSetting("Gameplay")]
    public bool TutorialIsDefault { get; set; }

    /// <summary>
    /// It has no GameSetting attribute, so it is never written to the file and always comes from
    /// the defaults.
    /// </summary>
    public float UIScale { get; set; }

    /// <summary>
    /// Not tagged with GameSetting, so it is not saved. Each assignment through the property raises
    /// OnDefaultFontSizeChanged, even if the value is unchanged.
    /// </summary>
    float _minimumDefaultFontSize = 0;
    public float MinimumDefaultFontSize
    {
        get
        {
            return _minimumDefaultFontSize;
        }
        set
        {
            _minimumDefaultFontSize = value;
            if (OnDefaultFontSizeChanged != null)
            {
                OnDefaultFontSizeChanged();
            }
        }
    }

    float _maximumDefaultFontSize = 0;
    public float MaximumDefaultFontSize
    {
        get
        {
            return _maximumDefaultFontSize;
        }
        set
        {
            _maximumDefaultFontSize = value;
            if (OnDefaultFontSizeChanged != null)
            {
                OnDefaultFontSizeChanged();
            }
        }
    }

    /// <summary>
    /// Lets other code make listeners refresh font sizes without assigning a new minimum or
    /// maximum.
    /// </summary>
    public void RaiseOnDefaultFontSizeChanged()
    {
        if (OnDefaultFontSizeChanged != null) OnDefaultFontSizeChanged();
    }

    /// <summary>
    /// A field rather than a property, so the GetProperties loops in save and load skip it.
    /// </summary>
    [HideInInspector]
    public bool NdaConfirmed = false;

    /// <summary>
    /// Set by the first instance to run Awake; any later instance finds it set and destroys itself.
    /// </summary>
    public static GameSettings Instance;

    #region Twitch

    // Twitch Settings
    [GameSetting("Twitch")]
    public bool TwitchViewerNames { get; set; }
    /// <summary>
    /// LoadDefaultSettings forces both Twitch options to true; only a value in the file can turn
    /// them off.
    /// </summary>
    [GameSetting("Twitch")]
    public bool TwitchOnbuDecisions { get; set; }
    #endregion

    #region Unity

    /** Listener **/
    public event Action OnLanguageChange;
    /// <summary>
    /// Raised by the MinimumDefaultFontSize and MaximumDefaultFontSize setters and by
    /// RaiseOnDefaultFontSizeChanged.
    /// </summary>
    public event Action OnDefaultFontSizeChanged;

    /// <summary>
    /// The order matters: defaults are chosen, then loaded and overlaid from the file, then
    /// validated, applied and saved, so the file ends up with every key and only in-range values.
    /// </summary>
    public void Awake()
    {
        if (Instance != null)
        {
            // A second copy clears FirstSessionStart and removes itself, so the settings held by
            // Instance stay untouched.
            Game.Data.FirstSessionStart = false;
            Destroy(gameObject);
        }
        else
        {
            Instance = this;

            // Set Keybinds
            if (Keybinds == null)
            {
                Keybinds = new KeybindSettings();
            }
            Keybinds.InitKeybinds();

            DontDestroyOnLoad(gameObject);
            // Only a starting value; ApplyGraphicSettings overwrites it with TargetFPS a few steps
            // later.
            Application.targetFrameRate = 120;
            Game.Data.FirstSessionStart = true;

            // Has to come before LoadSettings, because LoadDefaultSettings reads every base value
            // from Default.
            AssignDefaultSettings();

            LoadSettings();
            ValidateSettings();
            ApplyGraphicSettings();
            ApplySoundSettings();
            ApplyGeneralSettings();
            ApplyKeybindSettings();

            // Writes the validated values back, so keys missing from the file or out of range are
            // corrected on disk.
            SaveSettings();
        }
    }

    /// <summary>
    /// Runs the apply steps again after all objects have woken. ApplyGeneralSettings does nothing
    /// and the material changes in ApplyGraphicSettings are skipped while Game.Settings is not set.
    /// </summary>
    public void Start()
    {
        ApplyGraphicSettings();
        ApplySoundSettings();
        ApplyGeneralSettings();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Pushes VSync, anti-aliasing, shadows, resolution and frame rate into Unity, then saves. The
    /// billboard material changes only happen when Game.Settings is available.
    /// </summary>
    public void ApplyGraphicSettings()
    {
        QualitySettings.vSyncCount = VSync ? 1 : 0;
        if (Game.Settings)
        {
            switch (AntiAliasingMode)
            {
                // Off uses no MSAA and sets _IncreaseSpriteAlpha to 1; Normal uses 4 samples and
                // High 8, both with it at 0. Alpha-to-mask is set to 1 in all three cases.
                case EAntiAliasingMode.Off:
                    QualitySettings.antiAliasing = 0;
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_IncreaseSpriteAlpha", 1);
                    Game.Settings.BillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.PlainMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    break;
                case EAntiAliasingMode.Normal:
                    QualitySettings.antiAliasing = 4;
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_IncreaseSpriteAlpha", 0);
                    Game.Settings.BillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.PlainMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    break;
                case EAntiAliasingMode.High:
                    QualitySettings.antiAliasing = 8;
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_IncreaseSpriteAlpha", 0);
                    Game.Settings.BillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.PlainMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    Game.Settings.WorkersBillboardMaterial.SetFloat("_AlphaToMaskEnabled", 1);
                    break;
            }
        }

        QualitySettings.shadows = Shadows ? ShadowQuality.All : ShadowQuality.Disable;
        // The resolution is only set when size or mode differs, so calling this again with
        // unchanged values does not switch the display.
        if (Screen.width != ScreenWidth || Screen.height != ScreenHeight || Screen.fullScreenMode != ScreenMode)
        {
            Screen.SetResolution(ScreenWidth, ScreenHeight, ScreenMode);
        }

        Application.targetFrameRate = TargetFPS;

        // Every Apply method ends with a save, so Awake writes the file several times in one pass.
        SaveSettings();
    }

    public void ApplyKeybindSettings()
    {
        Keybinds.SaveSettings();
    }

    /// <summary>
    /// Sends each volume to the mixer in decibels, then saves.
    /// </summary>
    public void ApplySoundSettings()
    {
        // Example: volume 0.5 gives 20·log10(0.5) ≈ -6.02 dB, and 1 gives 0 dB. Volume 0 gives
        // log10(0) = negative infinity, which is clamped to -80 dB.
        MainMixer.SetFloat("MasterVolume", PercentageToDecibel(MasterVolume));
        MainMixer.SetFloat("EnvironmentVolume", PercentageToDecibel(EnvironmentVolume));
        MainMixer.SetFloat("MusicVolume", PercentageToDecibel(MusicVolume));
        MainMixer.SetFloat("SFXVolume", PercentageToDecibel(SfxVolume));
        MainMixer.SetFloat("UIVolume", PercentageToDecibel(UIVolume));

        SaveSettings();
    }

    public void ApplyGeneralSettings()
    {
        // Without Game.Settings no language, font or scroll change is made and nothing is saved.
        if (!Game.Settings) return;

        // Language Configuration
        if (LocalizationManager.CurrentLanguageCode != LanguageCode)
        {
            // Switches language only when the code differs from the active one, so
            // OnLanguageChange is raised only on an actual change.
            LocalizationManager.SetLanguageAndCode(LocalizationManager.GetLanguageFromCode(LanguageCode, true), LanguageCode);
            OnLanguageChange?.Invoke();
        }

        // Codes are compared exactly, so "zh-CN" and "zh-TW" get separate tables and any code not
        // listed uses DefaultFontOrder. Both bold and regular main fonts are always changed
        // together.
        switch (LanguageCode)
        {
            case "ja":
                Game.Settings.LanguageSettings.BoldFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.BoldFontOrder.JapaneseFontOrder;
                Game.Settings.LanguageSettings.RegularFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.RegularFontOrder.JapaneseFontOrder;
                break;
            case "ar":
                Game.Settings.LanguageSettings.BoldFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.BoldFontOrder.ArabicFontOrder;
                Game.Settings.LanguageSettings.RegularFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.RegularFontOrder.ArabicFontOrder;
                break;
            case "ko":
                Game.Settings.LanguageSettings.BoldFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.BoldFontOrder.KoreanFontOrder;
                Game.Settings.LanguageSettings.RegularFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.RegularFontOrder.KoreanFontOrder;
                break;
            case "zh-CN":
                Game.Settings.LanguageSettings.BoldFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.BoldFontOrder.ChineseSimplifiedFontOrder;
                Game.Settings.LanguageSettings.RegularFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.RegularFontOrder.ChineseSimplifiedFontOrder;
                break;
            case "zh-TW":
                Game.Settings.LanguageSettings.BoldFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.BoldFontOrder.ChineseTraditionalFontOrder;
                Game.Settings.LanguageSettings.RegularFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.RegularFontOrder.ChineseTraditionalFontOrder;
                break;
            default:
                Game.Settings.LanguageSettings.BoldFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.BoldFontOrder.DefaultFontOrder;
                Game.Settings.LanguageSettings.RegularFontOrder.MainFont.fallbackFontAssetTable = Game.Settings.LanguageSettings.RegularFontOrder.DefaultFontOrder;
                break;
        }

        try
        {
            // Passing true includes inactive ScrollRects, but only those that exist when this runs
            // are updated.
            ScrollRect[] scrollRects = FindObjectsOfType<ScrollRect>(true);
            for (int i = 0; i < scrollRects.Length; i++)
            {
                // Example: default sensitivity 10 and ScrollSensitivity 0.5 give 10 × (0.5 × 2) =
                // 10, and Inverted makes it -10. A result of 0 is replaced by 1 so scrolling never
                // stops entirely.
                float factor = Game.Settings.DeviceInputSettings.DefaultScrollSensitivity * (ScrollSensitivity * 2);
                if (factor == 0) { factor = 1.0f; }

                scrollRects[i].scrollSensitivity = ((ScrollDir == EScrollDirection.Normal) ? 1 : (-1)) * factor;
            }
        }
        catch (Exception noFindObj)
        {
            Debug.Log(noFindObj);
        }

        SaveSettings();
    }

    /// <summary>
    /// Only persists the Twitch values, and does so only when Game.Settings is set.
    /// </summary>
    public void ApplyTwitchSettings()
    {
        if (!Game.Settings) return;

        SaveSettings();
    }

    #endregion

    #region Helper Methods

    /// <summary>
    /// Turns a 0..1 volume into mixer decibels; the result stays within -80..0 dB.
    /// </summary>
    private float PercentageToDecibel(float volume)
    {
        // This line maps range between -80 db to 0db
        return Mathf.Clamp(20.0f * Mathf.Log10(volume), -80f, 0f);
    }



    /// <summary>
    /// Writes every tagged public property to the ini file under its attribute's category.
    /// Properties of types not listed below are skipped, and any exception is logged rather than
    /// thrown.
    /// </summary>
    public void SaveSettings()
    {

        try
        {
            // Open the settings data store
            IniParser ini = new IniParser();
            ini.Open(Path.Combine(Application.persistentDataPath, Filename));
            // Properties without a GameSetting attribute give an empty array, so the inner loop
            // does nothing for them; AllowMultiple = false limits it to one pass.
            PropertyInfo[] properties = typeof(GameSettings).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                GameSetting[] attrs = (GameSetting[])property.GetCustomAttributes(typeof(GameSetting), false);
                foreach (GameSetting attr in attrs)
                {
                    // The checks are independent ifs, but a property has one type, so each
                    // property matches at most one branch.
                    if (property.PropertyType == typeof(bool))
                    {
                        ini.WriteValue(attr.Category, property.Name, (bool)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(FullScreenMode))
                    {
                        ini.WriteValue(attr.Category, property.Name, (int)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(EScrollDirection))
                    {
                        ini.WriteValue(attr.Category, property.Name, (int)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(InputDeviceType))
                    {
                        ini.WriteValue(attr.Category, property.Name, (int)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(EAntiAliasingMode))
                    {
                        ini.WriteValue(attr.Category, property.Name, (int)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(ETextureQuality))
                    {
                        ini.WriteValue(attr.Category, property.Name, (int)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(EAutosaveInterval))
                    {
                        ini.WriteValue(attr.Category, property.Name, (int)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(int))
                    {
                        ini.WriteValue(attr.Category, property.Name, (int)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(float))
                    {
                        ini.WriteValue(attr.Category, property.Name, (float)property.GetValue(this, null));
                    }
                    if (property.PropertyType == typeof(string))
                    {
                        // Only properties tagged EncodedString are encrypted, and they are saved
                        // with an "enc:" prefix that LoadSettings looks for.
                        if (Utilities.ReflectionUtils.GetAttribute<EncodedString>(property) != null)
                        {
                            ini.WriteValue(attr.Category, property.Name, "enc:" + EncryptionHelper.Encrypt(((string)property.GetValue(this, null))));
                        }
                        else
                        {
                            ini.WriteValue(attr.Category, property.Name, (string)property.GetValue(this, null));
                        }
                    }
                }
            }

            ini.Close();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }


    }

    /// <summary>
    /// Loads keybinds and defaults first, then overlays the file. The current value of each
    /// property is passed to ReadValue as its fallback, so the default set just before is what a
    /// property keeps if its key is missing.
    /// </summary>
    public void LoadSettings()
    {
        // Load Keybinds
        Keybinds.LoadSettings();
        
        // Load Default settings as base
        LoadDefaultSettings();
        // Reset to true further down only when there is no settings file.
        Game.Data.FirstTimePlaying = false;
        // Load settings file preferences
        IniParser ini = new IniParser();
        if (File.Exists(Path.Combine(Application.persistentDataPath, Filename)))
        {
            try
            {
                ini.Open(Path.Combine(Application.persistentDataPath, Filename));
                PropertyInfo[] properties = typeof(GameSettings).GetProperties();
                foreach (PropertyInfo property in properties)
                {
                    GameSetting[] attrs = (GameSetting[])property.GetCustomAttributes(typeof(GameSetting), false);
                    foreach (GameSetting attr in attrs)
                    {
                        if (property.PropertyType == typeof(bool))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (bool)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(int))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (int)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(FullScreenMode))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (int)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(EAntiAliasingMode))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (int)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(EScrollDirection))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (int)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(InputDeviceType))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (int)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(ETextureQuality))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (int)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(EAutosaveInterval))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (int)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(float))
                        {
                            property.SetValue(this, ini.ReadValue(attr.Category, property.Name, (float)property.GetValue(this, null)), null);
                        }
                        if (property.PropertyType == typeof(string))
                        {
                            string value = ini.ReadValue(attr.Category, property.Name, (string)property.GetValue(this, null));
                            // Any stored string starting with "enc:" has those 4 characters
                            // removed and the rest decrypted; other strings are used as they are.
                            if (value.StartsWith("enc:"))
                            {
                                value = value.Substring(4);
                                value = EncryptionHelper.Decrypt(value);
                            }
                            property.SetValue(this, value, null);
                        }
                    }
                }
                ini.Close();
            }
            catch (Exception x)
            {
                Debug.Log(x);
                // If the read fails partway, properties already read keep their file values and
                // the rest keep their defaults. The close is attempted separately so a second
                // failure is only logged.
                try { ini.Close(); } catch (Exception e) { Debug.Log(e); }
            }
        }
        else
        {
            Game.Data.FirstTimePlaying = true;
        }
        // Runs whether or not the file was read, so values from a missing or partly read file
        // still come out in range.
        ValidateSettings();
    }

    /// <summary>
    /// Forces values into the ranges the Apply methods expect. Examples: ScrollSensitivity 1.5
    /// becomes 1, TargetFPS 10 becomes 30 and 500 becomes 240. The enum checks rely on the declared
    /// order of each enum's first and last member.
    /// </summary>
    private void ValidateSettings()
    {
        if (ScreenHeight <= 0 || ScreenWidth <= 0)
        {
            ScreenHeight = Screen.currentResolution.height;
            ScreenWidth = Screen.currentResolution.width;
        }

        ScrollSensitivity = Mathf.Clamp01(ScrollSensitivity);
        MovementSensitivity = Mathf.Clamp01(MovementSensitivity);
        if (ScreenMode < FullScreenMode.ExclusiveFullScreen || ScreenMode > FullScreenMode.Windowed)
        {
            ScreenMode = FullScreenMode.Windowed;
        }
        if (ScrollDir < EScrollDirection.Normal || ScrollDir > EScrollDirection.Inverted)
        {
            ScrollDir = EScrollDirection.Normal;
        }
        if (AntiAliasingMode < EAntiAliasingMode.Off || AntiAliasingMode > EAntiAliasingMode.High)
        {
            AntiAliasingMode = EAntiAliasingMode.Normal;
        }
        if (TextureQuality < ETextureQuality.Low || TextureQuality > ETextureQuality.High)
        {
            TextureQuality = ETextureQuality.High;
        }
        MasterVolume = Mathf.Clamp01(MasterVolume);
        EnvironmentVolume = Mathf.Clamp01(EnvironmentVolume);
        MusicVolume = Mathf.Clamp01(MusicVolume);
        SfxVolume = Mathf.Clamp01(SfxVolume);
        UIVolume = Mathf.Clamp01(UIVolume);
        TargetFPS = Mathf.Clamp(TargetFPS, 30, 240);
    }

    /// <summary>
    /// Copies the base values from Default, with a few that depend on the machine: texture quality
    /// from GPU memory, resolution from the current monitor and language from the device.
    /// </summary>
    private void LoadDefaultSettings()
    {
        VSync = Default.VSync;
        // SystemInfo.graphicsMemorySize is in megabytes. A value of zero or less skips the Medium
        // downgrade and uses the default quality.
        int Vram = SystemInfo.graphicsMemorySize;
        if (Vram > 0 && Vram < 2048)
        {
            TextureQuality = ETextureQuality.Medium;
        }
        else{
            TextureQuality = Default.TextureQuality;
        }
        ScreenMode = Default.ScreenMode;
        ScreenHeight = Screen.currentResolution.height;
        ScreenWidth = Screen.currentResolution.width;
        Shadows = Default.Shadows;
        AntiAliasingMode = Default.AntiAliasingMode;
        TargetFPS = Default.TargetFPS;
        InputDevice = Default.InputDevice;
        // The device language is mapped to a supported one. If none matches, the language
        // currently active in the localization manager is kept.
        string systemLanguage = LocalizationManager.GetSupportedLanguage(LocalizationManager.GetCurrentDeviceLanguage(false), true);
        if (!String.IsNullOrEmpty(systemLanguage))
        {
            LanguageCode = LocalizationManager.GetLanguageCode(systemLanguage);
        }
        else
        {
            LanguageCode = LocalizationManager.CurrentLanguageCode;
        }
        ScrollSensitivity = Default.ScrollSensitivity;
        MovementSensitivity = Default.MovementSensitivity;
        ScrollDir = Default.ScrollDirection;
        AutoSaveInterval = Default.AutosaveInterval;
        EdgeScrollEnabled = Default.EdgeScrollEnabled;
        MasterVolume = Default.MasterVolume;
        MusicVolume = Default.MusicVolume;
        EnvironmentVolume = Default.EnvironmentVolume;
        SfxVolume = Default.SfxVolume;
        UIVolume = Default.UIVolume;
        BuidlingMenuPinned = Default.BuidlingMenuPinned;
        FilterOnlyFullyGrownPlantsEnabled = Default.FilterOnlyFullyGrownPlantsEnabled;
        TutorialIsDefault = Default.TutorialIsDefault;
        TwitchOnbuDecisions = true;
        TwitchViewerNames = true;

        UIScale = Default.UIScale;

        // Assigning through the properties raises OnDefaultFontSizeChanged once for each of the
        // two lines.
        MinimumDefaultFontSize = Default.MinimumDefaultFontSize;
        MaximumDefaultFontSize = Default.MaximumDefaultFontSize;

    }

    /// <summary>
    /// Picks the first entry, in array order, whose Platforms contain the current platform. A Steam
    /// Deck entry is taken only when running on a Steam Deck; otherwise the search goes on. If
    /// nothing matches, Default keeps its inspector value.
    /// </summary>
    public void AssignDefaultSettings()
    {
        RuntimePlatform platform = Application.platform;
        DefaultSettingItem[] defaultSettings = Game.FindSettings().DefaultSettings;
        foreach (DefaultSettingItem defaultSetting in defaultSettings)
        {
            RuntimePlatform[] platforms = defaultSetting.Platforms;
            for (int i = 0; i < platforms.Length; i++)
            {
                if (platforms[i] == platform)
                {
                    if (defaultSetting.SteamDeck)
                    {
                        if (SteamworkManager.RunsOnSteamdeck())
                        {
                            Default = defaultSetting.Setting;
                            return;
                        }
                    }
                    else
                    {
                        Default = defaultSetting.Setting;
                        return;
                    }
                }
            }
        }
    }

    #endregion
}

[AttributeUsage(
    AttributeTargets.Field |
    AttributeTargets.Property,
    AllowMultiple = false)]

public class GameSetting : Attribute
{
    /// <summary>
    /// Used as the ini section name when the property is saved and loaded.
    /// </summary>
    public readonly string Category;

    public GameSetting(string category)
    {
        Category = category;
    }
}

[AttributeUsage(
    AttributeTargets.Field |
    AttributeTargets.Property,
    AllowMultiple = false)]

public class EncodedString : Attribute
{
    public EncodedString()
    {
    }
}

[Serializable]
public class DefaultSettingItem
{
    public RuntimePlatform[] Platforms;
    public bool SteamDeck;
    /// <summary>
    /// True when the item targets LinuxPlayer.
    /// </summary>
    public bool ShowSteamDeck
	{
        get { return Platforms.Contains(RuntimePlatform.LinuxPlayer); }
    }

    public DefaultSettings Setting;
}
