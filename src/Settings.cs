using Assets.Scripts.Settings;
using UnityEngine;

/// <summary>
/// The root settings asset of the game (Game.settings). It holds every list of setting assets
/// and the sub-settings the systems read.
/// </summary>
[CreateAssetMenu(fileName = "Settings", menuName = "Settings")]
public class Settings : ScriptableObject
{
    [Header("Time")]
    public int SecondsPerDay = 240;
    public float StartTime;

    [Header("Content")]
    public OccupantSettings[] OccupantSettings;
    public ResourceSetting[] Resources;
    public FieldSettings[] Fields;
    public ResearchSetting[] ResearchSettings;
    public GlobalEventSetting[] EventSettings;
    public BiomeEventSetting[] BiomeEventSettings;
    public AnimalMission[] AnimalMissions;
    public ScavengingMission[] ScavengingMissions;
    public StatusEffectSetting[] StatusEffectSettings;
    public TutorialSetting[] TutorialSettings;
    public VegetationSetting[] Vegetations;
    public DifficultyModeSetting[] DifficultyModeSettings;
    public GlossaryEntry[] GlossaryEntries;
    public NotificationSetting[] NotificationSettings;
    public AnimalStatSetting[] AnimalStats;
    public AnimalHornCommand[] HornCommands;
    public DefaultSettingItem[] DefaultSettings;
    public Sprite[] NotificationIcons;

    [Header("Sub settings")]
    public LevelSettings Level;
    public EnvironmentSettings Environment;
    public AnimalStatSettings AnimalStatSettings;
    public UpkeepSettings UpkeepSettings;
    public NotificationSettings Notifications;
    public AudioSettings AudioSettings;
    public IconSettings IconSettings;
    public InteractionModeSettings InteractionModeSettings;
    public LanguageSettings LanguageSettings;
    public DeviceInputSettings DeviceInputSettings;
    public CursorSettings CursorSettings;
    public GamepadCursorSettings GamepadCursorSettings;
    public ControllerGlyphSettings InputImageSettings;
    public RenderLayerSettings RenderLayerSettings;
    public CameraSettings CameraSettings;
    public WorldMapSettings WorldMapSettings;
    public AchievementSettings AchievementSettings;
    public DebugSetting Debug;

    [Header("Names")]
    public TextAsset MaleNameList;
    public TextAsset FemaleNameList;
    /// <summary>
    /// The names of the lists, one per entry, as the data holds them; InitAfterGameStart turns
    /// them into the lists' text (one name per line).
    /// </summary>
    [SerializeField] private string[] maleNames;
    [SerializeField] private string[] femaleNames;

    [Header("Rendering")]
    public Texture MainAtlasTextures;
    public Material FloorMaterial;
    public Material BillboardMaterial;
    public Material BillboardShadowMaterial;
    public Material PlainMaterial;
    public Material IDMaterial;
    public Material IDMaterialHorizontal;
    public Material WorkersBillboardMaterial;
    public Material WorkersShadowMaterial;
    public Material WorkersIDMaterial;
    public ScriptableObject PostProcesssProfile;
    public bool MultiThreadedRendering;
    public bool OnlySendDataInFirstFrame;

    [Header("Simulation")]
    public bool LimitNumberOfOccupantUpdates;
    public int MaxNumberOfOccupantUpdates = 1000;

    /// <summary>
    /// The texture quality the player chose; High until the game settings exist.
    /// </summary>
    public ETextureQuality ActiveTextureQuality
    {
        get { return GameSettings.Instance != null ? GameSettings.Instance.TextureQuality : ETextureQuality.High; }
    }

    /// <summary>
    /// Numbers every listed asset by its position, so an ID can index the list it came from, and
    /// fills the name lists.
    /// </summary>
    public void InitAfterGameStart()
    {
        if (maleNames != null && maleNames.Length > 0)
            MaleNameList = new TextAsset(string.Join("\n", maleNames));
        if (femaleNames != null && femaleNames.Length > 0)
            FemaleNameList = new TextAsset(string.Join("\n", femaleNames));

        AssignIDs(OccupantSettings);
        AssignIDs(Resources);
        AssignIDs(Fields);
        AssignIDs(ResearchSettings);
        AssignIDs(EventSettings);
        AssignIDs(BiomeEventSettings);
        AssignIDs(AnimalMissions);
        AssignIDs(ScavengingMissions);
        AssignIDs(StatusEffectSettings);
        AssignIDs(TutorialSettings);
        AssignIDs(Vegetations);
        AssignIDs(DifficultyModeSettings);
        AssignIDs(GlossaryEntries);
        AssignIDs(NotificationSettings);
        AssignIDs(AnimalStats);
        AssignIDs(HornCommands);
    }

    private static void AssignIDs(ScriptableObjectGUID[] list)
    {
        if (list == null)
            return;

        for (short i = 0; i < list.Length; i++)
        {
            if (list[i] != null)
                list[i].ID = i;
        }
    }

    /// <summary>
    /// A gamepad draws its own cursor in the UI, so the system cursor is left alone; with mouse and
    /// keyboard it becomes the cursor of the interaction mode.
    /// </summary>
    public void UpdateCursorDeviceSpecific(InteractionMode mode = InteractionMode.Standard, bool hover = false, bool negative = false)
    {
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
            return;

        CursorSettings.SetCursor(mode, hover, negative);
    }
}
