/*
 * Shows an integer as a row of on or off bar segments. Initialize destroys any existing children
 * and builds BarsCount segments from the prefab. Setting Value then switches on the first Value
 * segments. If nothing calls Initialize before Start, Start builds defaultBarsCount empty
 * segments.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class WidgetDiscreteProgressBar : MonoBehaviour
	{
		[SerializeField] protected Transform barsContainer;
		[SerializeField] protected DiscreteProgressBarStep barPrefab;
		[SerializeField] protected int defaultBarsCount = 10;

		public int BarsCount { get; protected set; }

		protected bool initialized = false;
		protected int _value;
		/// <summary>
		/// Color.clear marks that no colour has been set, so segments keep the prefab's own colour.
		/// </summary>
		protected Color fillColor = Color.clear;
		protected List<DiscreteProgressBarStep> barScripts;

		public int Value
		{
			get => _value;
			set
			{
				_value = value;
				RefreshValue();
			}
		}

		protected void Start()
		{
			if (!initialized)
				Initialize(defaultBarsCount, 0);
		}

		public void Initialize(int barsCount, int value)
		{
			BarsCount = barsCount;
			InstantiateBars();
			Value = value;
			initialized = true;
		}

		public void SetColor(Color color)
		{
			fillColor = color;
			// The colour is stored before this check, so segments built later by InstantiateBars
			// still get it.
			if (barScripts == null)
				return;
			foreach (DiscreteProgressBarStep barScript in barScripts)
			{
				barScript.SetColor(color);
			}
		}

		protected void InstantiateBars()
		{
			barsContainer.DestroyChildren();
			barScripts = new List<DiscreteProgressBarStep>();
			for (int i = 0; i < BarsCount; i++)
			{
				var barInstance = Utils.InstantiateChild(barPrefab, barsContainer);
				if (fillColor != Color.clear)
					barInstance.SetColor(fillColor);
				barInstance.Value = false;
				barScripts.Add(barInstance);
			}
		}

		protected void RefreshValue()
		{
			for (int i = 0; i < BarsCount; i++)
				barScripts[i].Value = i < _value;
		}
	}
}
