/*
 * Stores the player's perks and stat levels by type id, along with upgrade points and level, in a
 * serializable State. These are applied as modifiers on the player unit through ModifiersManager.
 * CacheSkills reapplies everything from the stored ids, while AddPerk and SetStat record a change
 * and apply it at once. A perk is available when it is unlocked, its prerequisite perk (if any) is
 * owned, and every required stat is at or above its minimum.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
	public class SkillsManager
	{
		[System.Serializable]
		public class State
		{
			/// <summary>
			/// Stored as type ids and resolved back to types through TypesManager in CacheSkills.
			/// </summary>
			public HashSet<int> ownedPerks;
			public Dictionary<int, int> ownedStats;

			public int upgradePoints;

			public int level;

			public State()
			{
				ownedPerks = new HashSet<int>();
				ownedStats = new Dictionary<int, int>();
				upgradePoints = 0;
			}
		}

		protected State state;

		public int UpgradePoints { get { return state.upgradePoints; } protected set { state.upgradePoints = value; } }
		public int Level { get { return state.level; } protected set { state.level = value; } }

		public SkillsManager(State state)
		{
			this.state = state;
		}

		public void CacheSkills()
		{
			foreach (int id in state.ownedPerks)
			{
				CachePerk(TypesManager.GetByIdWithNull<PlayerPerkType>(id));
			}

			foreach(int statId in state.ownedStats.Keys)
			{
				CacheStat(TypesManager.GetByIdWithNull<PlayerStatType>(statId));
			}
		}

		public bool IsPerkOwned(PlayerPerkType perk)
		{
			return state.ownedPerks.Contains(perk.Id);
		}

		public bool IsAvailable(PlayerPerkType perk)
		{
			// Example: a perk needing stat X at 2, with X at 1, is unavailable even if it is
			// unlocked and its prerequisite is owned.
			return perk.IsUnlocked && (perk.Prereq == null || IsPerkOwned(perk.Prereq)) && DoesHavePrereqStats(perk);
		}

		public bool DoesHavePrereqStats(PlayerPerkType perk)
		{
			foreach(var statVal in perk.StatReqs)
			{
				// A stat that was never set counts as 0.
				if (GetStat(statVal.Key) < statVal.Value)
					return false;
			}
			return true;
		}

		public void AddPerk(PlayerPerkType perk)
		{
			// A duplicate add leaves the set unchanged, but the modifiers, equipment slots and
			// analytics below still run again.
			state.ownedPerks.Add(perk.Id);

			CachePerk(perk);

			if(perk.AddedEquipmentSlots.Count > 0)
			{
				PlayerCharacter.Instance.PlayerEquipment.AddSlots(perk.AddedEquipmentSlots);
			}

			AnalyticsManager.LogGenericEvent("PlayerActions:Skills:PerkAdded:" + perk.Key);
		}

		public IEnumerable<PlayerPerkType> GetAvailablePerks()
		{
			// Owned perks are excluded before availability is checked.
			return TypesManager.Instance.GetAllEntities<PlayerPerkType>().Where(x => !IsPerkOwned(x) && IsAvailable(x));
		}

		public int GetStat(PlayerStatType stat)
		{
			return state.ownedStats.GetOrDefault(stat.Id, 0);
		}

		public void SetStat(PlayerStatType stat, int val)
		{
			AnalyticsManager.LogGenericEvent("PlayerActions:Skills:StatAdded:" + stat.Key + "-" + val);
			// Overwrites the stored level. CacheStat then removes modifiers for levels above the
			// new value, so lowering a stat takes its effects away.
			state.ownedStats[stat.Id] = val;
			CacheStat(stat);
		}

		public void GiveUpgradePoint(bool increaseLevel)
		{
			UpgradePoints++;
			// Points can be granted without raising the level, so Level and points earned can
			// diverge.
			if (increaseLevel)
			{
				Level++;
			}
		}

		public void RemoveUpgradePoint()
		{
			UpgradePoints--;
		}

		protected void CachePerk(PlayerPerkType skill)
		{
			ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, skill.Modifiers, true, true);
		}

		protected void CacheStat(PlayerStatType stat)
		{
			int statLevel = GetStat(stat);
			// Level i uses modifiers prefixed with i, so each level's copy is kept distinct.
			// Example: stat 2 with MaxValue 5 sets levels 1 and 2 and removes 3 to 5; the loop
			// runs through MaxValue.
			for (int i = 1; i <= stat.MaxValue; i++)
			{
				if (i <= statLevel)
				{
					ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, ModifierSet.CopyWithAddedPrefix(stat.ModifiersPerLevel, i.ToString()), true, true);
				}
				else
				{
					ModifiersManager.Instance.RemoveModifiers(PlayerCharacter.Instance.PlayerUnit, ModifierSet.CopyWithAddedPrefix(stat.ModifiersPerLevel, i.ToString()), true, true);
				}
			}
		}
	}
}
