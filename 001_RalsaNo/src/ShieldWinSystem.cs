/*
 * Advances every enabled win shield each tick and declares the game won once any shield reaches
 * full progress.
 */
using System;
using System.Collections.Generic;

namespace RalsaNo
{
	public class ShieldWinSystem
	{
		protected HashSet<MapObjectComponentWinShield> shields;

		public ShieldWinSystem(MapInstance map)
		{
			shields = new HashSet<MapObjectComponentWinShield>();
			map.ObjectsManager.RegisterComponentHandler<MapObjectComponentWinShield>(AddShield, RemoveShield);
		}

		public void Simulate(float deltaTime, float unscaledTime)
		{
			if (TakeoffManager.IsCityInAir) return;
			// Nothing advances on a zero time step or while the city is airborne.
			if (deltaTime == 0) return;

			foreach (MapObjectComponentWinShield shield in shields)
			{
				if (shield.IsEnabled())
				{
					shield.AdvanceProgress(deltaTime);

					// SetGameWon is called on each tick that an enabled shield has progress at or
					// above 1.
					if (shield.Progress >= 1)
					{
						SystemsManager.Instance.SetGameWon();
					}
				}
			}
		}

		protected void AddShield(MapObjectComponentWinShield component)
		{
			shields.Add(component);
		}

		protected void RemoveShield(MapObjectComponentWinShield component)
		{
			shields.Remove(component);
		}
	}
}
