/*
 * Describes worker animations. Each animation type maps to an Animation holding timing and
 * direction-based variants, and each variant holds weighted frame variants of sprites and effects.
 * A WorkerAnimation can name a fallback asset. The Validate methods return false with a message
 * when a required array is empty.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;

[System.Serializable]
public struct FrameVariant
{
    public int Weight;
    public SpriteData[] Frames;
    public WorkerEffect[] Effects;

    public bool Validate(SpriteData[] frames, ref string message)
    {
        // The message is written on every call, so it only carries meaning when the result is
        // false.
        message = "Frames Required";
        return Frames != null && Frames.Length > 0;
    }
}

[System.Serializable]
public struct AnimationVariant
{
    public float Direction;
    public bool DisableMirror;
    public FrameVariant[] FrameVariants;

    public bool Validate(FrameVariant[] frames, ref string message)
    {
        message = "FrameVariants Required";
        return FrameVariants != null && FrameVariants.Length > 0;
    }
}

[System.Serializable]
public struct Animation
{
        public bool Overwrite;

        public float FrameDuration;
        public bool SyncWithWorldTime;
        public float TargetOffset;

        public AnimationVariant[] Variants;

        public bool Validate(AnimationVariant[] variants, ref string message)
        {
            // Variants are required only when Overwrite is set.
            if (Overwrite)
            {
                if (variants == null || variants.Length == 0)
                {
                    message = "Required";
                    return false;
                }
            }

            return true;
        }
}

public class WorkerAnimation : ScriptableObjectGUID
{
    public WorkerAnimation Fallback;

    [EnumArray(typeof(AnimationType))]
    public Animation[] Animations;
}
