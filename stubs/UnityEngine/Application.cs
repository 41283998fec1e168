// Stand-in for Unity's Application (UnityEngine): data paths under the working directory, version, Quit that ends the
// host, OpenURL that is logged, and the log event.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, OSXPlayer = 1, LinuxPlayer = 13, WindowsEditor = 7, OSXEditor = 0, LinuxEditor = 16, Switch = 32, PS4 = 25, PS5 = 44, XboxOne = 27 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;
        public static event Func<bool> wantsToQuit;

        /// <summary>Host side: the folder that stands for the game's data folder (Unity's &lt;game&gt;_Data).</summary>
        public static string Root = Path.Combine(Directory.GetCurrentDirectory(), "GameData");
        /// <summary>
        /// Creates the folder on each read; Unity's dataPath only reports the path.
        /// </summary>
        public static string dataPath => Ensure(Root);
        public static string persistentDataPath => Ensure(Path.Combine(Root, "persistent"));
        public static string version = "0.1.0";
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string OpenedUrl { get; private set; }

        static string Ensure(string p) { Directory.CreateDirectory(p); return p; }

        internal static void Reset() { logMessageReceived = null; logMessageReceivedThreaded = null; quitting = null; wantsToQuit = null; OpenedUrl = null; }

        internal static void RaiseLog(string text, string stack, LogType type)
        {
            logMessageReceived?.Invoke(text, stack, type);
            logMessageReceivedThreaded?.Invoke(text, stack, type);
        }

        public static void Quit() => Quit(0);
        /// <summary>
        /// exitCode is ignored here; Unity's player exits the process with it.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null && !wantsToQuit()) return;
            quitting?.Invoke();
            StandIn.Engine.Quit();
        }
        public static void OpenURL(string url) { OpenedUrl = url; Debug.Log($"OpenURL: {url}"); }
    }
}
