// Stand-in for Rewired's enums, event args and Rewired.Dev attributes (the input system; the real one is not available here).
using System;

namespace Rewired
{
    /// <summary>
    /// Only three controller types here; Rewired also has a custom controller type.
    /// </summary>
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2 }
    public enum ControllerElementType { Axis = 0, Button = 1 }
    public enum Pole { Positive = 0, Negative = 1 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum InputActionType { Axis = 0, Button = 1 }
    public enum ControllerTemplateElementSourceType { None = 0, Axis = 1, Button = 2 }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public readonly string name;
        public readonly int controllerId;
        public readonly ControllerType controllerType;

        public ControllerStatusChangedEventArgs(string name, int controllerId, ControllerType controllerType)
        {
            this.name = name;
            this.controllerId = controllerId;
            this.controllerType = controllerType;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ActionIdPropertyAttribute : Attribute
    {
        public Type Type;
        public ActionIdPropertyAttribute(Type type) => Type = type;
    }
}

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName;
    }
}
