/*
 * Builds the platform achievement bridge as a Steam achievement, passing back its stat value and
 * achieved flag.
 */
using UnityEngine;

namespace Peldedex.Achievements
{
    public static class AchievementBridgeCreation
    {
        public static AchievementPlatformBridge Create(StatPlatformIDs ids, out int value, out bool hasAchieved)
        {
            return new Steam.SteamAchievement(ids, out value, out hasAchieved);
        }
    }
}
