using System;
using System.Globalization;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host: registers the scenes, loads SampleScene and plays frames for the seconds given on
    /// the command line (3 by default). The log goes to the console.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 3f;
            Scenes.RegisterAll();
            EngineHost.Start();
            EngineHost.Run(seconds);
            Console.WriteLine(EngineHost.QuitRequested ? "Run ended by Application.Quit." : $"Ran {seconds} s ({Time.frameCount} frames).");
            return EngineHost.Exceptions.Count == 0 ? 0 : 1;
        }
    }
}
