/*
 * Edits an integer between Min and Max with a slider and a text field. The slider stores a 0 to 1
 * value. The text is parsed, clamped and mapped back onto the slider. Every change is reported by
 * reading the value back from the slider position.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
	public class WidgetIntSliderScript : MonoBehaviour
	{
		[SerializeField] protected WidgetProgressBar progressBar;
		[SerializeField] protected TMP_InputField valueText;

		public int Min
		{ 
			get => _min;
			set => ChangeMinMaxInternal(value, _max);
		}
		public int Max
		{ 
			get => _max;
			set => ChangeMinMaxInternal(_min, value);
		}
	
		private int _min;
		private int _max;
		private Action<int> onChange;

		public void Initialize(int min, int max, int startVal, Action<int> onChange)
		{
			this.onChange = onChange;
			ChangeMinMaxInternal(min, max);
			SetActualValue(startVal);
		
			progressBar.Slider.SetOnValueChanged(OnValueChanged);
			valueText.SetOnValueChanged(OnTextValueChanged);
		}
	
		private void ChangeMinMaxInternal(int min, int max)
		{
			// Maps the slider's current relative position into the new range, so the handle stays
			// where it was. With the slider at 0.5, a new range of 0 to 10 gives 5.
			int val = Mathf.RoundToInt(Mathf.Lerp(min, max, progressBar.Value));
			_min = min;
			_max = max;
			SetActualValue(val);
		}

		private void OnValueChanged(float val)
		{
			int intVal = Mathf.RoundToInt(Mathf.Lerp(_min, _max, val));
			SetActualValue(intVal);
			DispatchChange();
		}

		private void SetActualValue(int value)
		{
			// Out-of-range input is clamped before display: "15" in a range of 0 to 10 shows 10
			// and puts the slider at 1.
			value = Mathf.Clamp(value, _min, _max);
			valueText.text = value.ToString();
			float rel = Mathf.InverseLerp(_min, _max, value);
			progressBar.SetValueWithoutNotify(rel);
		}

		private void RefreshActualValue()
		{
			SetActualValue(Mathf.RoundToInt(Mathf.Lerp(_min, _max, progressBar.Value)));
		}
	
		private void OnTextValueChanged(string valStr)
		{
			if (!int.TryParse(valStr, out int val))
				RefreshActualValue();
			else
				SetActualValue(val);
			DispatchChange();
		}

		private void DispatchChange()
		{
			// onChange is called without a null check, so Initialize must be given a callback. The
			// value comes from the slider, not the text.
			onChange(Mathf.RoundToInt(Mathf.Lerp(_min, _max, progressBar.Value)));
		}
	}
}
