/*
 * Tracks unlocked types with reference counts, so a type unlocked by several definitions stays
 * unlocked until each of them has been removed.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class UnlocksManager
	{
		public static UnlocksManager Instance {get; protected set;}
		
		protected Dictionary<UnlockRequiringType, int> unlocked;

		public UnlocksManager()
		{
			Instance = this;
			unlocked = new Dictionary<UnlockRequiringType, int>();
		}

		public void AddUnlock(UnlocksDef def)
		{
			foreach(var unlock in def.Unlocks)
			{
				unlocked[unlock] = unlocked.GetOrDefault(unlock, 0) + 1;
				// Missions are enqueued on every add, even when the type was already unlocked.
				SystemsManager.Instance.PlayerMissionsSystem.EnqueueMissions(unlock.MissionsOnUnlock);
			}
		}
		
		public void RemoveUnlock(UnlocksDef def)
		{
			foreach(var unlock in def.Unlocks)
			{
				var count = unlocked.GetOrDefault(unlock, 0);
				// Removing an unlock that has no count is ignored, so counts never drop below
				// zero.
				if(count == 0)
					continue;
				if(count == 1)
					unlocked.Remove(unlock);
				else
					unlocked[unlock] = count-1;
			}
		}

		public bool IsUnlocked(UnlockRequiringType type)
		{
			 // The debug setting unlocks everything regardless of the counts.
			 return DebugSettings.Instance.unlockAllBuildings || unlocked.GetOrDefault(type, 0) > 0;
		}
	}
}
