// A stand-in for the Unity player (no engine on these machines): it does the player's part of
// starting the game on the engine stand-in and no more. It sets the working directory to the client
// project, loads "the scene" (one object carrying RiseOfAgesBootstrap and StoneAgeHudCanvas), calls
// the client's [RuntimeInitializeOnLoadMethod] hooks and runs frames until Application.Quit or
// --frames N. --input FILE scripts keys, mouse presses and button clicks by frame; -nographics starts
// without a graphics device, as the player's flag of that name does. The visible UI texts, the
// stand-in's "screen", are printed at each screenshot and at exit, one per line after "screen: ".
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using RiseOfAges.Unity;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RiseOfAges.Player
{
    public static class Program
    {
        private const string ScreenshotArg = "--riseofages-smoke-screenshot";
        private const string ScreenshotEnv = "RISE_OF_AGES_SMOKE_SCREENSHOT";

        public static int Main(string[] args)
        {
            // The client reads the screenshot path from the process's own arguments and resolves it
            // against the working directory, which changes below. Arguments cannot be changed in a
            // running process, so a relative path is handed to a second run as an absolute one.
            int shot = Array.IndexOf(args, ScreenshotArg);
            if (shot >= 0 && shot + 1 < args.Length && !Path.IsPathRooted(args[shot + 1]))
            {
                args[shot + 1] = Path.GetFullPath(args[shot + 1]);
                return RunAgain(args);
            }

            string screenshot = shot >= 0 && shot + 1 < args.Length ? args[shot + 1] : Environment.GetEnvironmentVariable(ScreenshotEnv);
            if (!string.IsNullOrWhiteSpace(screenshot))
            {
                screenshot = Path.GetFullPath(screenshot);
                Environment.SetEnvironmentVariable(ScreenshotEnv, screenshot);
            }

            int frames = int.Parse(GetArg(args, "--frames") ?? "-1", CultureInfo.InvariantCulture);
            string inputFile = GetArg(args, "--input");
            List<string[]> input = inputFile == null ? new List<string[]>() : ReadInput(File.ReadAllLines(inputFile));
            EngineLoop.NoGraphics = Array.IndexOf(args, "-nographics") >= 0;

            Directory.SetCurrentDirectory(FindClientProject());
            GameObject scene = EngineLoop.LoadScene("RiseOfAges", typeof(RiseOfAgesBootstrap), typeof(StoneAgeHudCanvas));
            EngineLoop.RunInitializeMethods(typeof(RiseOfAgesBootstrap).Assembly);

            DateTime shotTime = File.Exists(screenshot ?? string.Empty) ? File.GetLastWriteTimeUtc(screenshot) : DateTime.MinValue;
            int frame = 0;
            while (!EngineLoop.QuitRequested && (frames < 0 || frame < frames))
            {
                frame++;
                foreach (string[] line in input)
                {
                    if (int.Parse(line[0], CultureInfo.InvariantCulture) == frame) Apply(line);
                }

                EngineLoop.RunFrame();
                if (File.Exists(screenshot ?? string.Empty) && File.GetLastWriteTimeUtc(screenshot) != shotTime)
                {
                    shotTime = File.GetLastWriteTimeUtc(screenshot);
                    PrintScreen($"frame {frame}, screenshot {screenshot}");
                }
            }

            PrintScreen($"frame {frame}, exit");
            RiseOfAgesBootstrap bootstrap = scene.GetComponent<RiseOfAgesBootstrap>();
            if (bootstrap != null && bootstrap.World != null)
            {
                Debug.Log($"RiseOfAges player: tick {bootstrap.World.Tick}, population {bootstrap.World.Citizens.Count}, buildings {bootstrap.World.Buildings.Count}, paused {bootstrap.IsPaused}");
            }

            return EngineLoop.QuitRequested ? EngineLoop.ExitCode : 0;
        }

        private static int RunAgain(string[] args)
        {
            var start = new ProcessStartInfo(Environment.ProcessPath);
            // Under "dotnet UnityPlayer.dll" the process is the dotnet host, which needs the program again.
            if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
            {
                start.ArgumentList.Add(Assembly.GetEntryAssembly().Location);
            }

            foreach (string arg in args) start.ArgumentList.Add(arg);
            using Process player = Process.Start(start);
            player.WaitForExit();
            return player.ExitCode;
        }

        private static string GetArg(string[] args, string key)
        {
            int index = Array.IndexOf(args, key);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }

        /// <summary>Lines "FRAME key KEYCODE", "FRAME mouse X Y" or "FRAME button TEXT"; blank lines and "#" comments are skipped.</summary>
        private static List<string[]> ReadInput(string[] lines)
        {
            var input = new List<string[]>();
            foreach (string line in lines)
            {
                string trimmed = line.Trim();
                if (trimmed.Length > 0 && !trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    input.Add(trimmed.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries));
                }
            }

            return input;
        }

        private static void Apply(string[] line)
        {
            switch (line[1])
            {
                case "key":
                    EngineLoop.PressKey(Enum.Parse<KeyCode>(line[2], true));
                    break;
                case "mouse":
                    string[] xy = line[2].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    EngineLoop.PressMouse(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)));
                    break;
                case "button":
                    if (!EngineLoop.ClickButton(line[2])) Debug.LogWarning("RiseOfAges player: no active button \"" + line[2] + "\"");
                    break;
                default:
                    throw new FormatException("Unknown input \"" + string.Join(" ", line) + "\": expected key, mouse or button.");
            }
        }

        private static void PrintScreen(string when)
        {
            Console.WriteLine($"--- visible texts ({when}) ---");
            foreach (string text in EngineLoop.VisibleTexts())
            {
                Console.WriteLine("screen: " + text.Replace("\n", " / "));
            }
        }

        /// <summary>The client project beside the stubs folder, found upwards from the program's own folder.</summary>
        private static string FindClientProject()
        {
            for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string client = Path.Combine(dir.FullName, "003_RiseOfAgesUnity");
                if (Directory.Exists(client)) return client;
            }

            throw new DirectoryNotFoundException("003_RiseOfAgesUnity not found above " + AppContext.BaseDirectory);
        }
    }
}
