/*
 * Static Post methods build a message, optionally prefixed with the calling object's GameObject
 * name and type, and pass it to Unity's Debug.Log, LogWarning or LogError. String.Format runs only
 * when arguments are given. A Log component in the scene listens to Application.logMessageReceived
 * from Start onward and survives scene loads. It keeps every message in memory with a four-decimal
 * timestamp, plus the stack trace for errors and exceptions. On application quit it writes the
 * collected lines to a text file under Application.dataPath. The static methods need no Log
 * instance, but recording to file does.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Peldedex.Logs
{
    public class Log : MonoBehaviour
    {
        public const string LOG_PATH = "Logs.txt";
        /// <summary>
        /// Grows for the whole life of the component; entries are never removed and are only
        /// written out at quit.
        /// </summary>
        private List<string> _logs = new List<string>();

        private void Start()
        {
            // Keeps this object across scene loads so messages from later scenes are still
            // collected.
            DontDestroyOnLoad(gameObject);
            Application.logMessageReceived += HandleApplicationLog;
        }

        private void HandleApplicationLog(string message, string stack, LogType logType)
        {
            // Example: the message "Hi" received at 3.5 seconds becomes "3.5000 :: Hi".
            var logEntry = Time.time.ToString("F4") + " :: " + message;
            if (logType == LogType.Error || logType == LogType.Exception)
            {
                // Only errors and exceptions keep the stack trace; logs, warnings and other types
                // store the message alone.
                logEntry += "\n" + stack;
            }

            _logs.Add(logEntry);
        }

        private void OnApplicationQuit()
        {
            SaveLogs();
        }

        private void SaveLogs()
        {
            try
            {
                // WriteAllLines replaces any existing file, one entry per line; entries with stack
                // traces span several lines.
                File.WriteAllLines(Application.dataPath + "/" + LOG_PATH, _logs.ToArray());
            }
            catch (Exception e)
            {
            }
        }

        [HideInCallstack]
        public static void PostLog(MonoBehaviour obj, string log, params object[] vars)
        {
            PostLog(GatherObjectInfo(obj) + log, vars);
        }

        [HideInCallstack]
        public static void PostLog(string log, params object[] vars)
        {
            // With no arguments the text skips string.Format, so literal braces in a plain message
            // do not cause a format error.
            if (vars.Length > 0)
            {
                log = string.Format(log, vars);
            }

            DebugLog(log);
        }

        [HideInCallstack]
        public static void PostWarning(MonoBehaviour obj, string log, params object[] vars)
        {
            PostWarning(GatherObjectInfo(obj) + log, vars);
        }

        [HideInCallstack]
        public static void PostWarning(string log, params object[] vars)
        {
            if (vars.Length > 0)
            {
                log = string.Format(log, vars);
            }

            WarningLog(log);
        }

        [HideInCallstack]
        public static void PostError(MonoBehaviour obj, string log, params object[] vars)
        {
            PostError(GatherObjectInfo(obj) + log, vars);
        }

        [HideInCallstack]
        public static void PostError(string log, params object[] vars)
        {
            if (vars.Length > 0)
            {
                log = string.Format(log, vars);
            }

            ErrorLog(log);
        }

        private static string GatherObjectInfo(MonoBehaviour mono)
        {
            // Example: a Mover component on a GameObject named Player gives the prefix "Player >
            // Mover > ", with the type shown by its full name.
            return string.Format("{0} > {1} > ", mono.gameObject.name, mono.GetType().ToString());
        }

        [HideInCallstack]
        private static void DebugLog(string log)
        {
            Debug.Log(log);
        }

        [HideInCallstack]
        private static void WarningLog(string log)
        {
            Debug.LogWarning(log);
        }

        [HideInCallstack]
        private static void ErrorLog(string log)
        {
            Debug.LogError(log);
        }
    }
}
