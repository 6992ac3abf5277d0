/*
 * Settings row that wraps a text dropdown. It sets the localized title through the base
 * Initialize, then passes the keys, option labels, hovers and selection callback to the dropdown.
 * Selection and interactivity calls are forwarded to the dropdown.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using RalsaNo;

public class SettingsDropdownScript : SettingsControlBaseScript
{
    public string SelectedKey => dropDown.SelectedKey;

    [SerializeField]
    private WidgetDropdownTextSelect dropDown;

    public void Initialize(string[] keys, string[] options, string[] optionHovers, Action<int, string> onSelected,
        string settingId, int startIndex,
        string textPrefix = "windows.settings")
    {
        Initialize(settingId, textPrefix);
        // Runs after the base Initialize because the dropdown takes the title text that call has
        // just set.
        dropDown.Initialize(titleText.text, keys, options, optionHovers, onSelected, startIndex);
    }

    public void Initialize(string[] keys, string[] options, Action<int, string> onSelected, string settingId,
        int startIndex, string textPrefix = "windows.settings")
    {
        // With no hovers given, this passes an array of nulls with the same length as options.
        Initialize(keys, options, new string[options.Length], onSelected, settingId, startIndex, textPrefix);
    }
    
    public void SetSelectedIndex(int index)
    {
        dropDown.SetSelected(index);
    }

    public void SetSelectedOption(string selectedOption, string hover)
    {
        dropDown.SetSelectedText(selectedOption, hover);
    }

    public void SetInteractive(bool val)
    {
        dropDown.SetDropdownActive(val);
    }

    public IEnumerable<string> OptionKeys => dropDown.OptionKeys;
}
