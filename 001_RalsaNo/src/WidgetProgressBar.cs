/*
 * A thin wrapper over a Slider. Setting Value fires the slider's change event, and
 * SetValueWithoutNotify moves the handle silently.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
	[ExecuteAlways]
	public class WidgetProgressBar : MonoBehaviour
	{
		[SerializeField] protected Slider slider;

		public float Value { get => slider.value; set => slider.value = value;}
		public Slider Slider => slider;

		public void SetValueWithoutNotify(float val)
		{
			slider.SetValueWithoutNotify(val);
		}
	}
}
