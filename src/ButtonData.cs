/*
 * Caches one Rewired action's held, pressed-this-frame and released-this-frame states, which
 * Update refreshes from a player. Callers read the states and can choose to consume the input.
 */
using UnityEngine;

public class ButtonData
{
    int _action;
    bool _pressed;
    bool _releasedThisFrame;
    bool _pressedThisFrame;

    public ButtonData(int action)
    {
        _action = action;

        if(action == 48 || action == 46)
            Debug.Break();
    }

    public void Update(Rewired.Player player)
    {
        _pressed = player.GetButton(_action);
        _pressedThisFrame = player.GetButtonDown(_action);
        _releasedThisFrame = player.GetButtonUp(_action);
    }

    /// <summary>
    /// Clears all three flags at once, so consuming through any query also hides the other two
    /// states until the next Update refreshes them from the player.
    /// </summary>
    void Reset()
    {
        _pressed = false;
        _pressedThisFrame = false;
        _releasedThisFrame = false;
    }

    public bool Pressed(bool consume = false)
    {
        bool pressed = _pressed;

        if(pressed && consume)
            Reset();

        return pressed;
    }

    public bool ReleasedThisFrame(bool consume = false)
    {
        bool releasedThisFrame = _releasedThisFrame;

        if(releasedThisFrame && consume)
            Reset();

        return releasedThisFrame;
    }

    public bool PressedThisFrame(bool consume = false)
    {
        bool pressedThisFrame = _pressedThisFrame;

        if(pressedThisFrame && consume)
            Reset();

        return pressedThisFrame;
    }
}
