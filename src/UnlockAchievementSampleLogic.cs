/*
 * Requests unlocking achievement "1" through Helpers and shows a pending message in output.
 */
using UnityEngine;
using UnityEngine.UI;
using Microsoft.Xbox.Services;
using Microsoft.Xbox.Gdk;

public class UnlockAchievementSampleLogic : MonoBehaviour
{
    public Text output;

    public void UnlockAchievement()
    {
        Helpers.UnlockAchievement("1");
        output.text = "Unlocking achievement...";
    }
}
