using System;
using System.Collections.Generic;

/// <summary>
/// An event that shakes the creature. With UseCustomSetting the quake spreads as Setting says,
/// otherwise as the environment's default for QuakeType.
/// </summary>
[Serializable]
public struct EarthQuakeEffect
{
    public bool Enabled;
    public float Delay;
    public AnimalQuakeType QuakeType;
    public bool UseCustomSetting;
    public EarthquakeSetting Setting;
    public bool Force;
    public bool PlayAnimation;
}

/// <summary>
/// Knowledge (research points) an event gives or takes.
/// </summary>
[Serializable]
public struct ChangeKnowledge
{
    public bool Enabled;
    public RangeInt KnowledgeAmount;
}

/// <summary>
/// Status effects an event starts.
/// </summary>
[Serializable]
public struct ApplyStatusEffects
{
    public bool Enabled;
    public List<ApplyStatusEffectSetting> Effects;
}

[Serializable]
public struct ApplyStatusEffectSetting
{
    public StatusEffectSetting StatusEffect;
}
