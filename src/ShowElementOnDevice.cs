/*
 * Shows Element only while the current input device equals Device. The check runs on enable, on
 * start, and on every device-change event while the component is enabled.
 */
using UnityEngine;

public class ShowElementOnDevice : MonoBehaviour
{
    public GameObject Element;
    public InputDeviceType Device;

    private void Start()
    {
        OnDeviceChanged(UISystem.GetCurrentInputDeviceType());
    }

    private void OnDisable()
    {
        UISystem.InputDeviceChanged -= OnDeviceChanged;
    }

    private void OnEnable()
    {
        UISystem.InputDeviceChanged += OnDeviceChanged;
        OnDeviceChanged(UISystem.GetCurrentInputDeviceType());
    }

    private void OnDeviceChanged(InputDeviceType obj)
    {
        if (Element != null)
        {
            Element.SetActive(obj == Device);
        }
    }
}
