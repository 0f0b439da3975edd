using System;
using UnityEngine;

/// <summary>
/// One sprite of an occupant, drawn at Offset while Condition holds.
/// </summary>
[Serializable]
public class SpritePlacement
{
    public SpriteSettings Sprite;
    public Vector3 Offset;
    public SpriteConditionSetting Condition;
}
