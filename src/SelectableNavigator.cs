/*
 * Navigator over Selectable children that works through EventSystem selection. A child can be
 * selected when it is active and enabled and is either interactable or allowed by
 * CanSelectNotInteractable. Selecting a child selects it in Unity and invokes OnSelectedAction.
 * Deselecting or disabling clears the EventSystem selection only if it still points at that child,
 * so a selection moved elsewhere is left alone. Enabling shows HighlightBackground and selects;
 * triggering does nothing in this class.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectableNavigator : TNavigator<Selectable>
{
    public override bool CanSelectChild(Selectable child)
    {
        return child.isActiveAndEnabled && (CanSelectNotInteractable || child.interactable) ;
    }

    public bool CanSelectNotInteractable;

    protected override void OnDeselected(Selectable todeselect)
    {
        if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == todeselect.gameObject)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    protected override void Enabled()
    {
        base.Enabled();
        if (HighlightBackground != null)
        {
            HighlightBackground.SetActive(true);
        }
        // Selection runs after the background is shown, so the highlight is visible when the child
        // gets selected.
        Select();
    }

    protected override void Disabled()
    {
        base.Disabled();
        if (HighlightBackground != null)
        {
            HighlightBackground.SetActive(false);
        }
        if (Children.Count > 0)
        {
            var selectedIndex = GetSelectedIndex();
            if (selectedIndex >= 0)
            {
                var toselect = Children[selectedIndex];
                if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == toselect.gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }
    }


    public GameObject HighlightBackground;

    protected override void OnSelected(Selectable toSelect)
    {
        toSelect.Select();
        if (OnSelectedAction != null)
            OnSelectedAction.Invoke(toSelect);
    }

    protected override void OnTrigger(Selectable toTrigger)
    {

    }
}
