/*
 * Abstract base for closeable panels that hold a reference to their parent UI. Show toggles the
 * GameObject; on show it preselects FirstSelected for gamepad users, and on hide it hands
 * selection back to the parent.
 */
using Assets.Scripts.UI.Components.StartScreen;
using UnityEngine;
using UnityEngine.UI;

public abstract class PanelBase : CloseableUIComponent
{
	protected IParentUi _parentUi;
	public GameObject FirstSelected;
	protected bool interactable = true;

	public virtual void Init(IParentUi startScreenUi)
	{
		_parentUi = startScreenUi;
	}

	protected virtual void SetupNavigation()
	{

	}

	public override void Show(bool show)
	{
		base.Show(show);
		gameObject.SetActive(show);
		if (show)
		{
			SelectFirst();
		}
		else
		{
			_parentUi?.SelectNavigationObject();
		}
	}

	protected void SelectFirst()
	{
		// Preselection happens only on a gamepad, so pointer users start with nothing selected.
		if (FirstSelected != null && UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
		{
			Selectable selectable = GetSelectable(FirstSelected);
			if (selectable != null)
				selectable.Select();
		}
	}

	public void SetInteractable(bool interactive)
	{
		interactable = interactive;
	}

	/// <summary>
	/// Sets explicit navigation on the target's Selectable. Each neighbour is resolved through
	/// GetSelectable, and a null or unresolvable neighbour leaves that direction with no link.
	/// </summary>
	protected void SetNavigation(GameObject toAdapt, GameObject left, GameObject up, GameObject right, GameObject down)
	{
		Selectable toChange = GetSelectable(toAdapt);
		if (toChange != null)
		{
			Navigation nav = toChange.navigation;
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnLeft = GetSelectable(left);
			nav.selectOnUp = GetSelectable(up);
			nav.selectOnRight = GetSelectable(right);
			nav.selectOnDown = GetSelectable(down);
			toChange.navigation = nav;
		}
	}

	/// <summary>
	/// Uses the Selectable on the object itself, else the first one among its children; a null
	/// object gives null.
	/// </summary>
	private Selectable GetSelectable(GameObject obj)
	{
		Selectable selectable = null;
		if (obj != null)
		{
			selectable = obj.GetComponent<Selectable>();
			if (selectable == null)
			{
				selectable = obj.GetComponentInChildren<Selectable>();
			}
		}
		return selectable;
	}
}
