/*
 * Base for detail panel sections; holds an optional navigator and shows or hides the section
 * through its GameObject's active flag.
 */
using UnityEngine;

public class DetailDisplaySection : MonoBehaviour
{
	public SelectableNavigator Navigator;
	public virtual bool UseNavigator()
	{
		return true;
	}
	
	public virtual SelectableNavigator GetNavigator()
	{
		return Navigator;
	}

	public void Enable(bool enable)
	{
		gameObject.SetActive(enable);
	}

	public bool IsEnabled()
	{
		return gameObject.activeInHierarchy;
	}
}
