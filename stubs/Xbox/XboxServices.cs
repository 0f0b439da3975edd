// Stand-in for the Microsoft GDK's Unity helpers (Microsoft.Xbox.Services, .Marketplace, Microsoft.Xbox.Gdk); no Xbox Live here, unlocks are recorded locally.
using System.Collections.Generic;
using UnityEngine;

namespace Microsoft.Xbox.Gdk
{
    /// <summary>The title's achievement state on this machine.</summary>
    public static class XblAchievements
    {
        public static readonly HashSet<string> Unlocked = new HashSet<string>();

        public static void UpdateAchievement(string achievementId, uint percentComplete)
        {
            if (percentComplete >= 100 && Unlocked.Add(achievementId))
                Debug.Log("[Xbox] achievement unlocked: " + achievementId);
        }
    }
}

namespace Microsoft.Xbox.Services
{
    public static class Helpers
    {
        public static void UnlockAchievement(string achievementId) => Gdk.XblAchievements.UpdateAchievement(achievementId, 100);
    }
}

namespace Microsoft.Xbox.Services.Marketplace
{
    /// <summary>Store license checks: the game names the namespace but calls nothing in it.</summary>
    public static class StoreLicense { }
}
