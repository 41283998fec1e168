// The start: plays Unity's part for the game. It builds the boot scene, then runs frames; commands come from standard
// input, one a line (wait SECONDS, press ACTION, release ACTION, move X Y, click BUTTON, look, quit). Without input it
// plays a fixed number of seconds.
using System;
using System.Globalization;
using System.IO;
using StandIn;

namespace Host
{
    public static class Program
    {
        public const float SecondsWithoutInput = 10f;

        public static int Main(string[] args)
        {
            Game.Boot();
            TextReader input = Console.IsInputRedirected ? Console.In : null;
            string line;
            bool any = false;
            while (input != null && !Engine.Quitting && (line = input.ReadLine()) != null)
            {
                any = true;
                var output = Game.Command(line);
                if (output != null) Console.WriteLine(output);
            }
            if (!any && !Engine.Quitting) Engine.Run(SecondsWithoutInput);
            Game.Command("quit");
            return 0;
        }
    }

    /// <summary>The host's side of a session: boot, then the device commands. Tests use it too.</summary>
    public static class Game
    {
        /// <summary>A fresh engine with the boot scene of the game built and awake.</summary>
        public static void Boot()
        {
            Engine.Reset();
            Statics.Restart(typeof(GameState).Assembly);
            BootScene.Build();
            Engine.Step();
        }

        /// <summary>Runs one command; returns what it prints, or null.</summary>
        public static string Command(string line)
        {
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return null;
            string arg = parts.Length > 1 ? string.Join(' ', parts, 1, parts.Length - 1) : null;
            switch (parts[0].ToLowerInvariant())
            {
                case "wait": Engine.Run(float.Parse(parts[1], CultureInfo.InvariantCulture)); return null;
                case "press": InputDevices.Press(arg); Engine.Step(); return null;
                case "release": InputDevices.Release(arg); Engine.Step(); return null;
                case "move":
                    InputDevices.SetValue(BootScene.MoveAction, new UnityEngine.Vector2(float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture)));
                    Engine.Step();
                    return null;
                case "click": return UIInput.Click(arg) ? null : $"no button '{arg}' to click";
                case "look": return string.Join(Environment.NewLine, UIInput.Look());
                case "quit": UnityEngine.Application.Quit(); return null;
                default: return $"unknown command: {line}";
            }
        }
    }
}
