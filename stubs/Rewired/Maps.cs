// Stand-in for Rewired's actions, categories and controller maps (ControllerMap, ActionElementMap), with JSON save and load.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public class InputAction
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public string descriptiveName { get; internal set; }
        public InputActionType type { get; internal set; }
        public int categoryId { get; internal set; }
        public bool userAssignable { get; internal set; }
        string _positive, _negative;

        public string positiveDescriptiveName { get => string.IsNullOrEmpty(_positive) ? descriptiveName : _positive; internal set => _positive = value; }
        public string negativeDescriptiveName { get => string.IsNullOrEmpty(_negative) ? descriptiveName : _negative; internal set => _negative = value; }
    }

    public class InputCategory
    {
        public int id { get; internal set; }
        public string name { get; internal set; }
        public bool userAssignable { get; internal set; }
    }

    public class InputMapCategory : InputCategory
    {
        /// <summary>Whether bindings in maps of this category count as conflicts when remapping.</summary>
        internal bool checkConflicts = true;
    }

    public class ActionElementMap
    {
        public int actionId { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public Pole axisContribution { get; internal set; }
        public AxisRange axisRange { get; internal set; }
        public bool enabled { get; set; } = true;
        public ControllerMap controllerMap { get; internal set; }
        public int elementIdentifierId { get; set; }

        public string elementIdentifierName => controllerMap == null ? string.Empty : ReInput.ElementName(controllerMap.controllerType, elementIdentifierId);
        public InputAction action => ReInput.mapping.GetAction(actionId);

        public string actionDescriptiveName
        {
            get
            {
                var a = action;
                if (a == null) return string.Empty;
                if (a.type == InputActionType.Button) return a.descriptiveName;
                return axisContribution == Pole.Negative ? a.negativeDescriptiveName : a.positiveDescriptiveName;
            }
        }

        bool Bound => controllerMap.controllerType == ControllerType.Keyboard ? elementIdentifierId > 0 : elementIdentifierId >= 0;

        /// <summary>What this binding gives its action now (or last frame): +-1 for a held button, the axis value within its range.</summary>
        internal float Contribution(Controller c, bool previous)
        {
            if (!enabled || !Bound) return 0f;
            float v = previous ? c.PrevValue(elementIdentifierId) : c.Value(elementIdentifierId);
            if (c.IsAxisElement(elementIdentifierId))
            {
                if (axisRange == AxisRange.Positive) v = Mathf.Max(v, 0f);
                else if (axisRange == AxisRange.Negative) v = -Mathf.Min(v, 0f);
                if (elementType == ControllerElementType.Button) v = Mathf.Abs(v) > 0.5f ? 1f : 0f;
            }
            return axisContribution == Pole.Negative ? -v : v;
        }
    }

    public class ControllerMap
    {
        public int categoryId { get; internal set; }
        public int layoutId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public bool enabled { get; set; } = true;

        internal readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        public IEnumerable<ActionElementMap> ButtonMaps => elementMaps.Where(e => e.elementType == ControllerElementType.Button);

        internal ActionElementMap Add(int actionId, int elementId, ControllerElementType type, Pole pole, AxisRange range)
        {
            var e = new ActionElementMap { actionId = actionId, elementIdentifierId = elementId, elementType = type, axisContribution = pole, axisRange = range, controllerMap = this };
            elementMaps.Add(e);
            return e;
        }

        /// <summary>
        /// Rewired's public ControllerMap.DeleteElementMap takes an element map id, while this stub
        /// has only an internal version that takes the ActionElementMap object itself.
        /// </summary>
        internal bool DeleteElementMap(ActionElementMap e) => elementMaps.Remove(e);

        class Saved
        {
            public int categoryId;
            public int layoutId;
            public ControllerType controllerType;
            public bool enabled = true;
            public List<SavedElement> elements = new List<SavedElement>();
        }

        class SavedElement
        {
            public int actionId;
            public int elementIdentifierId;
            public ControllerElementType elementType;
            public Pole axisContribution;
            public AxisRange axisRange;
            public bool enabled;
        }

        public string ToJsonString() => Utils.Libraries.TinyJson.JsonWriter.ToJson(new Saved
        {
            categoryId = categoryId,
            layoutId = layoutId,
            controllerType = controllerType,
            enabled = enabled,
            elements = elementMaps.Select(e => new SavedElement { actionId = e.actionId, elementIdentifierId = e.elementIdentifierId, elementType = e.elementType, axisContribution = e.axisContribution, axisRange = e.axisRange, enabled = e.enabled }).ToList()
        });

        internal static ControllerMap FromJson(ControllerType type, int controllerId, string json)
        {
            var saved = Utils.Libraries.TinyJson.JsonParser.FromJson<Saved>(json);
            var map = Create(type, saved.categoryId, saved.layoutId, controllerId);
            map.enabled = saved.enabled;
            foreach (var e in saved.elements)
                map.Add(e.actionId, e.elementIdentifierId, e.elementType, e.axisContribution, e.axisRange).enabled = e.enabled;
            return map;
        }

        internal static ControllerMap Create(ControllerType type, int categoryId, int layoutId, int controllerId)
        {
            ControllerMap map = type == ControllerType.Keyboard ? new KeyboardMap() : type == ControllerType.Mouse ? new MouseMap() : new JoystickMap();
            map.controllerType = type;
            map.categoryId = categoryId;
            map.layoutId = layoutId;
            map.controllerId = controllerId;
            return map;
        }
    }

    public class KeyboardMap : ControllerMap { }
    public class MouseMap : ControllerMap { }
    public class JoystickMap : ControllerMap { }
}
