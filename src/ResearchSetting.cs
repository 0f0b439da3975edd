using UnityEngine;

/// <summary>
/// One research of the tech tree. It needs all of RequiredResearch, costs KnowledgeCost knowledge
/// and takes Duration seconds at research speed 1; when done it unlocks UnlockedOccupants (and the
/// recipes that name it). Tier and position place it in the tree of its category.
/// </summary>
[CreateAssetMenu(fileName = "Research", menuName = "Research")]
public class ResearchSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public TranslationTerm Description;
    public Sprite Icon;

    public ResearchCategory Category = ResearchCategory.Village;
    public int ResearchTier;
    public float ComputedHorizontalPosition;
    public int RecommendationOrder;

    public int KnowledgeCost;
    public float Duration = 60f;

    public ResearchSetting[] RequiredResearch = new ResearchSetting[0];
    public OccupantSettings[] UnlockedOccupants = new OccupantSettings[0];

    public string GetName()
    {
        return Name.ToString();
    }

    public string GetDescription()
    {
        return Description.ToString();
    }

    public Sprite GetIcon()
    {
        return Icon;
    }

    public float GetDuration()
    {
        return Duration;
    }
}
