using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: does the engine's part for the game. Each line on standard input is a key press
    /// for one frame (control names as the input system names them, several on one line pressed
    /// together), "hold KEY... SECONDS", "wait SECONDS" or "click NAME" (a pointer click on the
    /// button of that name). Prints what a player would see.
    /// </summary>
    public static class Program
    {
        const float IdleSecondsAtEnd = 4f;

        public static int Main(string[] args)
        {
            int dataArg = Array.IndexOf(args, "--data");
            Application.persistentDataPath = dataArg >= 0 && dataArg + 1 < args.Length
                ? args[dataArg + 1]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "forge-game");

            var host = new Host();
            host.Output += line => Console.WriteLine($"{Time.time,7:0.00} {line}");
            host.Boot();

            string input;
            while (!host.Quit && (input = Console.ReadLine()) != null)
            {
                try
                {
                    host.Run(input);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine($"? {e.Message}");
                }
            }

            host.RunUntilIdle(IdleSecondsAtEnd);
            if (host.Quit)
                Console.WriteLine("[quit]");
            return 0;
        }
    }

    /// <summary>The engine's part, shared by the console start and the tests.</summary>
    public sealed class Host
    {
        public const float FrameStep = 1f / 60f;

        float _lastOutputTime;

        public event Action<string> Output;

        public bool Quit => Engine.QuitRequested;

        public Host()
        {
            Engine.Reset();
            Engine.Output += Print;
            Scenes.Register();
        }

        void Print(string line)
        {
            _lastOutputTime = Time.unscaledTime;
            Output?.Invoke(line);
        }

        /// <summary>Detaches this host from the engine's output.</summary>
        public void Detach() => Engine.Output -= Print;

        /// <summary>Starts the game from a fixed random seed, so the same input plays the same game.</summary>
        public void Boot(string firstScene = "Bootstrap")
        {
            UnityEngine.Random.InitState(0);
            Engine.Boot(typeof(SceneFlow).Assembly, firstScene);
        }

        /// <summary>Runs one input line: keys for one frame, "hold KEYS SECONDS", "wait SECONDS" or "click NAME".</summary>
        public void Run(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                Frames(1, Array.Empty<string>());
                return;
            }
            switch (words[0])
            {
                case "wait":
                    Frames(Seconds(words, 1), Array.Empty<string>());
                    break;
                case "click":
                    UnityEngine.EventSystems.EventSystem.Click(string.Join(" ", words.Skip(1)));
                    Frames(2, Array.Empty<string>());
                    break;
                case "hold":
                    Frames(Seconds(words, words.Length - 1), words.Skip(1).Take(words.Length - 2).ToArray());
                    break;
                default:
                    // A released frame after the press, so the same key on the next line is a new press.
                    Frames(1, words);
                    Frames(1, Array.Empty<string>());
                    break;
            }
        }

        static int Seconds(string[] words, int index)
        {
            if (words.Length <= index || !float.TryParse(words[index], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float seconds))
                throw new ArgumentException($"expected seconds: {string.Join(" ", words)}");
            return Math.Max(1, (int)Math.Round(seconds / FrameStep));
        }

        public void Frames(int count, IReadOnlyCollection<string> held)
        {
            for (int i = 0; i < count && !Quit; i++)
            {
                InputHost.SetPressed(held);
                Engine.Frame(FrameStep);
            }
        }

        public void Press(params string[] keys) => Frames(1, keys);

        public void Wait(float seconds) => Frames(Math.Max(1, (int)Math.Round(seconds / FrameStep)), Array.Empty<string>());

        public void Hold(float seconds, params string[] keys) => Frames(Math.Max(1, (int)Math.Round(seconds / FrameStep)), keys);

        /// <summary>Runs on until the game quits or nothing is printed for <paramref name="seconds"/>.</summary>
        public void RunUntilIdle(float seconds)
        {
            _lastOutputTime = Time.unscaledTime;
            while (!Quit && Time.unscaledTime - _lastOutputTime < seconds)
                Frames(1, Array.Empty<string>());
        }
    }
}
