/*
 * Clears the placeholder while the control is selected and restores the stored placeholder text
 * when selection leaves it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class InputFieldAddon : Selectable, ISelectHandler
{
    public Text placeholderText;
    string text;
 
    public override void OnSelect(BaseEventData data)
    {
         text = placeholderText.text;
         placeholderText.text = "";
    }
 
    public override void OnDeselect(BaseEventData eventData)
    {
         placeholderText.text = text;
    }
}
