using System.Collections.Generic;
using Assets.Scripts.UI.Components.WorldMap;
using Lean.Pool;
using UnityEngine;

/// <summary>
/// What the world map shows of the route: the creature's model where it is, and one model for
/// each point of the current path (a scavenging location, a section's biome event, both with a
/// name label; the next point is the crossroad). In the map view a click selects the nearest
/// selectable model under the mouse (within its SelectionRadius, as a share of the screen height),
/// a click on nothing clears the selection; the location panel shows the selection.
/// </summary>
public static class WorldMapView
{
    private static readonly Dictionary<WorldMapModel, WorldMapModelUI> _labels = new Dictionary<WorldMapModel, WorldMapModelUI>();

    public static void Update(World world)
    {
        WorldMap map = world.WorldMap;
        WorldMapSettings settings = Game.Settings.WorldMapSettings;
        Transform root = Game.SceneReferences.WorldMapRoot;

        if (map.PlayerModel == null)
        {
            map.PlayerModel = settings.PlayerModel.Instantiate(root);
        }
        map.PlayerModel.transform.position = map.PlayerPosition;

        // Labels of an earlier world's models (gone with its scene) are dropped.
        foreach (WorldMapModel gone in new List<WorldMapModel>(_labels.Keys))
        {
            if (gone == null)
            {
                _labels.Remove(gone);
            }
        }

        List<MapTile> path = map.CurrentPath ?? new List<MapTile>();
        // Models of points that left the path (the route window moved on) go back to the pool.
        for (int i = map.VisibleModels.Count - 1; i >= 0; i--)
        {
            WorldMapModel model = map.VisibleModels[i];
            if (model != null && path.Contains(model.Tile))
            {
                continue;
            }
            map.VisibleModels.RemoveAt(i);
            if (model == null)
            {
                continue;
            }
            if (map.SelectedObject == model)
            {
                map.SelectedObject = null;
            }
            if (_labels.TryGetValue(model, out WorldMapModelUI label))
            {
                _labels.Remove(model);
                Object.Destroy(label.gameObject);
            }
            LeanPool.Despawn(model);
        }

        foreach (MapTile tile in path)
        {
            // A party that came back (or whose building is gone) ends the location's mission.
            if (tile.MissionStarted && FieldOccupantSystem.GetScavengingProgress(world, tile.ScavengingBuilding) < 0f)
            {
                tile.MissionStarted = false;
            }
            if (tile.Model == null || !map.VisibleModels.Contains(tile.Model))
            {
                tile.Model = CreateModel(tile, tile == map.NextWaypoint, settings, root);
                map.VisibleModels.Add(tile.Model);
            }
        }

        // The labels float over the map, so they show only while the world map camera renders.
        bool onMap = Game.SceneReferences.WorldMapCamera.isActiveAndEnabled;
        foreach (WorldMapModelUI label in _labels.Values)
        {
            label.gameObject.SetActive(onMap);
            label.UpdateUi(world);
        }

        if (world.CameraMovement.CameraMode == CameraMode.Overview && !world.Input.IsOverUI
            && UISystem.GetButton(InputAction.ActionPrimary).ReleasedThisFrame())
        {
            map.SelectedObject = PickModel(map, Game.SceneReferences.WorldMapCamera, UISystem.GetMousePosition());
        }
    }

    /// <summary>
    /// The next point of the route is the crossroad where the way on is chosen; the models are made
    /// again whenever the route moves on, so this follows the creature.
    /// </summary>
    private static WorldMapModel CreateModel(MapTile tile, bool crossroad, WorldMapSettings settings, Transform root)
    {
        WorldMapLocationSetting location = tile.HasMission ? Game.Settings.ScavengingMissions[tile.MissionId].Location : null;
        WorldMapModelSetting setting = location != null ? location.Model : settings.WaypointModel;
        WorldMapModel model = setting.Instantiate(root);
        model.Init(setting, crossroad);
        model.LocationSetting = location;
        model.EventSetting = tile.Section != null ? tile.Section.Event : null;
        model.Tile = tile;
        model.transform.position = tile.Position;

        if (model.LocationSetting != null || model.EventSetting != null)
        {
            WorldMapModelUI label = Object.Instantiate(settings.LocationUiPrefab, root);
            label.Init(model);
            _labels[model] = label;
        }
        return model;
    }

    private static WorldMapModel PickModel(WorldMap map, Camera camera, Vector2 mouse)
    {
        WorldMapModel best = null;
        float bestDistance = float.MaxValue;
        foreach (WorldMapModel model in map.VisibleModels)
        {
            if (model == null || !model.Setting.Selectable)
            {
                continue;
            }
            Vector3 point = camera.WorldToScreenPoint(model.transform.position);
            float distance = Vector2.Distance(mouse, new Vector2(point.x, point.y));
            if (point.z > 0f && distance <= model.Setting.SelectionRadius * Screen.height && distance < bestDistance)
            {
                best = model;
                bestDistance = distance;
            }
        }
        return best;
    }
}
