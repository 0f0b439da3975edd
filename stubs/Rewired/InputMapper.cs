// Stand-in for Rewired's Rewired.InputMapper: listens for the next key or button and binds it to an action, with conflict handling and a timeout.
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.Components;
using UnityEngine;

namespace Rewired
{
    public struct ElementAssignmentConflictInfo
    {
        public int actionId { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        internal ActionElementMap elementMap { get; set; }
        public InputAction action => ReInput.mapping.GetAction(actionId);
    }

    public class InputMapper
    {
        public enum ConflictResponse { Cancel = 0, Replace = 1, Add = 2, Ignore = 3 }

        /// <summary>
        /// Only four of Rewired's mapper options exist here: there is no checkForConflicts,
        /// allowAxes, allowButtons or hold duration, so conflicts are checked unless the map
        /// category turns checkConflicts off.
        /// </summary>
        public class Options
        {
            public float timeout = 5f;
            public bool allowKeyboardKeysWithModifiers = true;
            public bool ignoreMouseXAxis = true;
            public bool ignoreMouseYAxis = true;
        }

        public class Context
        {
            public int actionId;
            public AxisRange actionRange;
            public ControllerMap controllerMap;
            public ActionElementMap actionElementMapToReplace;
        }

        public class InputMappedEventData { public ActionElementMap actionElementMap; }
        public class StoppedEventData { }

        public class ConflictFoundEventData
        {
            public IList<ElementAssignmentConflictInfo> conflicts;
            public bool isProtected;
            public Action<ConflictResponse> responseCallback;
        }

        public Options options { get; } = new Options();
        /// <summary>Time left of the listening session; 0 when not listening.</summary>
        public float timeRemaining { get; private set; }

        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<StoppedEventData> StoppedEvent;
        public event Action<ConflictFoundEventData> ConflictFoundEvent;

        Context _context;
        bool _running;
        int _pendingElement = -1;
        List<ElementAssignmentConflictInfo> _pendingConflicts;
        ConflictResponse? _response;

        public void Start(Context mappingContext)
        {
            Stop();
            _context = mappingContext;
            _running = true;
            _pendingElement = -1;
            timeRemaining = options.timeout;
            InputManagerUpdater.Ensure();
            InputManagerUpdater.Tick += Update;
        }

        public void Stop()
        {
            if (!_running) return;
            _running = false;
            _pendingElement = -1;
            // Not listening: nothing remains (the callers close their prompt on it).
            timeRemaining = 0f;
            InputManagerUpdater.Tick -= Update;
            StoppedEvent?.Invoke(new StoppedEventData());
        }

        public void RemoveAllEventListeners()
        {
            InputMappedEvent = null;
            StoppedEvent = null;
            ConflictFoundEvent = null;
        }

        void Update()
        {
            if (!_running) return;
            if (_pendingElement >= 0)
            {
                // The answer to a conflict is acted on in the mapper's next update.
                if (_response.HasValue) Resolve();
                return;
            }
            timeRemaining = Mathf.Max(0f, timeRemaining - Time.unscaledDeltaTime);
            if (timeRemaining <= 0f)
            {
                Stop();
                return;
            }

            int element = PolledElement();
            if (element < 0) return;

            var conflicts = FindConflicts(element);
            if (conflicts.Count == 0)
            {
                Assign(element);
                return;
            }

            _pendingElement = element;
            _pendingConflicts = conflicts;
            _response = null;
            ConflictFoundEvent?.Invoke(new ConflictFoundEventData
            {
                conflicts = conflicts,
                isProtected = conflicts.Any(c => !(c.action?.userAssignable ?? false) || !(ReInput.mapping.GetMapCategory(c.elementMap.controllerMap.categoryId)?.userAssignable ?? true)),
                responseCallback = Respond
            });
        }

