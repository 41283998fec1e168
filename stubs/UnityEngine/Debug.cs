// Stand-in for Unity's Debug and the log side of Application (UnityEngine): writes to the console and raises
// Application.logMessageReceived, as the player does.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        /// <summary>Host side: where log lines go (the console by default; tests may collect them).</summary>
        public static Action<string> Sink = Console.WriteLine;

        static void Write(LogType type, string text, string stack)
        {
            Sink?.Invoke(type == LogType.Log ? text : $"[{type}] {text}");
            Application.RaiseLog(text, stack ?? "", type);
        }
        public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null", Environment.StackTrace);
        /// <summary>
        /// The context object is ignored here; Unity uses it to link the console entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null", Environment.StackTrace);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null", Environment.StackTrace);
        public static void LogError(object message, Object context) => LogError(message);
        /// <summary>Host side: how many stack frames an exception's line shows (0: none).</summary>
        public static int ExceptionFrames = 3;
        public static void LogException(Exception exception)
        {
            var frames = (exception.StackTrace ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var where = ExceptionFrames > 0 && frames.Length > 0 ? " @" + string.Join(" <", System.Linq.Enumerable.Take(frames, ExceptionFrames)).Replace("   at ", " ") : "";
            Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}{where}", exception.StackTrace);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", Environment.StackTrace); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message?.ToString(), Environment.StackTrace); }
        /// <summary>
        /// DrawLine and DrawRay draw nothing here; Unity shows the lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f) { }
    }
}
