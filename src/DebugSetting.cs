/*
 * Holds developer debug toggles as a ScriptableObject asset. Each option is a serializable struct
 * with an Enabled flag, so it can be set in the Inspector. PositionGizmo also carries the color,
 * sprite, scale and offset for a position marker.
 */
using System;
using UnityEngine;

public class DebugSetting : ScriptableObject
{
    [Serializable]
    public struct UpdateSprites
    {
        public bool Enabled;

    }
    
    [Serializable]
    public struct ShowWorldMapNodes
    {
        public bool Enabled;
    }

    [Serializable]
    public struct PositionGizmo
    {
        public bool Enabled;
        public Color Color;
        public SpriteData Sprite;
        public float Scale;
        public Vector3 Offset;
    }

    [Serializable]
    public struct DeviceInputRestriction
    {
        public bool Enabled;
    }

    public UpdateSprites LiveUpdateSprites;
    public ShowWorldMapNodes DrawWorldMapNodes;
    /// <summary>
    /// Three occupant markers share the PositionGizmo struct, so each can be switched and styled
    /// independently.
    /// </summary>
    public PositionGizmo OccupantCenter;
    public PositionGizmo OccupantDoor;
    public PositionGizmo OccupantConstructionPositions;

    public PositionGizmo WorkerCenter;
    public PositionGizmo WorkerAnimationOffset;

    /// <summary>
    /// One DeviceInputRestriction per input device, each toggled separately.
    /// </summary>
    public DeviceInputRestriction KeyBoardRestricted;
    public DeviceInputRestriction GamepadRestricted;
}
