/*
 * A Toggle that shows its state with an icon: one sprite and colour when off, another when on.
 * Initialize sets the start state without calling the callback. User changes call the callback and
 * then refresh the icon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Infrastructure;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetIconToggleScript : MonoBehaviour 
	{
		[SerializeField] public Toggle toggle;
		[SerializeField] public Image iconImage;
		[SerializeField] public Color onImageColor = Color.white;
		
		public bool IsOn => toggle.isOn;
		
		protected HoverFromKey hoverComponent;
		protected Sprite iconSprite;
		protected Sprite onIconSprite;
		/// <summary>
		/// Captured from the image only on the first Initialize, so later calls, made while the on
		/// colour may be showing, still restore the first colour.
		/// </summary>
		protected Color offImageColor;
		protected bool initialized;
		protected Action<bool> onValueChanged;

		public void Initialize(Sprite iconSprite, Sprite onIconSprite, bool startValue, Action<bool> onValueChanged)
		{
			// A null sprite falls back to the image's current sprite. A null on-sprite falls back
			// to the off sprite, so the icon then changes only its colour.
			this.iconSprite = iconSprite ?? iconImage.sprite;
			this.onIconSprite = onIconSprite ?? this.iconSprite;

			this.onValueChanged = onValueChanged;

			if (!initialized)
			{
				initialized = true;
				offImageColor = iconImage.color;
			}

			toggle.SetIsOnWithoutNotify(startValue);
			RefreshDisplay();

			toggle.SetOnValueChanged(ValueChanged);
		}
		
		public void SetHover(string hoverTitle, string hoverBody)
		{
			if (hoverComponent == null)
				hoverComponent = gameObject.AddComponent<HoverFromKey>();

			hoverComponent.SetTexts(hoverTitle, hoverBody);
		}

		public void SetIsOn(bool isOn)
		{
			// Changes the state without calling the callback, and updates the icon by hand because
			// the toggle's event does not fire.
			toggle.SetIsOnWithoutNotify(isOn);
			RefreshDisplay();
		}

		protected void RefreshDisplay()
		{
			iconImage.sprite = toggle.isOn ? onIconSprite : iconSprite;
			iconImage.color = toggle.isOn ? onImageColor : offImageColor;
		}

		protected void ValueChanged(bool val)
		{
			onValueChanged?.Invoke(val);
			RefreshDisplay();
		}
	}
}
