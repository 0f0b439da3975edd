// Stand-in for Rewired's controllers (Controller, Keyboard, Mouse, Joystick, templates) over the engine stand-in's keyboard/mouse state and the host's gamepad.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Rewired.Interfaces;
using UnityEngine;

namespace Rewired.Interfaces
{
    public interface IControllerTemplateElementSource { ControllerTemplateElementSourceType type { get; } }

    public interface IControllerTemplateElement
    {
        int id { get; }
        string descriptiveName { get; }
        IControllerTemplateElementSource source { get; }
    }
}

namespace Rewired.UI
{
    public interface IMouseInputSource { }
}

namespace Rewired.Utils
{
    public static class KeyNames
    {
        /// <summary>Rewired's display name of a keyboard key, e.g. "Left Shift", "Up Arrow", "1", "Keypad 1".</summary>
        public static string Of(KeyCode key)
        {
            string s = key.ToString();
            if (s.StartsWith("Alpha")) return s.Substring(5);
            s = Regex.Replace(s, "(?<=[a-z0-9])(?=[A-Z])|(?<=[a-zA-Z])(?=[0-9])", " ");
            return s == "Return" ? "Enter" : s;
        }
    }
}

namespace Rewired.Integration.UnityUI
{
    /// <summary>Reads the engine's keyboard and mouse state (UnityEngine.Input) for Rewired's keyboard and mouse.</summary>
    public static class UnityInputSource
    {
        public static readonly KeyCode[] KeyboardKeys = ((KeyCode[])Enum.GetValues(typeof(KeyCode)))
            .Where(k => k != KeyCode.None && k < KeyCode.Mouse0).Distinct().ToArray();

        public static bool KeyHeld(KeyCode k) => Input.GetKey(k);
        public static bool KeyWasHeld(KeyCode k) => Input.GetKeyDown(k) ? false : Input.GetKeyUp(k) || Input.GetKey(k);
        public static bool MouseHeld(int b) => Input.GetMouseButton(b);
        public static bool MouseWasHeld(int b) => Input.GetMouseButtonDown(b) ? false : Input.GetMouseButtonUp(b) || Input.GetMouseButton(b);
        public static Vector2 MousePosition => new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        public static float Wheel => Input.mouseScrollDelta.y;
    }
}

namespace Rewired.Controllers.Joystick
{
    /// <summary>The elements of the host's gamepad; ids follow the Rewired gamepad template.</summary>
    public static class GamepadLayout
    {
        public static readonly string[] Names =
        {
            "Left Stick X", "Left Stick Y", "Right Stick X", "Right Stick Y", "A", "B", "X", "Y",
            "Left Shoulder", "Left Trigger", "Right Shoulder", "Right Trigger", "Back", "Start",
            "Left Stick Button", "Right Stick Button", "D-Pad Up", "D-Pad Right", "D-Pad Down", "D-Pad Left"
        };

        public static bool IsAxis(int id) => id <= 3 || id == 9 || id == 11;

        /// <summary>Element id by name, ignoring case, spaces and dashes ("dpadup", "Left Trigger"); -1 if none.</summary>
        public static int Find(string name)
        {
            string n = Norm(name);
            return Array.FindIndex(Names, e => Norm(e) == n);
        }

        static string Norm(string s) => s.Replace(" ", "").Replace("-", "").ToLowerInvariant();
    }
}

namespace Rewired
{
    public class ElementIdentifier
    {
        public int id { get; }
        public string name { get; }
        public ElementIdentifier(int id, string name) { this.id = id; this.name = name; }
    }

    public abstract class Controller
    {
        public class Element { public ElementIdentifier elementIdentifier { get; internal set; } }
        public class Button : Element { }
        public class Axis : Element { }
        public class Hat : Element { }

        public int id { get; internal set; }
        public string name { get; internal set; }
        public ControllerType type { get; internal set; }
        public Guid hardwareTypeGuid { get; internal set; }

        public virtual IList<IControllerTemplate> Templates { get; } = new List<IControllerTemplate>();
        public int templateCount => Templates.Count;

        internal abstract IEnumerable<ElementIdentifier> ElementIdentifiers { get; }
        internal abstract bool IsAxisElement(int elementId);
        internal abstract float Value(int elementId);
        internal abstract float PrevValue(int elementId);

        public abstract bool GetAnyButton();

        public ElementIdentifier GetElementIdentifierById(int elementIdentifierId) => ElementIdentifiers.FirstOrDefault(e => e.id == elementIdentifierId);
    }

    public class Keyboard : Controller
    {
        readonly List<ElementIdentifier> _elements;

        internal Keyboard()
        {
            name = "Keyboard";
            type = ControllerType.Keyboard;
            _elements = Integration.UnityUI.UnityInputSource.KeyboardKeys.Select(k => new ElementIdentifier((int)k, Utils.KeyNames.Of(k))).ToList();
        }

        internal override IEnumerable<ElementIdentifier> ElementIdentifiers => _elements;
        internal override bool IsAxisElement(int elementId) => false;
        internal override float Value(int elementId) => elementId > 0 && Integration.UnityUI.UnityInputSource.KeyHeld((KeyCode)elementId) ? 1f : 0f;
        internal override float PrevValue(int elementId) => elementId > 0 && Integration.UnityUI.UnityInputSource.KeyWasHeld((KeyCode)elementId) ? 1f : 0f;
        public override bool GetAnyButton() => Integration.UnityUI.UnityInputSource.KeyboardKeys.Any(Integration.UnityUI.UnityInputSource.KeyHeld);
    }

