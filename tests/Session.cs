using System;
using System.IO;
using Xunit;

// The plug-in's state is static (Harmony patches, the target), so one game runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PinGPS.Tests
{
    /// <summary>One game in a fresh game folder: the host loads the plug-in and enters world 1.</summary>
    internal sealed class Session : IDisposable
    {
        internal const string ConfigPath = "BepInEx/config/velsavik.valheim.pingps.cfg";
        private readonly StringWriter _out = new StringWriter();
        private readonly TextWriter _console = System.Console.Out;
        private int _read;

        internal Session(string settings = null)
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("pingps").FullName);
            if (settings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
                File.WriteAllText(ConfigPath, settings);
            }
            System.Console.SetOut(_out);
            Game = new Game();
            Loaded = Run();
        }

        internal Game Game { get; }

        /// <summary>What loading the plug-in printed.</summary>
        internal string Loaded { get; }

        /// <summary>Runs the commands and returns what was printed since the last call.</summary>
        internal string Run(params string[] commands)
        {
            foreach (string command in commands)
                Game.Run(command);
            string printed = _out.ToString().Substring(_read);
            _read += printed.Length;
            return printed;
        }

        /// <summary>Adds a pin and makes it the target with a modifier click on the large map.</summary>
        internal string Target(string x, string z, string name = "Home") =>
            Run($"pin {x} {z} {name}", "show map", "hold LeftControl", $"click {x} {z}", "release LeftControl", "hide map");

        public void Dispose()
        {
            Game.Quit();
            System.Console.SetOut(_console);
        }
    }
}
