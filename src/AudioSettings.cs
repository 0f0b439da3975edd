/*
 * Holds, in one asset made from the Audio/Audio Settings menu, the sound effect settings of the
 * type AudioSystem plays, grouped under inspector headers, plus the music crossfade time and a
 * prefab for occupant sounds.
 */
using UnityEngine;

/// <summary>
/// The game's sound effects for UI and tools, and the music cross-fade time.
/// </summary>
[CreateAssetMenu(fileName = "Audio Settings", menuName = "Audio/Audio Settings")]
public class AudioSettings : ScriptableObject
{
    /// <summary>
    /// The audio clock of the engine; this class hides the engine's AudioSettings for the game's
    /// files, so its clock is passed on here.
    /// </summary>
    public static double dspTime
    {
        // Fully qualified because the bare name would mean this class, and the getter would then
        // call itself without end.
        get { return UnityEngine.AudioSettings.dspTime; }
    }

    [Header("Music")]
    public float MusicCrossFadeTime = 2f;

    [Header("Creature")]
    public SoundEffectSetting Heartbeat;

    /// <summary>
    /// A prefab of a component, not a sound setting like the other fields.
    /// </summary>
    [Header("Occupants")]
    public OccupantSoundEffect OccupantSoundEffectPrefab;

    /// <summary>
    /// AudioSystem plays nothing for a setting left null or without clips, so an unassigned field
    /// here is silent rather than an error.
    /// </summary>
    [Header("UI")]
    public SoundEffectSetting DefaultButtonSound;
    public SoundEffectSetting DefaultDecision;
    public SoundEffectSetting DefaultNotificationNormal;
    public SoundEffectSetting DefaultNotificationWarning;
    public SoundEffectSetting ResearchPopUpSound;
    public SoundEffectSetting BuildingMenuOpenSound;
    public SoundEffectSetting BuildingMenuCloseSound;

    [Header("Tools")]
    public SoundEffectSetting BuildingPlacementSound;
    public SoundEffectSetting BuildingDeconstructionSound;
    public SoundEffectSetting BuildingUndeconstructionSound;
    public SoundEffectSetting PlaceRoadSound;
    public SoundEffectSetting PlacePlotSound;
    public SoundEffectSetting RemovePlotSound;
    public SoundEffectSetting EnableBuildingSound;
    public SoundEffectSetting DisableBuildingSound;
    public SoundEffectSetting RepairBuildingSound;
    public SoundEffectSetting DontRepairBuildingSound;
    public SoundEffectSetting HarvestSelectSound;
    public SoundEffectSetting HarvestUnselectSound;
    public SoundEffectSetting CancelSound;
    public SoundEffectSetting CancelledToolSound;
    public SoundEffectSetting PriorityNoneSound;
    public SoundEffectSetting PriorityHighSound;
    public SoundEffectSetting PriorityHigherSound;
    public SoundEffectSetting PriorityHighestSound;

    [Header("Camera")]
    public SoundEffectSetting ZoomInShort;
    public SoundEffectSetting ZoomInLong;
    public SoundEffectSetting ZoomOutShort;
    public SoundEffectSetting ZoomOutLong;
}
