/*
 * Moves gamepad focus between SelectableNavigator children. Only the selected child is enabled and
 * updated in each UpdateUI, and triggering a child reselects that child's own current selection.
 */
using UnityEngine;

public class VerticalNavigator : TNavigator<SelectableNavigator>
{
    public override void Init()
    {
        // Every child starts disabled, so after base.Init only the child enabled by OnSelected is
        // active.
        for (int i = 0; i < Children.Count; i++)
        {
            SelectableNavigator selectableNavigator = Children[i];
            selectableNavigator.Init();
            selectableNavigator.enabled = false;
        }
        base.Init();
    }

    protected override void OnDeselected(SelectableNavigator todeselect)
    {
        todeselect.enabled = false;
    }

    protected override void OnSelected(SelectableNavigator toSelect)
    {
        toSelect.enabled = true;
        toSelect.Init();
        if (OnSelectedAction != null)
        {
            OnSelectedAction(toSelect);
        }
    }

    public override void UpdateUI()
    {
        base.UpdateUI();

        // Guards the GetSelectedIndex lookup against an empty list.
        if(Children.Count > 0)
            Children[GetSelectedIndex()].UpdateUI();
    }

    protected override void OnTrigger(SelectableNavigator toTrigger)
    {
        toTrigger.SelectChild(toTrigger.GetSelectedIndex(), false);
    }

    private void OnDisable()
    {
        for (int i = 0; i < Children.Count; i++)
        {
            Children[i].enabled = false;
        }
    }

    private void OnEnable()
    {
        // Re-enabling the navigator restores a selection.
        Select();
    }

    public override bool CanSelectChild(SelectableNavigator child)
    {
        // A child with no children of its own cannot take focus.
        return child.gameObject.activeInHierarchy && child.Children.Count > 0;
    }

    public override bool CanSelectAnyChild()
    {
        if (Children.Count == 0)
            return false;
        
        bool can = false;
        // Stops at the first selectable child whose own CanSelectAnyChild is true; a selectable
        // child that reports false lets the search continue.
        for (int i = 0; i < Children.Count && !can; i++)
        {
            SelectableNavigator navigator = Children[i];
            if (CanSelectChild(navigator))
                can = navigator.CanSelectAnyChild();
        }
        return can;
    }
}
