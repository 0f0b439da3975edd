/*
 * Describes one difficulty mode: display text and image, its BiomeSpawnSettings, and flags for
 * tutorial, default choice and research hints.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Difficulty Setting", menuName = "Difficulty Mode")]
public class DifficultyModeSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public TranslationTerm Description;
    public Sprite Image;

    public BiomeSpawnSettings SpawnSettings;

    public bool CanHaveTutorial;
    public bool IsDefault;
    public bool ShowResearchHints;
}
