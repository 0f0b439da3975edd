// Stand-in for Rewired's Rewired.Player: actions read through the player's controllers and its enabled maps.
using System.Collections.Generic;
using System.Linq;
using Rewired.Data;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        public int id { get; }
        public string name { get; }
        public bool isPlaying { get; set; } = true;
        public ControllerHelper controllers { get; }

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
            foreach (ControllerType t in new[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick })
                controllers.maps.LoadDefaultMaps(t);
        }

        IEnumerable<(ActionElementMap map, Controller controller)> Bindings(int actionId)
        {
            foreach (var map in controllers.maps.all)
            {
                if (!map.enabled) continue;
                foreach (var c in controllers.assigned)
                {
                    if (c.type != map.controllerType) continue;
                    foreach (var e in map.elementMaps)
                        if (e.actionId == actionId) yield return (e, c);
                }
            }
        }

        float Value(int actionId, bool previous)
        {
            if (!isPlaying) return 0f;
            float best = 0f;
            foreach (var (map, c) in Bindings(actionId))
            {
                float v = map.Contribution(c, previous);
                if (Mathf.Abs(v) > Mathf.Abs(best)) best = v;
            }
            return best;
        }

        public bool GetButton(int actionId) => Value(actionId, false) != 0f;
        public bool GetButtonDown(int actionId) => Value(actionId, false) != 0f && Value(actionId, true) == 0f;
        public bool GetButtonUp(int actionId) => Value(actionId, false) == 0f && Value(actionId, true) != 0f;

        public float GetAxis(int actionId)
        {
            float v = Value(actionId, false);
            bool mouseAxis = Bindings(actionId).Any(b => b.controller.type == ControllerType.Mouse && b.controller.IsAxisElement(b.map.elementIdentifierId) && b.map.Contribution(b.controller, false) == v && v != 0f);
            return mouseAxis ? v : Mathf.Clamp(v, -1f, 1f);
        }

        public Vector2 GetAxis2D(int xAxisActionId, int yAxisActionId) => new Vector2(GetAxis(xAxisActionId), GetAxis(yAxisActionId));

        public PlayerSaveData GetSaveData(bool userAssignableMapsOnly)
        {
            // Only keyboard maps go into the save data here, while Rewired's PlayerSaveData also
            // carries mouse and joystick map data. Maps of any other type are filtered by category
            // and then dropped.
            var maps = controllers.maps.all.Where(m => !userAssignableMapsOnly || (ReInput.mapping.GetMapCategory(m.categoryId)?.userAssignable ?? true));
            return new PlayerSaveData
            {
                keyboardMapSaveData = maps.OfType<KeyboardMap>().Select(m => new KeyboardMapSaveData { map = m }).ToArray()
            };
        }

        public class ControllerHelper
        {
            readonly Player _player;
            internal readonly List<Controller> assigned = new List<Controller>();
            public MapHelper maps { get; }

            internal ControllerHelper(Player player)
            {
                _player = player;
                maps = new MapHelper();
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null || assigned.Contains(controller)) return;
                if (removeFromOtherPlayers)
                    foreach (var p in ReInput.players.AllPlayers) if (p != _player) p.controllers.RemoveController(controller);
                assigned.Add(controller);
            }

            public bool RemoveController(Controller controller) => assigned.Remove(controller);
            public void ClearAllControllers() => assigned.Clear();
            public bool ContainsController(Controller controller) => assigned.Contains(controller);

            public bool hasKeyboard => assigned.Any(c => c.type == ControllerType.Keyboard);
            public bool hasMouse => assigned.Any(c => c.type == ControllerType.Mouse);
            public int joystickCount => assigned.Count(c => c.type == ControllerType.Joystick);
            public IList<Joystick> Joysticks => assigned.OfType<Joystick>().ToList();
            public Keyboard Keyboard => ReInput.controllers.Keyboard;
            public Mouse Mouse => ReInput.controllers.Mouse;

            public Controller GetLastActiveController()
            {
                // This gives null whenever the controller used last overall is not assigned to
                // this player. Rewired instead gives the last of this player's own controllers
                // that produced input.
                var c = ReInput.controllers.GetLastActiveController();
                return c != null && assigned.Contains(c) ? c : null;
            }
        }

        public class MapHelper
        {
            internal readonly List<ControllerMap> all = new List<ControllerMap>();

            public void SetMapsEnabled(bool state, int categoryId)
            {
                foreach (var m in all) if (m.categoryId == categoryId) m.enabled = state;
            }

            public void SetAllMapsEnabled(bool state)
            {
                foreach (var m in all) m.enabled = state;
            }

            public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId) => all.Where(m => m.categoryId == categoryId).ToList();
            public IEnumerable<ControllerMap> GetAllMapsInCategory(int categoryId, ControllerType controllerType) => all.Where(m => m.categoryId == categoryId && m.controllerType == controllerType).ToList();

            IEnumerable<ActionElementMap> WithAction(ControllerType type, int actionId, bool skipDisabledMaps)
                => all.Where(m => m.controllerType == type && (!skipDisabledMaps || m.enabled)).SelectMany(m => m.elementMaps).Where(e => e.actionId == actionId);

            public int GetElementMapsWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
            {
                results.Clear();
                results.AddRange(WithAction(controllerType, actionId, skipDisabledMaps));
                return results.Count;
            }

            public int GetElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
            {
                results.Clear();
                if (controller != null) results.AddRange(WithAction(controller.type, actionId, skipDisabledMaps));
                return results.Count;
            }

            public ActionElementMap GetFirstElementMapWithAction(ControllerType controllerType, int actionId, bool skipDisabledMaps)
                => WithAction(controllerType, actionId, skipDisabledMaps).FirstOrDefault();

            public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                => controller == null ? null : GetFirstElementMapWithAction(controller.type, actionId, skipDisabledMaps);

            public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId, bool skipDisabledMaps = false)
                => all.Where(m => !skipDisabledMaps || m.enabled).SelectMany(m => m.elementMaps).Where(e => e.actionId == actionId);

            /// <summary>Puts a map in place of the one with the same type, category and layout.</summary>
            internal void Put(ControllerMap map)
            {
                all.RemoveAll(m => m.controllerType == map.controllerType && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
                all.Add(map);
            }

            public void ClearMaps(ControllerType controllerType, bool userAssignableOnly)
            {
                all.RemoveAll(m => m.controllerType == controllerType && (!userAssignableOnly || (ReInput.mapping.GetMapCategory(m.categoryId)?.userAssignable ?? true)));
            }

            public void AddMapFromJson(ControllerType controllerType, int controllerId, string json)
            {
                if (string.IsNullOrWhiteSpace(json)) return;
                Put(ControllerMap.FromJson(controllerType, controllerId, json));
            }

            /// <summary>Replaces the maps of this controller type with the defaults from the input data.</summary>
            public void LoadDefaultMaps(ControllerType controllerType)
            {
                var enabled = all.Where(m => m.controllerType == controllerType).ToDictionary(m => (m.categoryId, m.layoutId), m => m.enabled);
                all.RemoveAll(m => m.controllerType == controllerType);
                foreach (var map in ReInput.DefaultMaps(controllerType))
                {
                    if (enabled.TryGetValue((map.categoryId, map.layoutId), out bool e)) map.enabled = e;
                    all.Add(map);
                }
            }
        }
    }

    public class KeyboardMapSaveData
    {
        public KeyboardMap map;
    }

    public class PlayerSaveData
    {
        public KeyboardMapSaveData[] keyboardMapSaveData;
    }
}
