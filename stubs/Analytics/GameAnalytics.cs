// Stand-in of the GameAnalytics analytics plug-in (not the plug-in, and no service is contacted): every call is
// written to the log with Debug.Log, nothing else.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>The state of a progression (a level, a mission) that an event reports.</summary>
    public enum GAProgressionStatus
    {
        Start = 1,
        Complete = 2,
    }

    public static class GameAnalytics
    {
        /// <summary>Sets the build version sent with the events on every platform.</summary>
        public static void SetBuildAllPlatforms(string build)
        {
            Log("SetBuildAllPlatforms " + build);
        }

        public static void Initialize()
        {
            Log("Initialize");
        }

        /// <summary>A design event; eventName holds up to five parts separated by ':'.</summary>
        public static void NewDesignEvent(string eventName)
        {
            Log("NewDesignEvent " + eventName);
        }

        /// <summary>A design event with a value.</summary>
        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Log("NewDesignEvent " + eventName + " = " + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Log("NewProgressionEvent " + progressionStatus + " " + progression01 + ":" + progression02);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, string progression03)
        {
            Log("NewProgressionEvent " + progressionStatus + " " + progression01 + ":" + progression02 + ":" + progression03);
        }

        private static void Log(string message)
        {
            Debug.Log("[GameAnalytics stand-in] " + message);
        }
    }
}
