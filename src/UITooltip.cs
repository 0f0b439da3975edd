/*
 * Holds a tooltip's text and shortcut and pushes them to UISystem when shown, with a custom text
 * overriding the translated term.
 */
using System;
using GameActions;
using UnityEngine;

public class UITooltip : MonoBehaviour
{
    [HideInInspector]
    public string TooltipText;
    [HideInInspector]
    public string CustomText;
    [HideInInspector]
    public string TooltipShortcut;
    [HideInInspector]
    public Sprite TooltipShortcutSprite;
    public bool ShowShortcut = true;
    private float _minUpdateTime = 2f;
    [HideInInspector]
    public Action<UITooltip> TooltipRequested;
    private float _lastUpdateTime = 0f;

    public TranslationTerm TooltipTerm;

    public void Awake()
    {
        TooltipText = TooltipTerm.ToString();
    }

    public void SetTooltip(string text)
    {
        CustomText = text;
    }

    /// <summary>
    /// TooltipRequested fires at most once per 2 seconds of unscaled time: after a call at 10.0,
    /// the next at 11.5 is skipped and one at 12.1 fires. The tooltip itself is set on every call,
    /// and a sprite shortcut beats a text one.
    /// </summary>
    public void ShowTooltip()
    {
        if (_lastUpdateTime + _minUpdateTime < Time.unscaledTime)
        {
            TooltipRequested?.Invoke(this);
            _lastUpdateTime = Time.unscaledTime;
        }
        if (string.IsNullOrWhiteSpace(CustomText))
        {
            TooltipText = TooltipTerm.ToString();
        }
        else
        {
            TooltipText = CustomText;
        }

        if (TooltipShortcutSprite != null && ShowShortcut)
        {
            UISystem.SetToolTip(TooltipText, TooltipShortcutSprite);
        }
        else if (!string.IsNullOrEmpty(TooltipShortcut) && ShowShortcut)
        {
            UISystem.SetToolTip(TooltipText, TooltipShortcut);
        }
        else
        {
            UISystem.SetToolTip(TooltipText);
        }
    }

    public void SetTooltipShortcut(int actionRef)
    {
        var shortcut = UISystem.GetActionButtonElementName(actionRef);

        // An empty or null name is kept as it is; otherwise "x" becomes "[X]".
        TooltipShortcut = string.IsNullOrEmpty(shortcut)? shortcut : $"[{shortcut.ToUpper()}]";
    }

}
