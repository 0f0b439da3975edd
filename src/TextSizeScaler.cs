/*
 * Turns on auto-sizing for the sibling text and sets its minimum and maximum font size from the
 * global settings, and does so again whenever the default font size changes.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextSizeScaler : MonoBehaviour
{
    public float MinimumFontSize;
    public float MaximumFontSize;
    public bool Override;


    private TextMeshProUGUI _text;
    public bool ScaleForPlattform;
    public List<DefaultSettings> Plattformsetting;

    private void Start()
    {
        _text = GetComponent<TextMeshProUGUI>();
        _text.enableAutoSizing = true;

        AdaptSize();
    }

    private void OnEnable()
    {
        if (GameSettings.Instance != null)
        {
            GameSettings.Instance.OnDefaultFontSizeChanged += AdaptSize;
        }
    }

    private void OnDisable()
    {
        if (GameSettings.Instance != null)
        {
            GameSettings.Instance.OnDefaultFontSizeChanged -= AdaptSize;
        }
    }

    public void AdaptSize()
    {
        // The debug font flag takes precedence over the platform filter, and Override still keeps
        // the component's own limits.
        if(Game.Data.DebugData.ShowSteamDeckFont)
        {
            _text.fontSizeMin = Override? MinimumFontSize :  GameSettings.Instance.SteamDeckSettings.MinimumDefaultFontSize;
            _text.fontSizeMax = Override? MaximumFontSize : GameSettings.Instance.SteamDeckSettings.MaximumDefaultFontSize;
            return;
        }
        // With ScaleForPlattform set, sizes change only when the current default settings are in
        // Plattformsetting; otherwise the text keeps its existing limits.
        if (!ScaleForPlattform || (ScaleForPlattform && Plattformsetting.Contains(GameSettings.Instance.Default)))
        {
            _text.fontSizeMin = Override? MinimumFontSize :GameSettings.Instance.MinimumDefaultFontSize;
            _text.fontSizeMax =Override? MaximumFontSize : GameSettings.Instance.MaximumDefaultFontSize;
        }

    }
}
