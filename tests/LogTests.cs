/*
 * Checks the logging components by adding each to a new GameObject, stepping the engine once so it
 * starts, posting through the static Log calls and then inspecting either the log file or what
 * ImGui drew.
 */
using System.IO;
using Peldedex.Logs;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    // Job 69: the log is buffered and written on quit; errors are collected for the on-screen overlay.
    public class LogTests : Session
    {
        [Fact]
        public void LogIsBufferedAndWrittenOnQuit()
        {
            new GameObject("Log").AddComponent<Log>();
            Engine.Step();
            Log.PostLog("beat {0}", 4);
            Log.PostError("boss missing");
            Application.Quit();

            // Read straight after Quit, so both posts must already be in the file under
            // Application.dataPath by then.
            var lines = File.ReadAllText(Path.Combine(Application.dataPath, Log.LOG_PATH));
            Assert.Contains("beat 4", lines);
            Assert.Contains("boss missing", lines);
        }

        [Fact]
        public void OnScreenOverlayShowsErrorsWhenOpened()
        {
            var gui = new GameObject("OnScreenLog").AddComponent<OnScreenLogGUI>();
            Engine.Step();
            Log.PostWarning("slow frame");
            Log.PostError("pool empty");
            Engine.Step();
            // Errors stay off screen until the overlay is opened.
            Assert.DoesNotContain("pool empty", ImGui.Drawn);

            ImGui.Click("Show On Screen Logs");
            Engine.Step();
            Engine.Step();
            Assert.Contains(ImGui.Drawn, line => line.Contains("pool empty"));
        }
    }
}
