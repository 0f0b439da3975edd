using TMPro;
using UnityEngine;

/// <summary>
/// Tier heading between the groups of names in the credits.
/// </summary>
public class BackersTitle : MonoBehaviour
{
    public TextMeshProUGUI Title;
}
