/*
 * Wraps one Steam achievement keyed by the Steam ID from the given IDs, reading its stat value and
 * achieved state at construction and writing through SteamUserStats. Without an ID every member
 * returns early: reads give zero or false, and Unlock reports success without touching Steam. Each
 * write that goes through is followed by StoreStats so Steam keeps the change.
 */
using Peldedex.Logs;
using System;
using Steamworks;
namespace Peldedex.Achievements.Steam {
    public class SteamAchievement : AchievementPlatformBridge {
        //
        // Data
        //
        private string _id = String.Empty;

        //
        // Lifecycle
        //
        public SteamAchievement(StatPlatformIDs ids, out int value, out bool hasAchieved) {
            if (ids != null) {
                _id = ids.SteamID;

                // A failed lookup only logs a warning, so construction still completes and the
                // second lookup still runs.
                if (!TryGetStat(out value)) {
                    Log.PostWarning("Failed to get steam stat value for id {0}", _id);
                }
                if (!TryGetIsAchieved(out hasAchieved)) {
                    Log.PostWarning("Failed to get achieved status for id {0}", _id);
                }
            }
            else {
                value = 0;
                hasAchieved = false;
                Log.PostWarning("Failed setting up achievement since No Id was provided. This is only fine if we are testing achievements.");
            }
        }

        //
        // Interface Implementation
        //
        public override bool Unlock() {
            bool complete = true;
            // With no ID there is nothing to unlock, so the call counts as complete.
            if (string.IsNullOrEmpty(_id) == false) {
                complete = SteamUserStats.SetAchievement(_id);
                if (complete) {
                    StoreStats();
                }
            }
            return complete;
        }

        public override bool TryGetIsAchieved(out bool hasAchieved) {
            if (string.IsNullOrEmpty(_id)) {
                hasAchieved = false;
                return false;
            }
            return SteamUserStats.GetAchievement(_id, out hasAchieved);
        }

        public override void SetStat(int value) {
            if (string.IsNullOrEmpty(_id))
                return;

            SteamUserStats.SetStat(_id, value);
            // Storing right after setting sends the new value on to Steam.
            StoreStats();
        }

        public override bool ShowAchievementProgress(int value, int max) {
            if (string.IsNullOrEmpty(_id)) {
                return false;
            }
            // The casts to uint reinterpret the ints, so callers pass non-negative progress and
            // maximum values.
            return SteamUserStats.IndicateAchievementProgress(_id, (uint)value, (uint)max);
        }

        public override bool TryGetStat(out int value) {
            if (string.IsNullOrEmpty(_id)) {
                value = 0;
                return false;
            }
            return SteamUserStats.GetStat(_id, out value);
        }

        //
        // Methods
        //
        private void StoreStats() {
            SteamUserStats.StoreStats();
        }
    }
}
