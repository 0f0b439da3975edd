/*
 * Mirrors the Slider on the same object into a Text label using Format as a numeric format string;
 * with "F1", 3.14159 shows as "3.1".
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SliderText : MonoBehaviour
{
    public string Format;
    public Text Text;

    void Awake()
    {
        Slider slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener(UpdateText);
        // The listener fires only on changes, so the starting value is written here once.
        UpdateText(slider.value);
    }

    public void UpdateText(float value)
    {
        Text.text = value.ToString(Format);
    }
}
