/*
 * Collects references to settings assets for monuments, resources, animal missions, a farm, an air
 * well, trees and a notification into one asset, so other code can reach them through a single
 * reference.
 */
using UnityEngine;

/// <summary>
/// Doesnt denote any save state, an abstraction representation
/// </summary>

[CreateAssetMenu(menuName = "Player/Settings/AchievementSettings")]
public class AchievementSettings : ScriptableObject
{
    public OccupantSettings VillagerMonument;
    public OccupantSettings OnbuMonument;
    public OccupantSettings SurvivalMonument;
    public ResourceSetting BlackPudding;
    public AnimalMission PetMission;
    public AnimalMission TrebuchetMission;
    public AnimalMission HealMission;
    public AnimalMission DetoxMission;
    public OccupantSettings Farm;
    public OccupantSettings AirWell;
    public ResourceSetting Berry;
    /// <summary>
    /// Unlike the single-reference fields, this holds any number of tree settings.
    /// </summary>
    public OccupantSettings[] Trees;
    public NotificationSetting TestNotification;
}
