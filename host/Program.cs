// The start: does Unity's part and nothing more. Registers the scene builders, loads "0.Init",
// steps frames until the game quits or --seconds N of game time have passed; the game's log
// (Debug.Log) goes to standard output. --developer makes the developers' (non-release) build.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            double seconds = double.PositiveInfinity;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seconds" && i + 1 < args.Length)
                    seconds = double.Parse(args[++i], CultureInfo.InvariantCulture);
                else if (args[i] == "--developer")
                    Scenes.Release = false;
                else
                {
                    Console.Error.WriteLine("usage: Host [--seconds N] [--developer]");
                    return 2;
                }
            }

            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[host] scene " + scene.name + " loaded");
            Scenes.Register();
            SceneManager.LoadScene(Scenes.Init);
            double frames = seconds / Engine.FrameLength;
            for (long frame = 0; frame < frames && !Engine.QuitRequested; frame++)
                Engine.Step();
            Engine.Quit();
            return 0;
        }
    }
}
