/*
 * Shows one poll option as a progress bar filled by its share of the votes, with a vote count, a
 * rounded percentage and a winner highlight.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TwitchPollChoiceBar : MonoBehaviour
{
    public Image ProgressBarImage;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI PercentageText;
    public Image WinnerHighlight;

    public void ShowWinner(bool win)
    {
        WinnerHighlight.gameObject.SetActive(win);
    }

    public void UpdateUi(string choice, int totalvotes, int votes)
    {
        if (Title != null)
        {
            HelperMethods.SetLocalizedString(Title, choice);
        }
        // totalvotes must be above zero, and the poll popup clamps it to at least 1. Example: 3 of
        // 12 votes fills the bar to 0.25 and reads "3 votes (25%)".
        ProgressBarImage.fillAmount = (1.0f / (float)(totalvotes)) * votes;
        string percentage = (((100.0f / (float)(totalvotes)) * ((float)(votes)))).ToString("F0");
        PercentageText.text = votes.ToString() + " votes (" + percentage + "%)";
    }
}
