/*
 * On enable, this selects Target in the current event system whatever the input device, and does
 * nothing if there is no event system.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChangeControllerFocusOnEnable : MonoBehaviour
{
    public GameObject Target;

    public void OnEnable()
    {
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(Target);
        }
    }
}
