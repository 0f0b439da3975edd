/*
 * Saves, loads and resets keyboard bindings for every Rewired player, and builds the list of
 * rebindable actions. The file holds a version number on its first line, then one JSON keyboard
 * map per line. LoadSettings applies those maps only when the version matches. A different version
 * or an exception loads the default keyboard maps instead. Unless it returns early, LoadSettings
 * then rebuilds KeyBinds through InitKeybinds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QFSW.QC;
using Rewired;
using UnityEngine;

public class KeybindSettings
{
    [HideInInspector]
    public List<Keybind> KeyBinds;

    private const string KeyBindFileName = "controls.json";
    /// <summary>
    /// Written as the file's first line; a file carrying any other value is discarded in favour of
    /// default maps.
    /// </summary>
    private const int Version = 7;

    public void SaveSettings()
    {
        try
        {
            var filePath = Path.Combine(Application.persistentDataPath, KeyBindFileName);
            // Nothing is written if the persistent data folder is missing, and any exception
            // during writing is swallowed, so a failed save leaves no message.
            if (Directory.Exists(Application.persistentDataPath))
            {
                using var writer = new StreamWriter(filePath, false);
                writer.WriteLine(Version);
                foreach (var player in ReInput.players.Players)
                {
                    var PlayerSaved = player.GetSaveData(true);
                    // Only keyboard maps are written, one JSON string per line; with several
                    // players, all their maps go into the same file in player order.
                    foreach (var keyboardData in PlayerSaved.keyboardMapSaveData)
                    {
                        writer.WriteLine(keyboardData.map.ToJsonString());
                    }
                }
            }
        }
        catch
        {
            // ignored
        }
    }

    public void LoadSettings()
    {
        // In this early return KeyBinds is not rebuilt either, so it keeps whatever an earlier
        // InitKeybinds produced, or null.
        if(ReInput.isReady is false || GameSettings.Instance.Default.InputDevice != InputDeviceType.KeyboardMouse)
            return;
        
        try
        {
            var filePath = Path.Combine(Application.persistentDataPath, KeyBindFileName);
            if (File.Exists(filePath))
            {
                using var reader = new StreamReader(filePath);

                // A missing, non-numeric or different first line falls to the else branch and
                // resets to defaults.
                if (int.TryParse(reader.ReadLine(), out int SettingsVersion) && SettingsVersion == Version)
                {
                    var keys = new List<string>();
                    // All map lines are read first so the same set can be applied to each player.
                    while(!reader.EndOfStream)
                    {
                        keys.Add(reader.ReadLine());
                    }
                    foreach (var player in ReInput.players.Players)
                    {
                        // Clearing first stops the loaded maps from stacking on top of the ones
                        // already assigned.
                        player.controllers.maps.ClearMaps(ControllerType.Keyboard, true);
                        foreach (var key in keys)
                        {
                            player.controllers.maps.AddMapFromJson(ControllerType.Keyboard, 0, key);
                        }
                    }
                }
                else
                {
                    Debug.LogWarning("Keybindings reset due to new setting version");
                    ResetToDefault();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            Debug.LogError("Could not load keybinds -> reverting");
            ResetToDefault();
        }
        // Reached after a successful load, a version reset, an exception reset, or when no file
        // exists.
        InitKeybinds();
    }

    public void InitKeybinds()
    {
        // The list is rebuilt from scratch on each call by walking every map category and its
        // actions.
        KeyBinds = new List<Keybind>();
        foreach (var mapCategory in ReInput.mapping.MapCategories)
        {
            foreach (var action in ReInput.mapping.ActionsInCategory(mapCategory.name))
            {
                if (!action.userAssignable)
                    continue;

                switch (action.type)
                {
                    // An axis yields two entries, positive then negative, so each direction can be
                    // rebound separately. A button yields one positive entry. Other action types
                    // and actions that are not user-assignable yield none; a category with one
                    // axis and one button gives three entries.
                    case InputActionType.Axis:
                        KeyBinds.Add(new Keybind(action, AxisRange.Positive, mapCategory.id));
                        KeyBinds.Add(new Keybind(action, AxisRange.Negative, mapCategory.id));
                        break;
                    case InputActionType.Button:
                        KeyBinds.Add(new Keybind(action, AxisRange.Positive, mapCategory.id));
                        break;
                }
            }
        }
    }

    /// <summary>
    /// KeyBinds is not rebuilt here, so callers that need the list must call InitKeybinds
    /// themselves.
    /// </summary>
    public void ResetToDefault()
    {
        foreach (var player in ReInput.players.Players)
        {
            player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
        }
    }
}
