/*
 * Copies a button's tooltip text into its label when both the tooltip and the label exist.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FlatHoverButton : MonoBehaviour
{
    public ExposedButton Button;
    public GameObject HoverObject;
    public Text Text;
    public void Init()
    {
        var tt = Button.GetTooltip();
        if (tt != null && Text != null)
        {
            Text.text = tt.TooltipText;
        }
    }
}
