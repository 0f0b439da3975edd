/*
 * Fills one log row from a notification: the localized message with parameters applied, the time
 * of day, and colours chosen by the notification's category and severity. The data is kept in
 * NotificationData so the panel can remove the matching record when the row is discarded.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotificationLogEntry : MonoBehaviour
{
    public TextMeshProUGUI TimeStampLabel;
    public TextMeshProUGUI TextLabel;
    public Image Background;

    [HideInInspector]
    public NotificationData NotificationData;

    public void Init(NotificationLogPanel parent, World world, NotificationData data)
    {
        NotificationData = data;

        string message;

        // apply localization parameters
        if (NotificationData.LocaParams != null && NotificationData.LocaParams.Count > 0)
        {
            // Parameters are inserted before right-to-left fixing, which is then applied once to
            // the finished message.
            message = NotificationData.Setting.Message.ToStringNoRTL(); // message without any rtl fix applied already
            LocalizationManager.ApplyLocalizationParams(ref message, NotificationData.LocaParams);
            message = LocalizationManager.FixRTL_IfNeeded(message);
        }
        else
        {
            message = NotificationData.Setting.Message.ToString();
        }

        HelperMethods.SetLocalizedString(TimeStampLabel, TimeSystem.GetTimeOfDayString(data.Time));
        HelperMethods.SetLocalizedString(TextLabel, message);

        // Colours are looked up by category index first, then by severity index within that
        // category.
        NotificationSettings.LogCategorySeverity.ColorPair color = Game.Settings.Notifications.CategoryColors[(int)NotificationData.Setting.Category].SeverityColors[(int)NotificationData.Setting.Severity];
        Background.color = color.BackgroundColor;
        TextLabel.color = color.TextColor;
    }
}
