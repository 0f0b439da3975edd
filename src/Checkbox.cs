/*
 * Polls Button each frame, flips its toggle state when it is pressed, and shows the Check image
 * only while the button is toggled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Checkbox : MonoBehaviour
{
    public ExposedButton Button;
    public Image Check;

    public void Update()
    {
        if (Button.Pressed())
        {
            Button.Toggle(!Button.IsToggled());
        }

        Check.gameObject.SetActive(Button.IsToggled());
    }
}