        /// <summary>The element of the map's controller type that went down this frame, or -1.</summary>
        int PolledElement()
        {
            var map = _context.controllerMap;
            switch (map.controllerType)
            {
                case ControllerType.Keyboard:
                    foreach (var k in Integration.UnityUI.UnityInputSource.KeyboardKeys)
                    {
                        if (!Input.GetKeyDown(k)) continue;
                        bool modifierHeld = new[] { KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt }.Any(m => m != k && Input.GetKey(m));
                        if (modifierHeld && !options.allowKeyboardKeysWithModifiers) continue;
                        // With modifiers allowed, only the key itself is bound; Rewired's mapper
                        // records the held modifier keys as part of the binding.
                        return (int)k;
                    }
                    return -1;
                case ControllerType.Mouse:
                    var mouse = ReInput.controllers.Mouse;
                    for (int id = 0; id <= 5; id++)
                    {
                        if ((id == 0 && options.ignoreMouseXAxis) || (id == 1 && options.ignoreMouseYAxis)) continue;
                        if (mouse.Value(id) != 0f && (id <= 2 || mouse.PrevValue(id) == 0f)) return id;
                    }
                    return -1;
                default:
                    // Every connected joystick is polled, not only the one the map belongs to as
                    // in Rewired, and an element counts once it crosses 0.5 this frame.
                    foreach (var j in ReInput.controllers.Joysticks)
                        for (int id = 0; id < Controllers.Joystick.GamepadLayout.Names.Length; id++)
                            if (Mathf.Abs(j.Value(id)) > 0.5f && Mathf.Abs(j.PrevValue(id)) <= 0.5f) return id;
                    return -1;
            }
        }

        Player Owner => ReInput.players.AllPlayers.FirstOrDefault(p => p.controllers.maps.all.Contains(_context.controllerMap));

        List<ElementAssignmentConflictInfo> FindConflicts(int element)
        {
            // Only the owning player's maps are searched; Rewired can also check other players'
            // maps when its options ask for it.
            var player = Owner;
            if (player == null) return new List<ElementAssignmentConflictInfo>();
            return player.controllers.maps.all
                .Where(m => m.controllerType == _context.controllerMap.controllerType && (ReInput.mapping.GetMapCategory(m.categoryId)?.checkConflicts ?? true))
                .SelectMany(m => m.elementMaps)
                .Where(e => e.elementIdentifierId == element && e != _context.actionElementMapToReplace)
                .Select(e => new ElementAssignmentConflictInfo { actionId = e.actionId, elementIdentifierId = element, controllerType = e.controllerMap.controllerType, elementMap = e })
                .ToList();
        }

        void Respond(ConflictResponse response)
        {
            if (!_running || _pendingElement < 0) return;
            _response = response;
        }

        void Resolve()
        {
            int element = _pendingElement;
            ConflictResponse response = _response.Value;
            _pendingElement = -1;
            _response = null;
            switch (response)
            {
                case ConflictResponse.Cancel:
                    Stop();
                    break;
                case ConflictResponse.Replace:
                    foreach (var c in _pendingConflicts)
                        if (c.elementMap.elementIdentifierId == element) c.elementMap.controllerMap.DeleteElementMap(c.elementMap);
                    Assign(element);
                    break;
                case ConflictResponse.Add:
                    Assign(element);
                    break;
            }
        }

        void Assign(int element)
        {
            var map = _context.controllerMap;
            var controller = map.controllerType == ControllerType.Keyboard ? ReInput.controllers.Keyboard
                : map.controllerType == ControllerType.Mouse ? (Controller)ReInput.controllers.Mouse : ReInput.controllers.Joysticks.FirstOrDefault();
            var type = controller != null && controller.IsAxisElement(element) ? ControllerElementType.Axis : ControllerElementType.Button;
            var target = _context.actionElementMapToReplace;
            if (target != null && map.elementMaps.Contains(target))
            {
                target.elementIdentifierId = element;
                target.elementType = type;
            }
            else
            {
                target = map.Add(_context.actionId, element, type, _context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive, AxisRange.Full);
            }
            InputMappedEvent?.Invoke(new InputMappedEventData { actionElementMap = target });
            Stop();
        }
    }
}
