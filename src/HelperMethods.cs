using System;
using System.Text;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text helpers: putting already translated strings on labels and input fields, and the
/// translation of enum values ("Enums/&lt;EnumType&gt;/&lt;Value&gt;" terms), booleans and durations.
/// </summary>
public static class HelperMethods
{
    public static void SetLocalizedString(this TMP_Text label, string text)
    {
        if (label == null)
        {
            return;
        }
        label.text = text ?? "";
    }

    public static void SetLocalizedString(this Text label, string text)
    {
        if (label == null)
        {
            return;
        }
        label.text = text ?? "";
    }

    public static void SetLocalizedString(this TMP_InputField inputField, string text)
    {
        if (inputField == null)
        {
            return;
        }
        inputField.text = text ?? "";
    }

    public static void SetLocalizedString(this InputField inputField, string text)
    {
        if (inputField == null)
        {
            return;
        }
        inputField.text = text ?? "";
    }

    /// <summary>
    /// Translates "Enums/&lt;EnumType&gt;/&lt;Value&gt;". With raw set the RTL fix is left out,
    /// for a value that goes into a template which is fixed as a whole afterwards. A value with
    /// no translation shows its name split into words, e.g. "ConstructionLifting" as
    /// "Construction Lifting".
    /// </summary>
    public static string ToLocalizedString(this Enum value, bool raw = false)
    {
        if (value == null)
        {
            return "";
        }
        string name = value.ToString();
        string translation = LocalizationManager.GetTranslation("Enums/" + value.GetType().Name + "/" + name, !raw);
        return string.IsNullOrEmpty(translation) ? SplitWords(name) : translation;
    }

    public static string ToLocalizedString(this bool value)
    {
        string term = value ? "Common/Buttons/Yes" : "Common/Buttons/No";
        string translation = LocalizationManager.GetTranslation(term);
        return string.IsNullOrEmpty(translation) ? (value ? "Yes" : "No") : translation;
    }

    /// <summary>
    /// A duration in game seconds as days and hours, like other durations in the game.
    /// </summary>
    public static string ToTimeString(float seconds)
    {
        return TimeSystem.GetTimeString(seconds);
    }

    /// <summary>
    /// Minutes and seconds of the whole span, e.g. 1 hour 2 minutes 5 seconds as "62:05".
    /// </summary>
    public static string GetTotalTimeMinSecString(TimeSpan time)
    {
        if (time < TimeSpan.Zero)
        {
            time = TimeSpan.Zero;
        }
        int minutes = (int)Math.Floor(time.TotalMinutes);
        return minutes.ToString("00") + ":" + time.Seconds.ToString("00");
    }

    private static string SplitWords(string name)
    {
        StringBuilder builder = new StringBuilder(name.Length + 4);
        for (int i = 0; i < name.Length; i++)
        {
            char c = name[i];
            if (c == '_')
            {
                builder.Append(' ');
                continue;
            }
            if (i > 0 && char.IsUpper(c) && char.IsLower(name[i - 1]))
            {
                builder.Append(' ');
            }
            builder.Append(c);
        }
        return builder.ToString();
    }
}
