/*
 * Abstract contract for setting and reading one integer stat, plus a shared warning text for when
 * no id was given.
 */
using UnityEngine;

namespace Peldedex.Achievements
{
    public abstract class StatPlatformBridge
    {
        public const string INVALID_ID_WARNING = "Failed setting up achievement since No Id was provided. This is only fine if we are testing achievements.";

        public abstract void SetStat(int value);
        public abstract bool TryGetStat(out int currentValue);
    }
}
