// Stand-in for Steamworks.NET (Steamworks) and its SteamManager: the Steam client is a device here. SteamAPI starts,
// stats and achievements are kept in memory, StoreStats succeeds, callbacks register and the host raises them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>
        /// StoreStats here only counts its calls and returns true, and nothing posts
        /// UserStatsStored_t; Steam uploads the stats to its servers and reports the result through
        /// that callback. SetStat, SetAchievement and IndicateAchievementProgress also accept any
        /// non-empty name, where Steam returns false for a name the app does not define.
        /// </summary>
        internal static bool _initialized;
        public static bool Init() => _initialized = StandIn.Steam.Running;
        public static bool IsSteamRunning() => StandIn.Steam.Running;
        public static void RunCallbacks() => StandIn.Steam.Dispatch();
        public static void Shutdown() => _initialized = false;
    }

    public static class SteamUtils
    {
        public static bool IsSteamRunningOnSteamDeck() => StandIn.Steam.OnSteamDeck;
    }

    public static class SteamUserStats
    {
        public static bool GetStat(string pchName, out int pData)
        {
            StandIn.Steam.Stats.TryGetValue(pchName ?? "", out pData);
            return !string.IsNullOrEmpty(pchName);
        }
        public static bool SetStat(string pchName, int nData)
        {
            if (string.IsNullOrEmpty(pchName)) return false;
            StandIn.Steam.Stats[pchName] = nData;
            return true;
        }
        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = pchName != null && StandIn.Steam.Achievements.Contains(pchName);
            return !string.IsNullOrEmpty(pchName);
        }
        public static bool SetAchievement(string pchName)
        {
            if (string.IsNullOrEmpty(pchName)) return false;
            StandIn.Steam.Achievements.Add(pchName);
            return true;
        }
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            if (string.IsNullOrEmpty(pchName)) return false;
            StandIn.Steam.Progress[pchName] = (nCurProgress, nMaxProgress);
            return true;
        }
        public static bool StoreStats() { StandIn.Steam.StoreCount++; return true; }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    internal interface ICallback { void Invoke(object data); }

    public sealed class Callback<T> : ICallback, IDisposable
    {
        public delegate void DispatchDelegate(T param);
        readonly DispatchDelegate _func;
        Callback(DispatchDelegate func) { _func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var c = new Callback<T>(func);
            StandIn.Steam.Callbacks.Add(c);
            return c;
        }

        void ICallback.Invoke(object data) { if (data is T t) _func?.Invoke(t); }
        public void Unregister() => StandIn.Steam.Callbacks.Remove(this);
        public void Dispose() => Unregister();
    }
}

/// <summary>Steamworks.NET's SteamManager: starts SteamAPI, runs its callbacks each frame and shuts it down. Created on first use.</summary>
public class SteamManager : MonoBehaviour
{
    static SteamManager s_instance;
    bool m_bInitialized;

    protected static SteamManager Instance => s_instance ? s_instance : new GameObject("SteamManager").AddComponent<SteamManager>();
    public static bool Initialized => Instance.m_bInitialized;

    protected virtual void Awake()
    {
        if (s_instance) { Destroy(gameObject); return; }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        m_bInitialized = Steamworks.SteamAPI.Init();
    }

    protected virtual void Update() { if (m_bInitialized) Steamworks.SteamAPI.RunCallbacks(); }

    protected virtual void OnDestroy()
    {
        if (s_instance != this) return;
        s_instance = null;
        if (m_bInitialized) Steamworks.SteamAPI.Shutdown();
    }
}

namespace StandIn
{
    /// <summary>Host side of the Steam stand-in: what the client holds, and raising its callbacks.</summary>
    public static class Steam
    {
        public static bool Running = true;
        public static bool OnSteamDeck;
        public static readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
        public static readonly HashSet<string> Achievements = new HashSet<string>();
        public static readonly Dictionary<string, (uint current, uint max)> Progress = new Dictionary<string, (uint, uint)>();
        public static int StoreCount;
        internal static readonly List<Steamworks.ICallback> Callbacks = new List<Steamworks.ICallback>();
        static readonly Queue<object> _pending = new Queue<object>();

        static Steam()
        {
            Engine.ResetHooks += () =>
            {
                Stats.Clear(); Achievements.Clear(); Progress.Clear(); Callbacks.Clear(); _pending.Clear();
                StoreCount = 0; Running = true; OnSteamDeck = false; Steamworks.SteamAPI._initialized = false;
            };
        }

        /// <summary>Queues a callback; registered Callback&lt;T&gt;s receive it at the next SteamAPI.RunCallbacks (SteamManager.Update).</summary>
        public static void Raise<T>(T data) => _pending.Enqueue(data);

        /// <summary>The user opens (true) or closes (false) the Steam overlay.</summary>
        public static void Overlay(bool active) => Raise(new Steamworks.GameOverlayActivated_t { m_bActive = (byte)(active ? 1 : 0) });

        internal static void Dispatch()
        {
            while (_pending.Count > 0)
            {
                var data = _pending.Dequeue();
                foreach (var c in Callbacks.ToArray()) c.Invoke(data);
            }
        }
    }
}
