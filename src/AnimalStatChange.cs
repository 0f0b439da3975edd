using System;

/// <summary>
/// A steady change of one creature stat while a status effect lasts.
/// </summary>
[Serializable]
public class AnimalStatChange
{
    public AnimalStatSetting Status;
    public float ChangePerSecond;
}

/// <summary>
/// Scales how strongly changes of one creature stat apply while a status effect lasts.
/// </summary>
[Serializable]
public class AnimalStatEfficiencyChange
{
    public AnimalStatSetting Status;
    public float EfficiencyMultiplier = 1f;
}

/// <summary>
/// The creature stat changes an event applies once.
/// </summary>
[Serializable]
public struct AnimalStatChanges
{
    public bool Enabled;
    public AnimalStatChangeSetting[] Changes;
}
