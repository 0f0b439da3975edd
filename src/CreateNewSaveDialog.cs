/*
 * A yes/no dialog. Show and ShowAndWait both set the texts, reset the result and store the
 * callback. Update polls the two buttons; on a press it records the answer, invokes the callback
 * and hides the dialog. ShowAndWait is a coroutine that yields once per frame until an answer
 * arrives.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CreateNewSaveDialog : MonoBehaviour
{
	public Text TitleLabel;
	public Text DescriptionLabel;
	public ExposedButton YesButton;
	public ExposedButton NoButton;

	/// <summary>
	/// Set on an answer. It is what ends the ShowAndWait loop.
	/// </summary>
	private bool _hasResult;
	private bool _result;
	private Action<bool> _action;

	public IEnumerator ShowAndWait(string title, string description, Action<bool> resultAction)
	{
		gameObject.SetActive(true);
		TitleLabel.text = title;
		DescriptionLabel.text = description;
		_hasResult = false;
		_result = false;
		_action = resultAction;

		while (!_hasResult)
		{
			yield return true;
		}
	}

	public void Show(string title, string description, Action<bool> resultAction)
    {
		gameObject.SetActive(true);
		TitleLabel.text = title;
		DescriptionLabel.text = description;
		_hasResult = false;
		_result = false;
		_action = resultAction;
    }

	public void Update()
	{
		// Yes is checked first, so if both buttons report a press in the same frame, the answer is
		// yes.
		if (YesButton.Pressed())
		{
			_result = true;
			_hasResult = true;
			// The callback runs before the dialog hides.
			_action(_result);
			gameObject.SetActive(false);
		}
		else if (NoButton.Pressed())
		{
			_result = false;
			_hasResult = true;
			_action(_result);
			gameObject.SetActive(false);
		}
	}
}
