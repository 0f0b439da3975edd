using UnityEngine;

/// <summary>
/// An event at a place of the world map: what happens when the creature gets there (Event) and
/// the stat supplies it offers while the creature stays.
/// </summary>
[CreateAssetMenu(fileName = "Biome Event", menuName = "World Map/Biome Event")]
public class BiomeEventSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public TranslationTerm Description;

    public EventConfiguration Event;
    public AnimalStatResources AnimalStatResources;
}
