using System;

/// <summary>
/// Base of the ways a creature mission reaches the creature in the world (food throw, doctor
/// balloon).
/// </summary>
[Serializable]
public abstract class AnimalWorldInteractionSetting
{
}
