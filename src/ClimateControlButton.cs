/*
 * Holds a signed step value and shows it with an explicit sign, so 5 shows as "+5", -3 as "-3" and
 * 0 as "0".
 */
using UnityEngine;
using UnityEngine.UI;

public class ClimateControlButton : MonoBehaviour
{
    public Text ValueChangeText;
    public ExposedButton Button;

    public sbyte ValueChange { get; private set; }

    public void Init(sbyte change)
    {
        ValueChange = change;
        ValueChangeText.text = (ValueChange > 0 ? "+" : "") + ValueChange.ToString();
    }
}
