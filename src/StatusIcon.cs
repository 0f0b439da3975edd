using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Warning icon of one problem in a building's status section.
/// </summary>
public class StatusIcon : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI Label;
}
