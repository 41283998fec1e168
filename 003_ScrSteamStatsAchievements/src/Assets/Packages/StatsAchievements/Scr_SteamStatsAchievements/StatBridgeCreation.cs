/*
 * Builds the platform stat bridge as a Steam stat, passing back the stat's current value.
 */
using UnityEngine;

namespace Peldedex.Achievements
{
    public static class StatBridgeCreation
    {
        public static StatPlatformBridge Create(StatPlatformIDs ids, out int value)
        {
            return new Steam.SteamStat(ids, out value);
        }
    }
}
