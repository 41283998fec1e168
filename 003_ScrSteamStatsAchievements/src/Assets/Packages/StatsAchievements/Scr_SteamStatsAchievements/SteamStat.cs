/*
 * Wraps one Steam stat named by the IDs' Steam ID, reading its value at construction and writing
 * changes through SteamUserStats, storing after each set.
 */
using Peldedex.Logs;
using System;
using Steamworks;
namespace Peldedex.Achievements.Steam {
    public class SteamStat : StatPlatformBridge {
        //
        // Data
        //
        private string _id = String.Empty;

        //
        // Lifecycle
        //
        public SteamStat(StatPlatformIDs ids, out int value) {
            // The IDs are used with no null check here, so callers must pass non-null IDs.
            _id = ids.SteamID;
            if (!TryGetStat(out value)) {
                Log.PostWarning("Failed to get steam stat value for id {0}", _id);
            }
        }

        //
        // Interface Implementation
        //
        public override void SetStat(int value) {
            SteamUserStats.SetStat(_id, value);
            StoreStats();
        }

        public override bool TryGetStat(out int currentValue) {
            return SteamUserStats.GetStat(_id, out currentValue);
        }

        //
        // methods
        //
        private void StoreStats() {
            SteamUserStats.StoreStats();
        }
    }
}
