/*
 * A selectable that shows a tooltip when reached by selection. Selecting it turns on Highlighter
 * and shows ToolTip; deselecting hides Highlighter and clears UISystem's tooltip text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GamepadTooltip : Selectable
{
    public UITooltip ToolTip;
    public Image Highlighter;


    protected override void Awake()
    {
        // Automatic navigation is disabled, so only explicit links or code can select this
        // element.
        Navigation m = navigation;
        m.mode = Navigation.Mode.None;
        navigation = m;
        Highlighter?.gameObject.SetActive(false);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        Highlighter?.gameObject.SetActive(true);
        ToolTip?.ShowTooltip();
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        UISystem.SetToolTip(string.Empty);
        Highlighter?.gameObject.SetActive(false);
    }
}
