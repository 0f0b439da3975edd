using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One need of a worker as a bar and a "value/needed" label.
/// </summary>
public class NeedDisplay : MonoBehaviour
{
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI StatusLabel;
    public Image Fill;

    public void Init()
    {
        Fill.fillAmount = 0;
        StatusLabel.text = string.Empty;
    }

    public void SetStatus(float value, float max)
    {
        Fill.fillAmount = max > 0 ? Mathf.Clamp01(value / max) : 1;
        StatusLabel.text = $"{value:0.#}/{max:0.#}";
    }
}
