// Stand-in of the Unity engine (not the engine): Application (data path, quitting, frame rate, log event).
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// The running application. Quit() ends the stand-in's frame loop unless a wantsToQuit handler refuses;
    /// persistentDataPath is $RALSANO_DATA_PATH, else ~/.config/RalsaNo (created on first use).
    /// </summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string m_PersistentDataPath;

        /// <summary>Asked before quitting; any handler returning false cancels the quit.</summary>
        public static event Func<bool> wantsToQuit;

        /// <summary>Raised after a quit was accepted.</summary>
        public static event Action quitting;

        /// <summary>Every Debug message (text, stack trace, type).</summary>
        public static event LogCallback logMessageReceived;

        /// <summary>Kept for the game's settings; the stand-in's frames run at its fixed step regardless.</summary>
        public static int targetFrameRate { get; set; } = -1;

        public static string productName => "RalsaNo";

        public static string persistentDataPath
        {
            get
            {
                if (m_PersistentDataPath == null)
                {
                    string fromEnvironment = Environment.GetEnvironmentVariable("RALSANO_DATA_PATH");
                    m_PersistentDataPath = !string.IsNullOrEmpty(fromEnvironment)
                        ? fromEnvironment
                        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), productName);
                    Directory.CreateDirectory(m_PersistentDataPath);
                }
                return m_PersistentDataPath;
            }
        }

        /// <summary>Asks to quit: the frame loop ends after the current frame unless a wantsToQuit handler returns false.</summary>
        public static void Quit()
        {
            if (wantsToQuit != null)
            {
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                {
                    if (!handler())
                    {
                        Debug.Log("Application.Quit cancelled by a wantsToQuit handler");
                        return;
                    }
                }
            }
            Debug.Log("Application.Quit");
            quitting?.Invoke();
            Engine.RequestQuit();
        }

        /// <summary>No browser here: the address is logged.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
