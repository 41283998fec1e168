/*
 * Adds achievement operations to the stat contract: unlocking, reading unlocked state through an
 * out parameter, and showing progress toward a maximum.
 */
using UnityEngine;

namespace Peldedex.Achievements
{
    public abstract class AchievementPlatformBridge : StatPlatformBridge
    {
        public abstract bool Unlock();
        public abstract bool TryGetIsAchieved(out bool isAchieved);
        public abstract bool ShowAchievementProgress(int currentValue, int max);
    }
}
