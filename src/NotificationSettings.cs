/*
 * Holds the asset's data only. A colour lookup goes first by ELogCategory value into
 * CategoryColors, then by ELogSeverity value into that entry's SeverityColors. The remaining
 * fields are NotificationSetting assets that callers pick by field, grouped under the Village and
 * Creature inspector headers.
 */
using System;
using UnityEngine;

/// <summary>
/// The notifications the systems raise by name, and the colours of the notification log per
/// category and severity.
/// </summary>
[CreateAssetMenu(fileName = "Notification Settings", menuName = "Notifications/Notification Settings")]
public class NotificationSettings : ScriptableObject
{
    /// <summary>
    /// Log colours of one category, one pair per severity in ELogSeverity order.
    /// </summary>
    [Serializable]
    public class LogCategorySeverity
    {
        /// <summary>
        /// One background and text colour for a log line of a given severity.
        /// </summary>
        [Serializable]
        public struct ColorPair
        {
            public Color BackgroundColor;
            public Color TextColor;
        }

        /// <summary>
        /// Indexed by the ELogSeverity value of a line's severity.
        /// </summary>
        [EnumArray(typeof(ELogSeverity))]
        public ColorPair[] SeverityColors;
    }

    /// <summary>
    /// Indexed by ELogCategory value; each entry holds that category's severity colours.
    /// </summary>
    [EnumArray(typeof(ELogCategory))]
    public LogCategorySeverity[] CategoryColors;

    /// <summary>
    /// The header only groups fields in the inspector; it changes no data.
    /// </summary>
    [Header("Village")]
    public NotificationSetting NewDay;
    public NotificationSetting Followed;
    public NotificationSetting BuildingConstructed;
    public NotificationSetting BuildingCollapsed;
    public NotificationSetting BuildingCollapsedMultiple;
    /// <summary>
    /// From this many buildings collapsing at once, one BuildingCollapsedMultiple replaces the
    /// single notices.
    /// </summary>
    public int MultipleCollapsedBuildingsThreshold = 3;

    [Header("Creature")]
    public NotificationSetting OnbuAcceptCommand;
    /// <summary>
    /// Reaction, Rejection and State prefixes group the creature notices below.
    /// </summary>
    public NotificationSetting OnbuReactionHighTrust;
    public NotificationSetting OnbuReactionHungry;
    public NotificationSetting OnbuReactionLowHealth;
    public NotificationSetting OnbuReactionLowTrust;
    public NotificationSetting OnbuReactionPoisoned;
    public NotificationSetting OnbuReactionPoop;
    public NotificationSetting OnbuReactionShakeLowTrust;
    public NotificationSetting OnbuReactionSleepy;
    public NotificationSetting OnbuReactionSneeze;
    /// <summary>
    /// The Rejection fields are the refused counterparts of OnbuAcceptCommand.
    /// </summary>
    public NotificationSetting OnbuRejectionAlreadyFollowing;
    public NotificationSetting OnbuRejectionAnnoyed;
    public NotificationSetting OnbuRejectionCannotReachFood;
    public NotificationSetting OnbuRejectionEating;
    public NotificationSetting OnbuRejectionIgnored;
    public NotificationSetting OnbuRejectionLowEnergy;
    public NotificationSetting OnbuRejectionLowFood;
    public NotificationSetting OnbuRejectionLowHealth;
    public NotificationSetting OnbuRejectionLowTrust;
    public NotificationSetting OnbuRejectionNoEnergy;
    public NotificationSetting OnbuRejectionNoFood;
    public NotificationSetting OnbuRejectionTooMuchEnergy;
    public NotificationSetting OnbuRejectionTooMuchFood;
    /// <summary>
    /// One notice per creature state, listed alphabetically like the reaction and rejection fields.
    /// </summary>
    public NotificationSetting OnbuStateDie;
    public NotificationSetting OnbuStateEat;
    public NotificationSetting OnbuStateGetUp;
    public NotificationSetting OnbuStateRest;
    public NotificationSetting OnbuStateRun;
    public NotificationSetting OnbuStateSit;
    public NotificationSetting OnbuStateSleep;
    public NotificationSetting OnbuStateWakeUp;
    public NotificationSetting OnbuStateWalk;
}
