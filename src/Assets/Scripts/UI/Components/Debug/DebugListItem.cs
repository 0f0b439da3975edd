/*
 * Unity component whose Init writes the given string into its TextMeshPro label.
 */
using TMPro;
using UnityEngine;

namespace Assets.Scripts.UI.Components.Debug
{
  public class DebugListItem : MonoBehaviour
  {
    public TextMeshProUGUI Label;

    public void Init(string text)
    {
      Label.text = text;
    }
  }
}
