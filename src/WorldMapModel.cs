using Assets.Scripts.UI.Components.WorldMap;
using UnityEngine;

/// <summary>
/// An object on the world map (the creature, a waypoint, a location or an event marker). What it
/// stands for decides what the location panel shows for it.
/// </summary>
public class WorldMapModel : MonoBehaviour
{
    public WorldMapModelSetting Setting { get; private set; }
    public bool IsWaypoint { get; private set; }

    [System.NonSerialized] public WorldMapLocationSetting LocationSetting;
    [System.NonSerialized] public BiomeEventSetting EventSetting;
    [System.NonSerialized] public MapTile Tile;
    [System.NonSerialized] public WorldMapModelUI Ui;

    public void Init(WorldMapModelSetting setting, bool isWaypoint)
    {
        Setting = setting;
        IsWaypoint = isWaypoint;
        LocationSetting = null;
        EventSetting = null;
        Tile = null;
        transform.localRotation = Quaternion.Euler(setting.RotationOffset);
    }
}
