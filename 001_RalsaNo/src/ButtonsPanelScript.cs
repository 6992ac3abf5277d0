/*
 * Builds one HudButtonScript per HudButtonData under a grid container and tracks at most one
 * selected button. Initialize must run before MarkSelected or GetButtonScript can find scripts,
 * since lookups go through the data-keyed dictionary it fills.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class ButtonsPanelScript : MonoBehaviour
	{
		[SerializeField] protected GridLayoutGroup buttonsContainer;
		[SerializeField] protected HudButtonScript buttonPrefab;
		
		protected HudButtonScript currentSelected;
		public HudButtonData CurrentSelected => currentSelected?.Data;
		public HudButtonScript CurrentSelectedScript => currentSelected;

		protected Dictionary<HudButtonData, HudButtonScript> buttonScripts = new Dictionary<HudButtonData, HudButtonScript>();
		public IEnumerable<System.Collections.Generic.KeyValuePair<HudButtonData, HudButtonScript>> AllButtons => buttonScripts;

		public void Initialize(IEnumerable<HudButtonData> buttons)
		{
			// Clearing old children and the map together keeps each dictionary entry pointing at a
			// live button.
			buttonsContainer.transform.DestroyChildren();
			buttonScripts.Clear();

			foreach (var b in buttons)
			{
				var buttonScript = Utils.InstantiateChild<HudButtonScript>(buttonPrefab, buttonsContainer.transform);
				buttonScript.Initialize(b);
				// Duplicate data keys overwrite the map entry, so lookups find only the last
				// instance.
				buttonScripts[b] = buttonScript;
			}
		}

		public void Close()
		{
			gameObject.SetActive(false);
			currentSelected?.MarkSelected(false);
			currentSelected = null;
		}

		public void Open()
		{
			gameObject.SetActive(true);
		}

		public void MarkSelected(HudButtonData button)
		{
			currentSelected?.MarkSelected(false);
			currentSelected = null;

			if (button != null)
			{
				// Unknown data yields null, leaving nothing selected.
				var script = buttonScripts.GetOrDefault(button);
				script?.MarkSelected(true);
				currentSelected = script;
			}
		}

		public void Refresh()
		{
			foreach (var button in buttonScripts.Values)
			{
				button.Refresh();
			}
		}

		public HudButtonScript GetButtonScript(HudButtonData data) => buttonScripts.GetOrDefault(data);
	}
}
