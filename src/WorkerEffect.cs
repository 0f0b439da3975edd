using System;

/// <summary>
/// A sound played with a frame of a worker animation, such as a step.
/// </summary>
[Serializable]
public class WorkerEffect
{
    public SoundEffectSetting SoundEffect;
}
