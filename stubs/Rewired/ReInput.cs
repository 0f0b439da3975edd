// Stand-in for Rewired's Rewired.ReInput (players, controllers, mapping, connection events) plus the host's gamepad hooks.
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.Controllers.Joystick;
using Rewired.Data;
using UnityEngine;

namespace Rewired.Components
{
    /// <summary>Rewired's per-frame update, run at the end of each engine frame.</summary>
    public static class InputManagerUpdater
    {
        static bool _subscribed;
        internal static event Action Tick;

        internal static void Ensure()
        {
            if (_subscribed) return;
            _subscribed = true;
            EngineHost.OnFrame += () => Tick?.Invoke();
        }
    }
}

namespace Rewired
{
    public static class ReInput
    {
        static bool _initialized;
        static UserData _data;
        static PlayerHelper _players;
        static ControllerHelper _controllers;
        static MappingHelper _mapping;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        static void Initialize()
        {
            if (_initialized) return;
            _initialized = true;
            _data = UserData.Load();
            _mapping = new MappingHelper(_data ?? new UserData());
            _controllers = new ControllerHelper();
            _players = new PlayerHelper();
            if (_data == null) return;
            var player = _players.GetPlayer(0);
            player.controllers.AddController(_controllers.Keyboard, false);
            player.controllers.AddController(_controllers.Mouse, false);
            Components.InputManagerUpdater.Ensure();
            Components.InputManagerUpdater.Tick += _controllers.EndFrame;
        }

        public static bool isReady { get { Initialize(); return _data != null; } }
        public static PlayerHelper players { get { Initialize(); return _players; } }
        public static ControllerHelper controllers { get { Initialize(); return _controllers; } }
        public static MappingHelper mapping { get { Initialize(); return _mapping; } }

        // ---- host side: the player program's gamepad ----

        /// <summary>Host: plugs in a gamepad; raises ControllerConnectedEvent.</summary>
        public static Joystick ConnectJoystick(string name = "Gamepad")
        {
            Initialize();
            int id = _controllers.joysticks.Count == 0 ? 0 : _controllers.joysticks.Max(j => j.id) + 1;
            var joystick = new Joystick(id, name);
            // A newly connected gamepad is not assigned to any player here, so player 0 reads
            // nothing from it until game code calls AddController. Rewired, with its auto-assign
            // joystick setting on, hands a new joystick to a player by itself.
            _controllers.joysticks.Add(joystick);
            Raise(ControllerConnectedEvent, new ControllerStatusChangedEventArgs(name, id, ControllerType.Joystick));
            return joystick;
        }

        /// <summary>Host: unplugs the last connected gamepad; raises ControllerDisconnectedEvent. False when none is connected.</summary>
        public static bool DisconnectJoystick()
        {
            Initialize();
            var joystick = _controllers.joysticks.LastOrDefault();
            if (joystick == null) return false;
            _controllers.joysticks.Remove(joystick);
            foreach (var p in _players.AllPlayers) p.controllers.RemoveController(joystick);
            if (_controllers.lastActive == joystick) _controllers.lastActive = null;
            Raise(ControllerDisconnectedEvent, new ControllerStatusChangedEventArgs(joystick.name, joystick.id, ControllerType.Joystick));
            return true;
        }

