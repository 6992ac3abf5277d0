/*
 * Makes a button flip a bool. One of two images shows the value: the on image when true, the off
 * image when false. Initialize sets the start value without calling the callback. Each click then
 * flips the value, swaps the images and reports the new value.
 */
using System;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetDisableButton : MonoBehaviour
	{
		[SerializeField] protected Button button;
		[SerializeField] protected Image onImage;
		[SerializeField] protected Image offImage;

		public bool Value { get; protected set; }
		protected Action<bool> onValueChanged;

		public void Initialize(Action<bool> onValueChanged, bool startValue)
		{
			Value = startValue;
			this.onValueChanged = onValueChanged;
			button.SetOnClick(Toggle);
			UpdateImage();
		}
	
		protected void UpdateImage()
		{
			onImage.gameObject.SetActive(Value);
			offImage.gameObject.SetActive(!Value);
		}

		protected void Toggle()
		{
			Value = !Value;
			UpdateImage();
			// The images are updated before the callback runs, so the callback sees the display
			// already showing the new value.
			onValueChanged?.Invoke(Value);
		}
	}
}
