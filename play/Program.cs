/*
 * Command-line entry point. Start parses the options, resets EngineHost with them, registers the
 * code-built scenes, loads scene 0 and runs one frame. Main then reads commands from standard
 * input, one per line, prints any output from Commands.Run and advances one frame after each line.
 * It stops at end of input, a "quit" line or EngineHost.quitRequested. An option error prints the
 * message and usage and returns exit code 2.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Play
{
    /// <summary>The Unity player's part: starts the engine stand-in on the login scene, then runs one frame per command.</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Only option-parsing exceptions are caught here; an option without its value gives
            // IndexOutOfRangeException through args[++i].
            try { Start(args); }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine("usage: play [--platform Android|IPhonePlayer|WebGLPlayer] [--screen WxH] [--data DIR] [--offline] [--seed N]");
                return 2;
            }
            string line;
            while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
            {
                // "quit" is checked here too, so the loop ends without running a frame after it.
                if (line.Trim() == "quit") break;
                string output = Commands.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
                // A frame runs after every line, including blank lines and failed commands.
                EngineHost.Frame();
            }
            // Quit runs on every exit through the loop, whether by end of input, "quit" or
            // quitRequested.
            EngineHost.Quit();
            return 0;
        }

        /// <summary>Resets the engine with the options, registers the scenes, loads scene 0 and runs its first frame.</summary>
        public static void Start(string[] args)
        {
            RuntimePlatform platform = RuntimePlatform.Android;
            int width = 1920, height = 1080;
            int? seed = null;
            string data = null;
            bool offline = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // ++i consumes the option's value. Platform names match ignoring case.
                    case "--platform": platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i], true); break;
                    case "--screen":
                        // "--screen 1280X720" gives width 1280 and height 720; the lowercasing
                        // accepts either X. Without a height, wh[1] throws
                        // IndexOutOfRangeException.
                        string[] wh = args[++i].ToLowerInvariant().Split('x');
                        width = int.Parse(wh[0]);
                        height = int.Parse(wh[1]);
                        break;
                    case "--data": data = args[++i]; break;
                    case "--offline": offline = true; break;
                    case "--seed": seed = int.Parse(args[++i]); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            if (data == null)
            {
                string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Without --data, the data goes to "bingo" under the local application data
                // folder, or to a relative "playdata" when that folder is unknown.
                data = string.IsNullOrEmpty(local) ? "playdata" : Path.Combine(local, "bingo");
            }
            EngineHost.Reset(Path.GetFullPath(data), platform, width, height, seed);
            // offline is set before any scene loads because BuildGame reads it when it creates the
            // GameManager.
            Scenes.offline = offline;
            Scenes.Register();
            SceneManager.LoadScene(0);
            EngineHost.Frame();
        }
    }
}
