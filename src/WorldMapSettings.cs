/*
 * Groups the world map's tuning assets and values for rendering, loading and interaction:
 * materials, marker and UI prefabs, layers, the camera offset, the player and waypoint model
 * settings, and selection weighting.
 */
using Assets.Scripts.UI.Components.WorldMap;
using UnityEngine;

public class WorldMapSettings : ScriptableObject
{
    /* RENDERING */

    public float ShadowDistance;
    public Color AmbientColor;

    public Material TerrainMaterial;

    public Material PathMaterial;
    public Material PathHighlightMaterial;
    public Material PathEventHighlightMaterial;

    public Material PathEventMaterial;
    public Color PathEventHighlightInsideEventColor;
    public Color PathEventHighlightOutsideEventColor;

    public float PathWidth;

    public GameObject WorldmapQuadPrefab;
    public GameObject HoverMarkerPrefab;
    public GameObject SelectionMarkerPrefab;

    public WorldMapModelUI LocationUiPrefab;
    public Vector3 LocationUiOffset;
    public Vector3 LocationUiScale;
    public InterpolationCurve MissionTimeDistanceFactor;

    /// <summary>
    /// Assigned to the root of each model spawned through WorldMapModelSetting.Instantiate.
    /// </summary>
    public int RenderLayer;
    public int HiddenWorldmapLayer;

    /* LOADING */

    public float PointDistance;
    public Vector3 CameraOffset;

    /* INTERACTIONS */
    public WorldMapModelSetting PlayerModel;
    public WorldMapModelSetting WaypointModel;
    public float ViewRadius;
    public float SelectionAngle;
    public float AnglePrio;
    public float LenghtPrio;

    public InterpolationCurve StickTiltHorizontal;

    /// <summary>
    /// A serialized default of 200 applies unless an asset sets another value.
    /// </summary>
    public float DefaultMissionDuration = 200;
}
