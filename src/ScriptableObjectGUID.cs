using UnityEngine;

/// <summary>
/// Base of the setting assets that saves refer to. ID is the asset's index in its list on
/// Settings (set by Settings.InitAfterGameStart); PersistentGUID stays the same across builds, so
/// a save can find the asset again when the lists change.
/// </summary>
public class ScriptableObjectGUID : ScriptableObject
{
    public short ID;
    public string PersistentGUID;
}
