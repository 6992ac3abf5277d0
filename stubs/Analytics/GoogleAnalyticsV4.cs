// Stand-in of the Google Analytics (V4) plug-in for Unity (not the plug-in, and no service is contacted): every
// call is written to the log with Debug.Log, nothing else.
using System.Globalization;
using UnityEngine;

/// <summary>
/// The tracker object of the scene. It becomes the instance that getInstance returns when InitInsteadOfAwake is
/// called.
/// </summary>
public class GoogleAnalyticsV4 : MonoBehaviour
{
    private static GoogleAnalyticsV4 instance;

    /// <summary>The initialised tracker, or null before InitInsteadOfAwake.</summary>
    public static GoogleAnalyticsV4 getInstance()
    {
        return instance;
    }

    /// <summary>Initialises the tracker for the given app version and makes it the instance.</summary>
    public void InitInsteadOfAwake(string appVersion)
    {
        instance = this;
        Log("InitInsteadOfAwake " + appVersion);
    }

    /// <summary>An event: category, action, label (action and label may be null) and a value.</summary>
    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Log("LogEvent " + eventCategory + " / " + eventAction + " / " + eventLabel + " = " + value.ToString(CultureInfo.InvariantCulture));
    }

    private static void Log(string message)
    {
        Debug.Log("[GoogleAnalyticsV4 stand-in] " + message);
    }
}
