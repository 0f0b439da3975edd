/*
 * Each frame copies the positive UI scale setting onto this object's uniform local scale, or else
 * leaves the scale untouched.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class ApplyUIScale : MonoBehaviour
{
    public void Update()
    {
        if (GameSettings.Instance != null && GameSettings.Instance.UIScale > 0.0f)
        {
            transform.localScale = GameSettings.Instance.UIScale * Vector3.one;
        }
    }
}
