/*
 * Holds the TimeManager it is constructed with and offers a per-frame Simulate step taking elapsed
 * time.
 */
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	public class EconomyManager
	{
		protected TimeManager timeManager;

		public EconomyManager(TimeManager timeManager)
		{
			this.timeManager = timeManager;
		}

		public void Simulate(float deltaTime)
		{
		}
	}
}
