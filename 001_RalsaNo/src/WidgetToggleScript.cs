/*
 * A labelled Toggle. Initialize sets the start state without calling the callback, then passes the
 * callback to the toggle, so only later changes reach it. SetHover adds a hover component the
 * first time it is called and reuses it afterwards. SetIsOn changes the state without calling the
 * callback.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetToggleScript : MonoBehaviour
	{
		[SerializeField] public Toggle toggle;
		[SerializeField] public TextMeshProUGUI label;

		public bool IsOn => toggle.isOn;

		protected UnityEngine.Events.UnityAction<bool> onValueChanged;
		protected HoverFromKey hoverComponent;

		public void Initialize(string labelText = null, bool startValue = false, UnityEngine.Events.UnityAction<bool> onValueChanged = null)
		{
			label.text = labelText;
			toggle.SetIsOnWithoutNotify(startValue);
			toggle.SetOnValueChanged(onValueChanged);
		}
		
		public void SetHover(string hoverTitle, string hoverBody)
		{
			if (hoverComponent == null)
				hoverComponent = gameObject.AddComponent<HoverFromKey>();

			hoverComponent.SetTexts(hoverTitle, hoverBody);
		}

		public void SetIsOn(bool isOn)
		{
			toggle.SetIsOnWithoutNotify(isOn);
		}
	}
}
