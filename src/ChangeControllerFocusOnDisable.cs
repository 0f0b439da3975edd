/*
 * On disable, if a gamepad is the current input, this hands the event system's selection to Target
 * so controller navigation keeps a focused element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChangeControllerFocusOnDisable : MonoBehaviour
{
    public GameObject Target;

    public void OnDisable()
    {
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad &&
            EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(Target);
        }
    }
}