        /// <summary>Game code's exceptions in the handlers are logged, as in the engine's loop, and don't reach the host.</summary>
        static void Raise(Action<ControllerStatusChangedEventArgs> handlers, ControllerStatusChangedEventArgs args)
        {
            if (handlers == null) return;
            foreach (Action<ControllerStatusChangedEventArgs> h in handlers.GetInvocationList())
            {
                try { h(args); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Host: presses or releases a gamepad button ("A", "Start", "D-Pad Up", "Left Shoulder"...). False if no gamepad or no such button.</summary>
        public static bool JoystickButton(string element, bool down) => JoystickAxis(element, down ? 1f : 0f);

        /// <summary>Host: sets a gamepad element's value (sticks and triggers -1..1, buttons 0 or 1).</summary>
        public static bool JoystickAxis(string element, float value)
        {
            Initialize();
            var joystick = _controllers.joysticks.LastOrDefault();
            int id = GamepadLayout.Find(element);
            if (joystick == null || id < 0) return false;
            joystick.Set(id, Mathf.Clamp(value, -1f, 1f));
            return true;
        }

        internal static string ElementName(ControllerType type, int elementId)
        {
            switch (type)
            {
                case ControllerType.Keyboard: return elementId > 0 ? Utils.KeyNames.Of((KeyCode)elementId) : string.Empty;
                case ControllerType.Mouse: return controllers.Mouse.GetElementIdentifierById(elementId)?.name ?? string.Empty;
                default: return elementId >= 0 && elementId < GamepadLayout.Names.Length ? GamepadLayout.Names[elementId] : string.Empty;
            }
        }

        static int ElementId(ControllerType type, UserData.Element e)
        {
            switch (type)
            {
                case ControllerType.Keyboard: return string.IsNullOrEmpty(e.key) ? 0 : (int)Enum.Parse<KeyCode>(e.key);
                case ControllerType.Mouse: return controllers.Mouse.ElementIdentifiers.First(i => i.name == e.element).id;
                default: return GamepadLayout.Find(e.element);
            }
        }

        internal static IEnumerable<ControllerMap> DefaultMaps(ControllerType type)
        {
            if (_data == null) yield break;
            var maps = type == ControllerType.Keyboard ? _data.KeyboardMaps : type == ControllerType.Mouse ? _data.MouseMaps : _data.JoystickMaps;
            Controller probe = type == ControllerType.Keyboard ? _controllers.Keyboard : type == ControllerType.Mouse ? _controllers.Mouse : (Controller)new Joystick(-1, "");
            foreach (var m in maps)
            {
                var map = ControllerMap.Create(type, m.categoryId, m.layoutId, 0);
                foreach (var e in m.elements)
                {
                    int id = ElementId(type, e);
                    var elementType = type != ControllerType.Keyboard && probe.IsAxisElement(id) ? ControllerElementType.Axis : ControllerElementType.Button;
                    map.Add(e.action, id, elementType, e.pole, e.axisRange);
                }
                yield return map;
            }
        }

        public class PlayerHelper
        {
            readonly List<Player> _all = new List<Player>();
            public const int SystemPlayerId = 9999999;

            internal PlayerHelper()
            {
                _all.Add(new Player(0, "Player"));
                _all.Add(new Player(SystemPlayerId, "System"));
            }

            public IList<Player> Players => _all.Where(p => p.id != SystemPlayerId).ToList();
            public IList<Player> AllPlayers => _all;
            public Player GetPlayer(int playerId) => _all.FirstOrDefault(p => p.id == playerId);
        }

        public class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            internal Controller lastActive;

            public Keyboard Keyboard { get; } = new Keyboard();
            public Mouse Mouse { get; } = new Mouse();
            public IList<Joystick> Joysticks => joysticks.ToList();
            public int joystickCount => joysticks.Count;
            public IEnumerable<Controller> Controllers => new Controller[] { Keyboard, Mouse }.Concat(joysticks).ToList();

            public bool GetAnyButton() => Controllers.Any(c => c.GetAnyButton());
            public Controller GetLastActiveController()
            {
                UpdateLastActive();
                return lastActive;
            }

            internal void UpdateLastActive()
            {
                if (Keyboard.GetAnyButton()) lastActive = Keyboard;
                else if (Mouse.GetAnyButton() || Mouse.screenPosition != Mouse.screenPositionPrev || Mouse.Value(2) != 0f) lastActive = Mouse;
                foreach (var j in joysticks)
                    if (j.GetAnyButton() || j.Axes.Any(a => Mathf.Abs(j.Value(a.elementIdentifier.id)) > 0.5f)) lastActive = j;
            }

            internal void EndFrame()
            {
                UpdateLastActive();
                Mouse.screenPositionPrev = Mouse.screenPosition;
                foreach (var j in joysticks) j.EndFrame();
            }
        }

        public class MappingHelper
        {
            readonly List<InputAction> _actions;
            readonly List<InputMapCategory> _mapCategories;
            readonly List<InputCategory> _actionCategories;

            internal MappingHelper(UserData data)
            {
                // Every action category is marked user-assignable here, whatever the data says.
                // Rewired reads this flag from each category's own settings.
                _actionCategories = data.ActionCategories.Select((n, i) => new InputCategory { id = i, name = n, userAssignable = true }).ToList();
                _mapCategories = data.MapCategories.Select(c => new InputMapCategory { id = c.id, name = c.name, userAssignable = c.userAssignable, checkConflicts = c.checkConflicts }).ToList();
                _actions = data.Actions.Select(a => new InputAction
                {
                    id = a.id,
                    name = a.name,
                    descriptiveName = a.descriptiveName ?? a.name,
                    type = a.type,
                    categoryId = _actionCategories.FirstOrDefault(c => c.name == a.category)?.id ?? 0,
                    userAssignable = a.userAssignable,
                    positiveDescriptiveName = a.positiveDescriptiveName,
                    negativeDescriptiveName = a.negativeDescriptiveName
                }).ToList();
            }

            public IEnumerable<InputAction> Actions => _actions;
            public IEnumerable<InputMapCategory> MapCategories => _mapCategories;

            public IEnumerable<InputAction> ActionsInCategory(string categoryName)
            {
                var cat = _actionCategories.FirstOrDefault(c => c.name == categoryName);
                return cat == null ? Enumerable.Empty<InputAction>() : _actions.Where(a => a.categoryId == cat.id).ToList();
            }

            public InputAction GetAction(int actionId) => _actions.FirstOrDefault(a => a.id == actionId);
            public InputMapCategory GetMapCategory(int categoryId) => _mapCategories.FirstOrDefault(c => c.id == categoryId);
        }
    }
}
