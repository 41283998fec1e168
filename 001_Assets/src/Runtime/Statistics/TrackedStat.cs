/*
 * Keeps one statistic's value in step with the save data, the optional platform stat and the
 * achievements tied to it. Stats calls Initialize once at boot to create the platform bridges.
 * After that, every change goes through the ValueReached setter, which passes the new value on to
 * each of them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Peldedex.Achievements
{
    /// <summary>
    /// A statistic whose value is kept in the save data and mirrored to the platform's stat and achievements.
    /// </summary>
    [Serializable]
    public class TrackedStat
    {
        public delegate void OnStatChangedEvent(int newValue);
        public event OnStatChangedEvent OnStatChanged;

        [SerializeField] private StatPlatformIDs _ids = new StatPlatformIDs();
        [SerializeField] private List<TrackedAchievement> _achievements = new List<TrackedAchievement>();

        private StatPlatformBridge _platformStat;
        private int _valueReached;

        public string Key => _ids.InternalID;

        public int ValueReached
        {
            get
            {
                return _valueReached;
            }
            set
            {
                // Setting the current value again does nothing: no save, no platform push, no
                // event.
                if (_valueReached == value)
                {
                    return;
                }

                _valueReached = value;
                SaveData.SetInt(Key, value);

                if (_platformStat != null)
                {
                    _platformStat.SetStat(value);
                }

                // Achievements get the value after the platform stat, and listeners are told only
                // after all of them.
                foreach (TrackedAchievement achievement in _achievements)
                {
                    achievement.UpdateProgress(value);
                }

                OnStatChanged?.Invoke(value);
            }
        }

        public void Initialize(bool isPlatformAvailable)
        {
            // Without the platform, the stat bridge and every achievement bridge stay null, so
            // changes are only saved locally.
            if (!isPlatformAvailable)
            {
                return;
            }

            if (!string.IsNullOrEmpty(_ids.SteamID))
            {
                // The bridge creation writes the starting value straight into the backing field
                // and skips the setter, so nothing is saved or raised for it.
                _platformStat = StatBridgeCreation.Create(_ids, out _valueReached);
            }

            // Achievements are set up even when the stat itself has no platform id.
            foreach (TrackedAchievement achievement in _achievements)
            {
                achievement.Initialize();
            }
        }

        /// <summary>An achievement unlocked once its stat reaches a value.</summary>
        [Serializable]
        public class TrackedAchievement
        {
            [SerializeField] private StatPlatformIDs _ids = new StatPlatformIDs();
            [SerializeField] private int _valueToReach = 1;

            private AchievementPlatformBridge _platformAchievement;
            private bool _hasAchieved;

            public void Initialize()
            {
                _platformAchievement = AchievementBridgeCreation.Create(_ids, out int _, out _hasAchieved);
            }

            public void UpdateProgress(int value)
            {
                if (_platformAchievement == null)
                {
                    return;
                }

                _platformAchievement.SetStat(value);

                // The flag takes the result of Unlock, so an unlock that returns false is tried
                // again on the next change. With the default threshold of 1, going from 0 to 1
                // triggers it.
                if (!_hasAchieved && value >= _valueToReach)
                {
                    _hasAchieved = _platformAchievement.Unlock();
                }
            }
        }
    }
}
