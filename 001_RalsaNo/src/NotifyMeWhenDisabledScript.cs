/*
 * Passes Unity's OnDisable and OnDestroy callbacks on as events, so other code can react to this
 * object's lifecycle.
 */
using System;
using UnityEngine;

namespace RalsaNo
{
	public class NotifyMeWhenDisabledScript : MonoBehaviour
	{
		public event Action onDestroy;
		public event Action onDisabled;

		void OnDisable()
		{
			onDisabled?.Invoke();
		}

		void OnDestroy()
		{
			onDestroy?.Invoke();
		}
	}
}
