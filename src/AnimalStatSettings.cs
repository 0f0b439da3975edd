/*
 * Holds the creature's tuning as one asset made from the Animal menu. It names which stat assets
 * fill the health, heartbeat, hunger, energy, poison and other roles, and gives per-heartbeat
 * gains and losses, thresholds, reaction intervals, animation curves, ending limits and
 * world-interaction prefabs. HeartbeatTrend pairs a target rate with a trend speed. Nothing here
 * computes anything; every value is read by other systems.
 */
using System;
using UnityEngine;

/// <summary>
/// How fast the creature's heartbeat moves towards TargetBpm in one movement state.
/// </summary>
[Serializable]
public struct HeartbeatTrend
{
    public float TargetBpm;
    public float TrendSpeed;
}

/// <summary>
/// The creature's upkeep: which stat is which, what each heartbeat changes, the thresholds its
/// behaviour and trust react to, and its reactions.
/// </summary>
[CreateAssetMenu(fileName = "Animal Stat Settings", menuName = "Animal/Stat Settings")]
public class AnimalStatSettings : ScriptableObject
{
    /// <summary>
    /// Header attributes only group the fields in the Unity inspector and do not change what is
    /// stored.
    /// </summary>
    [Header("Stats")]
    public AnimalStatSetting HealthStat;
    public AnimalStatSetting HeartbeatStat;
    public AnimalStatSetting HungerStat;
    public AnimalStatSetting EnergyStat;
    public AnimalStatSetting PoisonStat;
    public AnimalStatSetting AnimalSpeed;
    public AnimalStatSetting TrustStat;
    public AnimalStatSetting AnimalDung;
    public AnimalStatSetting AnimalSneeze;

    [Header("Heartbeat")]
    [EnumArray(typeof(AnimalMovementState))]
    public HeartbeatTrend[] HeartbeatTrends;

    [Header("Hunger")]
    public float HungerDamagePerHeartbeat;
    /// <summary>
    /// Only this hunger value has a field initializer (1), so a new asset starts with 1 here and 0
    /// in the other hunger fields.
    /// </summary>
    public float FoodProcessedToPoop = 1f;
    public float HungerThresholdToTakeDamage;
    public float HungerHealthDamagePerHeartbeat;
    public float HungerTrustDamagePerHeartbeat;
    public float HungerThresholdPositive;
    public float HungerTrustGainPerHeartbeat;
    /// <summary>
    /// Starting and stopping self-eating are two separate thresholds and can be set to different
    /// values.
    /// </summary>
    public float HungerThresholdToEatByItself;
    public float HungerThresholdToStopEatByItself;
    public float HungerThresholdToLooseTrust;
    public float HungerOverrideTrustDamage;

    [Header("Energy")]
    public float EnergyDamagePerHeartbeat;
    public float EnergyRunningDamagePerHeartbeat;
    public float EnergyIncreasePerHeartbeatSleeping;
    public float EnergyThresholdToTakeDamage;
    public float EnergyHealthDamagePerHeartbeat;
    public float EnergyTrustDamagePerHeartbeat;
    public float EnergyThresholdPositive;
    public float EnergyTrustGainPerHeartbeat;
    /// <summary>
    /// Sleeping likewise has separate start and stop thresholds.
    /// </summary>
    public float EnergyThresholdToStartSleeping;
    public float EnergyThresholdToStopSleeping;
    public float EnergyThresholdToStopMoving;
    public float EnergyOverrideTrustDamage;
    public float EnergyTimeToRestIfToldTo;

    [Header("Health")]
    public float HealthGainPerHeartbeatResting;
    public float HealthGainPerHeartbeatSleeping;
    public float HealthThresholdPositive;
    public float HealthTrustGainPerHeartbeat;
    public float HealthThresholdToTakeDamage;
    public float HealthTrustDamagePerHeartbeat;
    public float HealthThresholdToStopMoving;

    [Header("Poison")]
    public float PoisonThresholdToTakeDamage;
    public float PoisonHealthDamage;
    public float PoisonTrustDamage;
    public float PoisonThresholdToInfectPlants;
    public float InfectProbability;
    public Range PoisonPlantSpawnInterval;
    public OccupantSettings[] PoisonPlantOccupants;

    [Header("Trust")]
    public float CombinedHealthThreshold;
    public float CombinedHungerThreshold;
    public float CombinedEnergyThreshold;
    public float CombinedPoisonThreshold;
    public float CombinedTrustGainPerHeartbeat;
    public float WakeUpTrustDamage;
    public float LowTrustShakeThreshold;
    public Range LowTrustShakeInterval;

    [Header("Commands")]
    public float CommandListeningTime;
    public float CommandRejectedCooldown;
    public int HornCommandSpamCount;
    public float HornCommandSpamTrustDamage;

    [Header("Reactions")]
    public float TrustReactionThresholdLow;
    public float TrustReactionThresholdHigh;
    public Range TrustReactionInterval;
    public float EnergyReactionThreshold;
    public Range EnergyReactionInterval;
    public float HungerReactionThreshold;
    public Range HungerReactionInterval;
    public float PoisonReactionThreshold;
    public Range PoisonReactionInterval;
    public float HealthReactionThreshold;
    public Range HealthReactionInterval;

    [Header("Animation")]
    public AnimationCurve HealthToHurtAnimationCurve;
    public AnimationCurve TrustToEmotionCurve;
    public AnimationCurve OnbuSpeedAnimationEasing;

    [Header("Endings")]
    public OccupantSettings[] ParasiteBuildings;
    /// <summary>
    /// The two endings use opposite limits on the same three measures: trust, parasite building
    /// count and productivity.
    /// </summary>
    public float VillagerEndingMaxTrust;
    public int VillagerEndingMinParasiteBuildingAmount;
    public float VillagerEndingMinProductivity;
    public float OnbuEndingMinTrust;
    public int OnbuEndingMaxParasiteBuildingAmount;
    public float OnbuEndingMaxProductivity;

    [Header("World interactions")]
    public float FoodThrowStartDelay;
    /// <summary>
    /// AnimalWorldInteraction.LoadAndInstantiate clones these prefabs to restore a saved food throw
    /// or doctor balloon, so an unassigned prefab makes loading that kind fail.
    /// </summary>
    public OnbuFoodThrow FoodThrowPrefab;
    public OnbuDoctorBalloon DoctorBallonPrefab;
}