    public class Mouse : Controller, UI.IMouseInputSource
    {
        /// <summary>
        /// This stub's mouse has just six elements; Rewired's mouse also lists further buttons
        /// beyond the third.
        /// </summary>
        static readonly ElementIdentifier[] _elements =
        {
            new ElementIdentifier(0, "Mouse Horizontal"), new ElementIdentifier(1, "Mouse Vertical"), new ElementIdentifier(2, "Mouse Wheel"),
            new ElementIdentifier(3, "Left Mouse Button"), new ElementIdentifier(4, "Right Mouse Button"), new ElementIdentifier(5, "Mouse Button 3")
        };

        internal Mouse()
        {
            name = "Mouse";
            type = ControllerType.Mouse;
        }

        public Vector2 screenPosition => Integration.UnityUI.UnityInputSource.MousePosition;
        public Vector2 screenPositionPrev { get; internal set; }

        internal override IEnumerable<ElementIdentifier> ElementIdentifiers => _elements;
        internal override bool IsAxisElement(int elementId) => elementId <= 2;

        internal override float Value(int elementId)
        {
            switch (elementId)
            {
                case 0: return screenPosition.x - screenPositionPrev.x;
                case 1: return screenPosition.y - screenPositionPrev.y;
                case 2: return Integration.UnityUI.UnityInputSource.Wheel;
                default: return elementId <= 5 && Integration.UnityUI.UnityInputSource.MouseHeld(elementId - 3) ? 1f : 0f;
            }
        }

        internal override float PrevValue(int elementId) => elementId >= 3 && elementId <= 5 && Integration.UnityUI.UnityInputSource.MouseWasHeld(elementId - 3) ? 1f : 0f;

        public override bool GetAnyButton() => Enumerable.Range(0, 3).Any(Integration.UnityUI.UnityInputSource.MouseHeld);
    }

    /// <summary>A gamepad the host program connected (ReInput.ConnectJoystick); its state is set by the host.</summary>
    public class Joystick : Controller
    {
        internal static readonly Guid GamepadHardwareGuid = new Guid("a9f1e8d4-3c57-4b0e-9e2b-1f6c2d7a5b10");
        readonly float[] _values = new float[Controllers.Joystick.GamepadLayout.Names.Length];
        readonly float[] _prev = new float[Controllers.Joystick.GamepadLayout.Names.Length];
        readonly List<ElementIdentifier> _elements;

        internal Joystick(int id, string name)
        {
            this.id = id;
            this.name = name;
            type = ControllerType.Joystick;
            // Every joystick gets this same hardware GUID and the fixed gamepad element list
            // below, whereas Rewired takes both from the definition of the recognised device.
            hardwareTypeGuid = GamepadHardwareGuid;
            _elements = Controllers.Joystick.GamepadLayout.Names.Select((n, i) => new ElementIdentifier(i, n)).ToList();
            Buttons = _elements.Where(e => !IsAxisElement(e.id)).Select(e => new Button { elementIdentifier = e }).ToList();
            Axes = _elements.Where(e => IsAxisElement(e.id)).Select(e => new Axis { elementIdentifier = e }).ToList();
            Templates.Add(new GamepadTemplate(_elements, this));
        }

        public IList<Button> Buttons { get; }
        public IList<Axis> Axes { get; }
        public IList<Hat> Hats { get; } = new List<Hat>();

        internal override IEnumerable<ElementIdentifier> ElementIdentifiers => _elements;
        internal override bool IsAxisElement(int elementId) => Controllers.Joystick.GamepadLayout.IsAxis(elementId);
        internal override float Value(int elementId) => elementId >= 0 && elementId < _values.Length ? _values[elementId] : 0f;
        internal override float PrevValue(int elementId) => elementId >= 0 && elementId < _prev.Length ? _prev[elementId] : 0f;
        public override bool GetAnyButton() => Buttons.Any(b => _values[b.elementIdentifier.id] != 0f);

        /// <summary>
        /// Element values change only through Set, and PrevValue holds what EndFrame last copied;
        /// Rewired reads the joystick's state from the device itself.
        /// </summary>
        internal void Set(int elementId, float value) => _values[elementId] = value;
        internal void EndFrame() => Array.Copy(_values, _prev, _values.Length);
    }

    public interface IControllerTemplate
    {
        Guid typeGuid { get; }
        IEnumerable<IControllerTemplateElement> elements { get; }
        int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results);
    }

    public struct ControllerTemplateElementTarget
    {
        public IControllerTemplateElement element;
    }

    /// <summary>Rewired's gamepad template; the host gamepad's elements are the template's elements, id for id.</summary>
    class GamepadTemplate : IControllerTemplate
    {
        class Source : IControllerTemplateElementSource { public ControllerTemplateElementSourceType type { get; set; } }

        class TemplateElement : IControllerTemplateElement
        {
            public int id { get; set; }
            public string descriptiveName { get; set; }
            public IControllerTemplateElementSource source { get; set; }
        }

        public static readonly Guid Guid = new Guid("83b427e4-086f-47f3-bb06-be266abd1ca5");
        readonly List<TemplateElement> _elements;

        public GamepadTemplate(IEnumerable<ElementIdentifier> ids, Controller controller)
        {
            _elements = ids.Select(e => new TemplateElement
            {
                id = e.id,
                descriptiveName = e.name,
                source = new Source { type = controller.IsAxisElement(e.id) ? ControllerTemplateElementSourceType.Axis : ControllerTemplateElementSourceType.Button }
            }).ToList();
        }

        public Guid typeGuid => Guid;
        public IEnumerable<IControllerTemplateElement> elements => _elements;

        public int GetElementTargets(ActionElementMap elementMap, IList<ControllerTemplateElementTarget> results)
        {
            results.Clear();
            var e = _elements.FirstOrDefault(t => t.id == elementMap.elementIdentifierId);
            if (e != null) results.Add(new ControllerTemplateElementTarget { element = e });
            return results.Count;
        }
    }
}
