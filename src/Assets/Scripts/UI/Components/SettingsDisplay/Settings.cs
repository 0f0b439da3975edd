/*
 * Two serializable enums: the settings categories General through Gamepad, and a scroll direction
 * that is normal or inverted.
 */
using System;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    [Serializable]
    public enum ESettingsCategory
    {
        General,
        Graphics,
        Controls,
        Audio,
        Twitch,
        Gamepad
    }
    
    [Serializable]
    public enum EScrollDirection
    {
        Normal,
        Inverted
    }
}
