/*
 * A text dropdown over three parallel arrays of keys, labels and hover texts that share one index.
 * Clicking the inner WidgetDropdown opens a selection window with the labels and hovers. The
 * chosen index then updates the display and SelectedKey and is passed to the callback with its
 * key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Infrastructure;
using RalsaNo;
using UnityEngine.EventSystems;

namespace RalsaNo
{
	public class WidgetDropdownTextSelect : MonoBehaviour
	{
		[SerializeField] protected WidgetDropdown dropDown;
	
		public bool IsDropdownActive => dropDown.IsDropdownActive;
		public string DisplayedValue => dropDown.DisplayedValue;
		public string SelectedKey { get; protected set; }
		public IEnumerable<string> OptionKeys => optionKeys;

		private string windowTitle;
		private string[] optionLabels;
		private string[] optionKeys;
		private string[] optionHovers;
		private Action<int, string> onSelected;

		public void Initialize(string windowTitle, string[] optionKeys, string[] optionLabels, string[] optionHovers, Action<int, string> onSelected, int startIndex)
		{
			this.windowTitle = windowTitle;
			this.optionLabels = optionLabels;
			this.optionKeys = optionKeys;
			this.optionHovers = optionHovers;
			this.onSelected = onSelected;
			// startIndex must be valid in both optionLabels and optionHovers. SetSelected below
			// also sets SelectedKey from optionKeys.
			dropDown.Initialize(optionLabels[startIndex], optionHovers[startIndex], DropDownClicked);
			SetSelected(startIndex);
		}
	
		public void SetDropdownActive(bool val)
		{
			dropDown.SetDropdownActive(val);
		}
	
		public void SetSelected(int index)
		{
			dropDown.SetSelected(optionLabels[index], optionHovers[index]);
			SelectedKey = optionKeys[index];
		}

		public void SetSelectedText(string text, string hover)
		{
			// Changes only what is displayed. SelectedKey keeps the last index chosen.
			dropDown.SetSelected(text, hover);
		}

		private void DropDownClicked()
		{
			PanelManagerScript.OpenTextDropdown(windowTitle, optionLabels, optionHovers, OptionSelected);
		}
		
		private void OptionSelected(int index, string option)
		{
			SetSelected(index);
			// The callback gets the option's key, not the label the window passed as option.
			onSelected?.Invoke(index, optionKeys[index]);
		}
	}
}
