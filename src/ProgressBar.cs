/*
 * Fills an image in proportion to value over maxValue, and sets a localized title plus either
 * localized in-bar text or a percentage label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public Image ProgressBarImage;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI ProgressText;
    public int MaxValue;
    public void UpdateUi(string title, int maxValue, int value, string inbarText)
    {
        if (Title != null)
        {
            HelperMethods.SetLocalizedString(Title, title);
        }
        MaxValue = maxValue;
        // Example: maxValue 200 and value 50 give a fill of 0.25.
        ProgressBarImage.fillAmount = 1F / MaxValue * value;
        if (ProgressText != null)
        {
            HelperMethods.SetLocalizedString(ProgressText, inbarText);
        }
    }


    public void UpdateUi(string title, int maxValue, int value)
    {
        if (Title != null)
        {
            HelperMethods.SetLocalizedString(Title, title);
        }
        MaxValue = maxValue;
        ProgressBarImage.fillAmount = 1F / MaxValue * value;
        if (ProgressText != null)
        {
            // Left-to-right is forced so the "%" stays after the number.
            ProgressText.isRightToLeftText = false;
            // The label shows the raw value with "%", not value over max. With max 200 and value
            // 50 it reads "50%" while the fill is 0.25.
            ProgressText.text = value.ToString() + "%";
        }
    }


    public void UpdateUi(int maxValue, int value)
    {
        MaxValue = maxValue;
        ProgressBarImage.fillAmount = 1F / MaxValue * value;
        if (ProgressText != null)
        {
            ProgressText.isRightToLeftText = false;
            ProgressText.text = value.ToString() + "%";
        }
    }
}
