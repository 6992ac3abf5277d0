/*
 * Settings row for a boolean setting stored in PlayerPrefs as 1 or 0 under a key formatted from
 * the setting id. GetValueStatic reads the setting without a control. A toggle change runs the
 * callback, saves the value, and then redisplays what was stored.
 */
using System;
using TMPro;
using UnityEngine;
using RalsaNo;

public class SettingsToggleScript : SettingsControlBaseScript
{
    /// <summary>
    /// For a settingId of "music" the key is ~SETTING~music~.
    /// </summary>
    public const string PlayerPrefFormat = "~SETTING~{0}~";

    [SerializeField] private WidgetToggleScript toggle;
    
    private Action<bool> onToggleChanged;

    private string prefId;

    private bool defaultValue;

    public static bool GetValueStatic(string settingId, bool defaultValue)
    {
        var prefId = string.Format(PlayerPrefFormat, settingId);
        // A missing key yields the default value, and any positive stored int counts as true.
        return PlayerPrefs.GetInt(prefId, defaultValue ? 1 : 0) > 0;
    }

    public void Initialize(Action<bool> onToggleChanged,
        string settingId, bool defaultValue, bool forceDefault = false)
    {
        Initialize(settingId);

        this.onToggleChanged = onToggleChanged;
        this.defaultValue = defaultValue;
        prefId = string.Format(PlayerPrefFormat, settingId);

        if (forceDefault)
        {
            // Deleting the saved key makes the default apply again on the next read.
            PlayerPrefs.DeleteKey(prefId);
        }
        toggle.Initialize("", defaultValue, ToggleChanged);

        RefreshDisplay();
    }

    private void ToggleChanged(bool val)
    {
        onToggleChanged?.Invoke(val);
        PlayerPrefs.SetInt(prefId, val ? 1 : 0);

        RefreshDisplay();
    }

    private void RefreshDisplay()
    {
        var val = GetValueStatic(settingId, defaultValue);
        
        toggle.SetIsOn(val);
    }
}
