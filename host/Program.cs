using System;
using UnityEngine.StandIn;

namespace RalsaNo.Host
{
    /// <summary>
    /// Starts the game as the Unity player would: loads the scene named on the command line
    /// (LaunchScene by default) and runs frames until Application.Quit, or for --frames N.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "LaunchScene";
            int? frames = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--frames")
                {
                    frames = int.Parse(args[++i]);
                }
                else
                {
                    scene = args[i];
                }
            }

            Scenes.Register();
            Engine.RunInitializeOnLoadMethods(typeof(SystemsManager).Assembly);
            Engine.LoadScene(scene);
            int run = Engine.Run(frames);
            Console.WriteLine($"Ran {run} frames of {Engine.ActiveSceneName}.");
            return 0;
        }
    }
}
