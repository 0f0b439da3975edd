/*
 * Serialized data describing one ring menu: the interaction mode it belongs to, and for each
 * sector its icon, description, camera view and input action.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class RingMenuSetting : ScriptableObjectGUID
{
    public InteractionMode Mode;
    public List<RingMenuSectorSetting> RingMenuSectors;
}

[System.Serializable]
public class RingMenuSectorSetting
{
    public ERingMenuSector Sector;
    public bool AllViews = true;
    public CameraMode Mode;
    public Sprite Image;
    public TranslationTerm Description;
    [Rewired.ActionIdProperty(typeof(GameActions.Action))]
    public int Action = -1;
}
