using UnityEngine;

/// <summary>
/// The group of creature missions a mission building is listed under (feed, heal, pet, detox).
/// </summary>
public enum AnimalMissionCategory
{
    Feed,
    Heal,
    Pet,
    Detox
}

/// <summary>
/// A mission the workers of a mission building run for the creature. It takes RequiredResources
/// from the building when it starts, lasts Duration seconds and then applies Outcome. With a world
/// interaction the creature is reached in the world (food throw, doctor balloon).
/// </summary>
[CreateAssetMenu(fileName = "Animal Mission", menuName = "Animal/Mission")]
public class AnimalMission : ScriptableObjectGUID
{
    public TranslationTerm Title;
    public TranslationTerm Description;
    public AnimalMissionCategory Category;

    public ResourceAmount[] RequiredResources = new ResourceAmount[0];
    public Range Duration;
    /// <summary>
    /// Seconds before the mission can be started again.
    /// </summary>
    public float Cooldown;

    public bool ShowAnimation;
    public string AnimationName;
    [Range(0, 1)] public float AnimationMissionProgressTrigger;

    public bool HasWorldInteractionSetting;
    [SerializeReference] public AnimalWorldInteractionSetting InteractionSetting;

    public EventConfiguration Outcome;
}
