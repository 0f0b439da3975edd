/*
 * Specializes SelectableNavigator for lists of ExposedButton. Selecting or deselecting a child
 * forces its hover visual on or off, triggering calls TriggerAction, and disabling clears the
 * forced hover on the selected child. The casts require every child to be an ExposedButton.
 */
using UnityEngine.UI;

public class ExposedButtonListNavigator : SelectableNavigator
{
	public override void Init()
	{
		base.Init();
		// Applies the current enabled state straight away, so the highlight background and
		// selection match it from the start.
		if (enabled)
		{
			Enabled();
		}
		else
		{
			Disabled();
		}
	}

	protected override void OnSelected(Selectable toSelect)
	{
		base.OnSelected(toSelect);
		var expBtn = (ExposedButton)toSelect;
		expBtn.ForceHover(true);
		if(OnSelectedAction != null)
			OnSelectedAction.Invoke(toSelect);
	}

	protected override void OnDeselected(Selectable todeselect)
	{
		base.OnDeselected(todeselect);
		var expBtn = (ExposedButton)todeselect;
		expBtn.ForceHover(false);
	}

	protected override void OnTrigger(Selectable toTrigger)
	{
		base.OnTrigger(toTrigger);
		ExposedButton element = (ExposedButton)toTrigger;
		element.TriggerAction();
	}

	protected override void Disabled()
	{
		base.Disabled();
		if (Children.Count > 0)
		{
			var selectedIndex = GetSelectedIndex();
			if (selectedIndex >= 0)
			{
				((ExposedButton)Children[selectedIndex]).ForceHover(false);
			}
		}
	}
}
