/*
 * Stores the starting values for the game's options, grouped by the settings tabs named in its
 * comments, plus a few remembered UI states and a map option; it has no logic.
 */
using Assets.Scripts.UI.Components.SettingsDisplay;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "DefaultSettings", menuName = "DefaultSettings")]
public class DefaultSettings : ScriptableObject
{
    //Video Tab
    public FullScreenMode ScreenMode;
    public int TargetFPS;
    /// <summary>
    /// These initializers only set values on a newly created asset; values saved in the asset take
    /// precedence.
    /// </summary>
    public bool Shadows = true;
    public EAntiAliasingMode AntiAliasingMode = EAntiAliasingMode.Normal;

    //General Tab
    public float ScrollSensitivity;
    public float MovementSensitivity;
    public bool EdgeScrollEnabled;
    public EScrollDirection ScrollDirection;
    public EAutosaveInterval AutosaveInterval;
    public InputDeviceType InputDevice;
    public bool VSync;
    public ETextureQuality TextureQuality;

    //Sound Tab
    public float MasterVolume;
    public float MusicVolume;
    public float EnvironmentVolume;
    public float SfxVolume;
    public float UIVolume;

    //UI Tab
    public float UIScale;
    public float MinimumDefaultFontSize;
    public float MaximumDefaultFontSize;

    #region UI States
    public bool BuidlingMenuPinned;
    public bool FilterOnlyFullyGrownPlantsEnabled;
    #endregion

    //Map settings
    public bool TutorialIsDefault;
}
