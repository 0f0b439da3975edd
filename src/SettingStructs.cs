/*
 * Plain data structs for settings: spawning, sprites, music overrides, particles, plant harvest
 * follow-ups, notifications, popups, start occupants and resources, events and variant mappings.
 * All of them except OccupantSprite are Serializable, so Unity can store them in inspector fields.
 * Several pair an Enabled flag with their payload. None of them holds logic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct OccupantSpawnSetting
{
    public bool PreSpawnEffect;
    public GameObject EffectPrefab;
    public float EffectDuration;
    /// <summary>
    /// Unity's RangeInt stores a start and a length, with end = start + length, so start 2 and
    /// length 3 give an end of 5.
    /// </summary>
    public RangeInt Count;
    public Range SpawnDelay;
    public AnimalRegionType Region;
    public OccupantSettings Occupant;
}

/// <summary>
/// Without [Serializable], Unity's serializer skips fields of this type, unlike the other structs
/// here.
/// </summary>
public struct OccupantSprite
{
    public Vector4 UVRect;
    public Vector3 Scale;
    public Vector3 Pivot;
    public Vector3 FlippedPivot;
    public Vector3 Offset;
    public SpriteCondition Condition;
    public SpriteCondition ConditionMask;
    /// <summary>
    /// Frame count, frame rate and texture index are bytes, so each is capped at 255.
    /// </summary>
    public byte FrameCount;
    public byte FramesPerSecond;
    public byte TextureIndex;
    public bool Flat;
    public float FlatYOffset;
    public bool IgnoreScale;
    public bool Selectable;
    public bool HoverOutline;
    public bool IsRoadTileSet;
    public bool IsForSelectionOnly;
    public bool LastSprite;
    public bool UseWorkerShader;
}

[Serializable]
public struct OverrideEnvironmentMusic
{
    public bool Enabled;
    public MusicSetting EnvironmentLoop;
}

[Serializable]
public struct OverrideMusic
{
    public bool Enabled;
    public MusicSetting MusicLoop;
}

[Serializable]
public struct ParticleEffectSetting
{
    public Vector3 Offset;
    public ParticleSystem System;
}

[Serializable]
public struct PlantCollectableNextOccupantSettings
{
    public bool HasEmployerCondition;
    [Tooltip("Will only spawn occupants if harvesting worker is employed at one of these buildings. Leave this empty for contract workers.")]
    public OccupantSettings[] Employers;
    public OccupantSettings Occupant;
}

[Serializable]
public struct PlantConditionSetting
{
    public Color Color;
    public float GrowthMultiplier;
    public float DecompositionMultiplier;
}

[Serializable]
public struct RemoveStatusEffects
{
    public bool Enabled;
    public List<ApplyStatusEffectSetting> Effects;
}

[Serializable]
public struct ShowNotification
{
    public float Delay;
    public bool Enabled;
    public NotificationSetting Notification;
}

[Serializable]
public struct ShowPopup
{
    public float Delay;
    public bool Enabled;
    public EPopupType PopupType;
    public bool ChangeCameraMovement;
    public float MovementDelay;
    public CameraMode CameraTarget;
    public OccupantSettings MoveToOccupant;
}

[Serializable]
public struct SpawnGameObjectsInBiome
{
    public bool Enabled;
    public bool HideBiomeObjects;
    public GameObjectSpawnSettings[] SpawnSettings;
}

[Serializable]
public struct SpriteSet
{
    public Vector3 Offset;
    public SpriteSettings SpriteSettings;
}

[Serializable]
public struct StartOccupant
{
    public GridPosition Position;
    public OccupantSettings Occupant;
}

[Serializable]
public struct StartResource
{
    public GridPosition Position;
    public ResourceSetting Resource;
    public int Amount;
}

[Serializable]
public struct TriggerEvents
{
    public bool Enabled;
    public List<GlobalEventSetting> Events;
}

[Serializable]
public struct VariantMapping
{
    /// <summary>
    /// Variants are ushort, from 0 to 65535, and one source variant can map to several target
    /// variants.
    /// </summary>
    public ushort SourceVariant;
    public ushort[] TargetVariants;
}
