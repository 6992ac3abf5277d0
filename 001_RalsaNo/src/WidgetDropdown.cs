/*
 * A button that shows the selected option's text and runs a callback when clicked. Clicks reach
 * the callback only while the dropdown is active. While inactive, the dropdown is faded to half
 * alpha unless asked otherwise. A hover component is added the first time a hover text is given,
 * and its texts are cleared later when the hover text is null or empty.
 */
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
	public class WidgetDropdown : MonoBehaviour, IPointerDownHandler
	{
		[SerializeField] protected Button button;
		[SerializeField] protected TextMeshProUGUI selectedText;
		[SerializeField] protected GameObject buttonIcon;
		
		public bool IsDropdownActive { get; protected set; }
		public string DisplayedValue { get; protected set; }
	
		private HoverFromKey hoverWidget;
		private UnityEngine.Events.UnityAction onSelectClicked;

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			// Plays the click sound on every press, even while the dropdown is inactive and the
			// click will be ignored.
			AudioManager.ClickSound();
		}

		public void Initialize(string selectedOptionText, string hover, UnityEngine.Events.UnityAction onSelectClicked)
		{
			this.onSelectClicked = onSelectClicked;
			button.SetOnClick(ButtonClicked);
			SetDropdownActive(true);
			SetSelected(selectedOptionText, hover);
		}
	
		public void SetDropdownActive(bool val, bool makeFaded = true)
		{
			// Alpha is full when the dropdown is active, or when fading is turned off. Otherwise
			// it is 0.5.
			gameObject.SetAlpha( val || !makeFaded ? 1f : 0.5f);
			IsDropdownActive = val;
		}
	
		public void SetSelected(string newText, string hover)
		{
			DisplayedValue = newText;
			selectedText.text = newText;


			if (!string.IsNullOrEmpty(hover))
			{
				if (hoverWidget == null)
					hoverWidget = gameObject.AddComponent<HoverFromKey>();

				hoverWidget.textBody = hover;
			}
			else if (hoverWidget != null)
				hoverWidget.textBody =hoverWidget.textTitle = null;
		}

		public void SetButtonIconVisible(bool val)
		{
			buttonIcon.SetActive(val);
		}

		private void ButtonClicked()
		{
			if (IsDropdownActive)
				onSelectClicked?.Invoke();
		}
	}
}
