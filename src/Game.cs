/*
 * Bootstraps the scene. Awake publishes the serialized settings and scene references through
 * static fields and detects the platform. Start initialises the save system and runs Load, then
 * Update, LateUpdate and OnDestroy forward to the loaded World. With provideSettingsOnly set, it
 * only supplies settings and skips loading and the world calls.
 */
using System;
using System.Collections;
using UnityEngine;
using MSLib.Linq;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour
{
    [SerializeField] private Settings settings;
    [SerializeField] private SceneReferences sceneReferences;
    [SerializeField] private bool provideSettingsOnly;
    [SerializeField] private GameObject UIRootTransform;

    public static RuntimeData Data = new RuntimeData();
    public static SaveFileInformation CurrentSaveFile;
    public static Settings Settings;
    public static SceneReferences SceneReferences;

    /// <summary>
    /// Searches the scene instead of reading the static, so it works before Awake has run; it
    /// throws if no Game object exists.
    /// </summary>
    public static Settings FindSettings()
    {
        var game = FindObjectOfType<Game>();
        return game.settings;
    }

    public void Awake()
    {
        settings.UpdateCursorDeviceSpecific(InteractionMode.Standard);
        UIRootTransform.gameObject.SetActive(false);
        FastLinq.Init(100, UnityEngine.Random.Range);

        Settings = settings;
        Settings.InitAfterGameStart();

        SceneReferences = sceneReferences;

        Data.Platform = DeterminePlatform();
    }

    private EGamePlatform DeterminePlatform()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.PS4:
                return EGamePlatform.Playstation4;

            case RuntimePlatform.Switch:
                return EGamePlatform.NintendoSwitch;

            case RuntimePlatform.GameCoreXboxSeries:
                return EGamePlatform.XboxSeries;

            case RuntimePlatform.GameCoreXboxOne:
                return EGamePlatform.XboxOne;

            case RuntimePlatform.PS5:
                return EGamePlatform.Playstation5;

            // Any other runtime counts as PC, unless the Steam helper reports a Steam Deck.
            default:
                bool steamworkPresent = SteamworkManager.RunsOnSteamdeck();
                if (steamworkPresent)
                    return EGamePlatform.SteamDeck;

                return EGamePlatform.PC;
        }
    }

    public void Start()
    {
        SaveSystem.Init();

        // The UI root, hidden in Awake, is shown after the save system is initialised, even in
        // settings-only mode.
        UIRootTransform.gameObject.SetActive(true);
        if (provideSettingsOnly)
            return;

        StartCoroutine(Load());
    }
    public IEnumerator Load()
    {
        Data.FinishedLoading = false;

        // The animal animator stays off while the save loads.
        SceneReferences.AnimalAnimator.enabled = false;

        yield return StartCoroutine(UISystem.ShowLoadingScreen(true, true));

        // With no save file chosen, a placeholder is built with an empty path and the first
        // difficulty mode marked IsDefault.
        if (CurrentSaveFile == null)
        {
            CurrentSaveFile = new SaveFileInformation()
            {
                Name = "Editor Save",
                FilePath = string.Empty,
                Version = 122,
                DifficultyMode = Settings.DifficultyModeSettings.FirstOrDefault(d => d.IsDefault)
            };
        }

        yield return StartCoroutine(SaveSystem.Load(CurrentSaveFile));

        SceneReferences.AnimalAnimator.enabled = true;

        // Time stays paused while the loading screen hides; FinishedLoading is set only after it
        // resumes.
        TimeSystem.Pause(Data.World, true);

        yield return StartCoroutine(UISystem.ShowLoadingScreen(false));

        TimeSystem.Pause(Data.World, false);

        Data.FinishedLoading = true;
    }

    public void Update()
    {
        if (provideSettingsOnly)
            return;

        if (Data.World == null)
            return;

        Data.World.Update();
    }

    public void LateUpdate()
    {
        if (provideSettingsOnly)
            return;

        if (Data.World == null)
            return;

        Data.World.LateUpdate();
    }

    public void OnDestroy()
    {
        if (provideSettingsOnly)
            return;

        if (Data.World == null)
            return;

        // Clearing the reference after Destroy makes later Update and LateUpdate calls skip the
        // destroyed world.
        Data.World.Destroy();
        Data.World = null;
    }
}
