using System;

/// <summary>
/// Custom sprite condition flags (8 bits of SpriteCondition).
/// </summary>
[Flags]
public enum ECustomCondition : byte
{
    None = 0,
    HornBlow = 1,
    CatapultThrow = 2,
    MissionInProgress = 4
}
