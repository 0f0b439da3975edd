/// <summary>
/// Which input device is in use; None is the zero default.
/// </summary>
public enum InputDeviceType
{
    None,
    KeyboardMouse,
    Gamepad
}
