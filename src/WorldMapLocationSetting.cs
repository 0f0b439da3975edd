using UnityEngine;

/// <summary>
/// A place on the world map the player can select, e.g. a scavenging location; its name and
/// description fill the location panel.
/// </summary>
[CreateAssetMenu(fileName = "World Map Location", menuName = "World Map/Location")]
public class WorldMapLocationSetting : ScriptableObject
{
    public TranslationTerm Name;
    public TranslationTerm Description;
    public WorldMapModelSetting Model;
}
