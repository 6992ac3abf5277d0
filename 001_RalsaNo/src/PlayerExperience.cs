/*
 * Tracks the player's experience points in a serializable state object. ReduceExperience spends
 * points only when enough are held, and otherwise returns false and leaves the total unchanged.
 */
using System;

namespace RalsaNo
{
	public class PlayerExperience
	{
		public int ExperiencePoints => state.exp;

		State state;

		[Serializable]
		public class State
		{
			public int exp = 0;
		}

		public PlayerExperience(State state)
		{
			this.state = state;
		}

		public void AddExperience(int amount)
		{
			state.exp += amount;
		}

		public bool ReduceExperience(int amount)
		{
			if(state.exp < amount)
			{
				return false;
			}

			state.exp -= amount;
			return true;
		}
	}
}
