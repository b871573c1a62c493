using System;
using System.Globalization;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The host: registers the scenes, loads the start scene (SampleScene unless the second argument
    /// names another registered scene) and plays frames for the seconds given as the first argument
    /// (3 by default). The log goes to the console.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            float seconds = 3f;
            string startScene = args.Length > 1 ? args[1] : "SampleScene";
            Scenes.RegisterAll();
            if ((args.Length > 0 && !float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) || !float.IsFinite(seconds) || !Application.CanStreamedLevelBeLoaded(startScene))
            {
                Console.Error.WriteLine("Usage: dotnet run --project example -- [seconds (3)] [start scene (SampleScene)]");
                return 2;
            }

            EngineHost.Start(startScene);
            EngineHost.Run(seconds);
            Console.WriteLine(EngineHost.QuitRequested ? "Run ended by Application.Quit." : $"Ran {seconds} s from {startScene} ({Time.frameCount} frames).");
            return EngineHost.Exceptions.Count == 0 ? 0 : 1;
        }
    }
}
