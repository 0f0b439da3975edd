/*
 * Settings asset gathering icon sprites and offsets: marker sprites, per-type speech bubble
 * settings for workers, error flags and icon sets, animal movement state icons and stat range
 * icons.
 */
using UnityEngine;
using Utilities;

[System.Serializable]
public class IconSettings : ScriptableObject
{
    public SpriteData MarkedForCollectionIcon;
    public SpriteData Rect;
    public SpriteData ResearchQuestionMark;

    [Header("Worker Speechbubbles")]
    [EnumArray(typeof(ESpeechBubbleType))]
    public SpeechBubbleSetting[] BubbleIcons;
    public Vector3 SpeechBubbleBackgroundOffset;
    public Vector3 SpeechBubbleIconOffset;
    public AnimationCurve SpeechBubbleScaleOverZoom;

    [Header("ErrorMessages")]
    [EnumArray(typeof(ErrorType))]
    public SpriteData[] ErrorFlags;


    [EnumArray(typeof(ErrorMessage))]
    public ErrorIconSet[] ErrorIcons;

    public Vector3 IconOffset;

    [Header("MovementStates")]
    [EnumArray(typeof(AnimalMovementState))]
    public SpriteData[] MovementStateIcons;

    public AnimalStatRangeColorAndIconSetting[] AnimalStateRangeIcons;
}

/// <summary>
/// Look and sound of one speech bubble type: icon and background sprites with their tints and a
/// sound, plus AlwaysShow, ShowDuration and ShowInterval for timing.
/// </summary>
[System.Serializable]
public class SpeechBubbleSetting
{
    public SpriteData Icon;
    public SpriteData Background;
    public Color BackgroundColor;
    public Color ForegroundColor;
    public SoundEffectSetting SoundFX;

    public bool AlwaysShow;
    public float ShowDuration;
    public RangeInt ShowInterval;
}
