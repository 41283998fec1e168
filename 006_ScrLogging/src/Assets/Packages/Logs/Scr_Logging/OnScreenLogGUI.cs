/*
 * Shows Unity's console messages on screen with IMGUI. Each message from
 * Application.logMessageReceived becomes a LogGUI, coloured by its type. Errors and exceptions go
 * into both an error list and the general list; other types go only into the general list. Update
 * trims the general list to the ten newest entries. OnGUI draws a show/hide button and, when
 * shown, a box with a column of errors, each clickable to expand its stack trace, beside the
 * recent messages.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Peldedex.Logs
{
    /// <summary>
    /// Per-message display state; ShowStackTrace flips each time the entry is clicked in the error
    /// column.
    /// </summary>
    public class LogGUI
    {
        public string Text;
        public string StackTrace;
        public bool ShowStackTrace;
        public bool ErrorType;
        public Color CurrentColour;

        public LogGUI(Color startColour, string log, string stackTrace, bool errorType = false)
        {
            Text = log;
            StackTrace = stackTrace;
            CurrentColour = startColour;
            ErrorType = errorType;
        }
    }

    public class OnScreenLogGUI : MonoBehaviour
    {
        /// <summary>
        /// Recent messages of every type, cut back to AMOUNT_OF_LOGS in Update.
        /// </summary>
        private List<LogGUI> _visibleLogs = new List<LogGUI>();
        /// <summary>
        /// Error and exception entries; Update does not trim this list.
        /// </summary>
        private List<LogGUI> _visibleErrors = new List<LogGUI>();
        private const int AMOUNT_OF_LOGS = 10;
        private readonly Color LOG_COLOUR = Color.white;
        private readonly Color WARNING_COLOUR = Color.yellow;
        private readonly Color ERROR_COLOUR = Color.red;
        public bool HideLogs = true;
        private GUIStyle _logStyle;

        private void Start()
        {
            Application.logMessageReceived += AddLog;
        }

        private void AddLog(string log, string stackTrace, LogType type)
        {
            var isError = type == LogType.Error || type == LogType.Exception;
            // Errors and exceptions are always given the error colour here. The same LogGUI
            // instance goes into both lists.
            var logGUI = new LogGUI(isError ? ERROR_COLOUR : DetermineColour(type), log, stackTrace, isError);
            if (isError)
            {
                _visibleErrors.Add(logGUI);
            }

            _visibleLogs.Add(logGUI);
        }

        private Color DetermineColour(LogType type)
        {
            switch (type)
            {
                case LogType.Log: return LOG_COLOUR;
                case LogType.Warning: return WARNING_COLOUR;
                case LogType.Error: return ERROR_COLOUR;
            }

            // Types not matched above, such as Assert, fall back to white.
            return Color.white;
        }

        private void Update()
        {
            if (_visibleLogs.Count > AMOUNT_OF_LOGS)
            {
                // Removes the oldest entries from the front; with 13 entries, RemoveRange(0, 3)
                // leaves the newest 10.
                _visibleLogs.RemoveRange(0, _visibleLogs.Count - AMOUNT_OF_LOGS);
            }
        }

        private void OnGUI()
        {
            // GUI.skin can only be used inside OnGUI, so the style is built on the first call here
            // rather than in Start.
            if (_logStyle == null)
            {
                _logStyle = new GUIStyle(GUI.skin.label);
                _logStyle.fontSize = 12;
            }

            if (HideLogs)
            {
                if (GUILayout.Button("Show On Screen Logs"))
                {
                    HideLogs = false;
                }
            }
            else
            {
                if (GUILayout.Button("Hide On Screen Logs"))
                {
                    HideLogs = true;
                }
            }

            // Checked again after the buttons, so a click that hides the logs takes effect in the
            // same pass.
            if (HideLogs)
            {
                return;
            }

            if (_visibleErrors.Count > 0 || _visibleLogs.Count > 0)
            {
                GUILayout.BeginHorizontal(GUI.skin.box);

                if (_visibleErrors.Count > 0)
                {
                    GUILayout.BeginVertical(GUI.skin.box);

                    foreach (var log in _visibleErrors)
                    {
                        // One style is shared by every entry, so its colour is set just before
                        // each entry is drawn.
                        _logStyle.normal.textColor = log.CurrentColour;
                        if (GUILayout.Button(log.Text, _logStyle))
                        {
                            log.ShowStackTrace = !log.ShowStackTrace;
                        }

                        if (log.ShowStackTrace)
                        {
                            GUILayout.Label(log.StackTrace, _logStyle);
                        }
                    }

                    GUILayout.EndVertical();
                }

                if (_visibleLogs.Count > 0)
                {
                    GUILayout.BeginVertical(GUI.skin.box);

                    foreach (var log in _visibleLogs)
                    {
                        _logStyle.normal.textColor = log.CurrentColour;
                        GUILayout.Label(log.Text, _logStyle);
                    }

                    GUILayout.EndVertical();
                }

                GUILayout.EndHorizontal();
            }
        }
    }
}
