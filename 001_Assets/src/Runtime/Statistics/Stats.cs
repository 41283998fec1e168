using System.Collections.Generic;
using Peldedex.Logs;
using UnityEngine;

namespace Peldedex.Achievements
{
    /// <summary>
    /// Persistent owner of the tracked statistics: creates their platform bridges at boot and hands them out by key.
    /// </summary>
    public class Stats : MonoBehaviour
    {
        #region Definitions and Variables
        [SerializeField] private List<TrackedStat> _trackedStats = new List<TrackedStat>();

        private Dictionary<string, TrackedStat> _statsByKey = new Dictionary<string, TrackedStat>();

        public static Stats Instance { get; private set; }
        #endregion

        #region Unity Functions
        private void Awake()
        {
            if (Instance != null)
            {
                this.PostWarning("Stats instance already existed, destroying the latter.");
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            bool isPlatformAvailable = SteamManager.Initialized;
            if (!isPlatformAvailable)
            {
                this.PostWarning("Steam is not initialized, stats and achievements are only tracked locally.");
            }

            foreach (TrackedStat trackedStat in _trackedStats)
            {
                trackedStat.Initialize(isPlatformAvailable);
                _statsByKey[trackedStat.Key] = trackedStat;
            }
        }

        private void Start()
        {
            // The save data is loaded by now, reading through the helper lines the tracked values up with it.
            foreach (TrackedStat trackedStat in _trackedStats)
            {
                StatisticsHelper.GetInt(trackedStat.Key);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
        #endregion

        public bool TryGetStat(string key, out TrackedStat trackedStat)
        {
            return _statsByKey.TryGetValue(key, out trackedStat);
        }
    }
}
