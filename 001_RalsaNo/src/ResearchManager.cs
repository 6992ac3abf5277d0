/*
 * Tracks research progress, completed researches and an ordered research queue, all held in the
 * serializable State. placeInQueue and CurrentResearch are caches rebuilt from the queue by
 * CacheResearchQueue, which the constructor and every queue change call. AdvanceResearch adds
 * progress, and crossing the required points calls CompleteResearch. That records completion,
 * applies the research's modifiers, drops it from the queue and dispatches events.
 * InitAfterCaching reapplies the modifiers of researches that are already complete.
 */
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo
{
	public class ResearchManager
	{
		[Serializable]
		public class State
		{
			/// <summary>
			/// An entry exists once a research is unlocked or has received progress; it is removed
			/// on completion.
			/// </summary>
			public Dictionary<int, float> researchProgress;
			public HashSet<int> completedResearches;
			public List<int> researchQueue;

			public State()
			{
				researchProgress = new Dictionary<int, float>();
				completedResearches = new HashSet<int>();
				researchQueue = new List<int>();
			}
		}

		protected State state;
		protected SystemsManager systemsManager;

		public static ResearchManager Instance { get; set; }
		public ResearchType CurrentResearch { get; protected set; }

		protected Dictionary<ResearchType, int> placeInQueue = new Dictionary<ResearchType, int>();

		public ResearchManager(State state, SystemsManager systemsManager)
		{
			this.state = state;
			this.systemsManager = systemsManager;

			CacheResearchQueue();
		}

		public void InitAfterCaching()
		{
			ResearchType[] researches = state.completedResearches.Select(TypesManager.GetByIdWithNull<ResearchType>).ToArray();

			foreach (var item in researches)
			{
				if (item != null)
				{
					CacheCompletedResearch(item);
				}
			}
		}

		public bool IsResearchComplete(ResearchType research)
		{
			// A null research counts as complete, which ends the prerequisite recursion and lets
			// ArePrereqsMet pass.
			return research == null || state.completedResearches.Contains(research.Id);
		}

		public bool IsResearchUnlocked(ResearchType research)
		{
			// GetResearchProgress returns -1 when no entry exists, so any entry, even one at 0,
			// means unlocked.
			return research.StartCosts.IsEmpty || GetResearchProgress(research) >= 0;
		}

		public void CacheResearchQueue()
		{
			// The head of the queue is the research that receives points; places below are
			// 1-based, so the head has place 1.
			CurrentResearch = state.researchQueue.Count == 0 ? null : TypesManager.GetByIdWithNull<ResearchType>(state.researchQueue.First());

			placeInQueue.Clear();

			for (int i = 0; i < state.researchQueue.Count; i++)
			{
				placeInQueue[TypesManager.GetByIdWithNull<ResearchType>(state.researchQueue[i])] = i + 1;
			}
		}

		public int GetPlaceInQueue(ResearchType research)
		{
			return placeInQueue.GetOrDefault(research, -1);
		}

		public void SetQueue(ResearchType research)
		{
			state.researchQueue.Clear();
			// placeInQueue is cleared too, so AddToQueue does not skip items that were queued
			// before.
			placeInQueue.Clear();
			AddToQueue(research);
		}

		public void AddToQueue(ResearchType research)
		{
			HashSet<ResearchType> required = new HashSet<ResearchType>();
			GetUncompletePrereqs(research, required);

			// Collects the research and all its incomplete prerequisites, then appends those not
			// already queued, ordered by Position.x * 100 + Position.y; for example, (2, 5) gives
			// 205 and goes before (3, 1) at 301.
			foreach (ResearchType prereq in required.OrderBy(x => x.Position.x * 100 + x.Position.y))
			{
				if (!placeInQueue.ContainsKey(prereq))
				{
					state.researchQueue.Add(prereq.Id);
				}
			}

			CacheResearchQueue();
		}

		public void GetUncompletePrereqs(ResearchType research, HashSet<ResearchType> result)
		{
			if (IsResearchComplete(research)) return;

			result.Add(research);

			foreach (ResearchType prereq in research.Prereqs)
			{
				GetUncompletePrereqs(prereq, result);
			}
		}

		public void UnlockResearch(ResearchType research)
		{
			if (!state.researchProgress.ContainsKey(research.Id))
			{
				AnalyticsManager.LogGenericEvent("PlayerActions:Research:Unlock:" + research.Key);
				state.researchProgress[research.Id] = 0;
			}
		}

		public int AdvanceResearch(ResearchType researchType, int progress)
		{
			if (IsResearchComplete(researchType)) return 0;

			if (!state.researchProgress.ContainsKey(researchType.Id))
			{
				state.researchProgress[researchType.Id] = 0;
			}

			state.researchProgress[researchType.Id] += progress;

			if (state.researchProgress[researchType.Id] >= researchType.ResearchPoints)
			{
				// With 100 points needed, 90 stored and 25 added, the total is 115, extra is 15,
				// and 10 is returned as consumed.
				int extra = Mathf.RoundToInt(state.researchProgress[researchType.Id]) - researchType.ResearchPoints;
				CompleteResearch(researchType);

				return progress - extra;
			}

			return progress;
		}

		public void CompleteResearch(ResearchType researchType)
		{
			state.completedResearches.Add(researchType.Id);
			state.researchProgress.Remove(researchType.Id);

			CacheCompletedResearch(researchType);

			SplashMessageSystem.Instance.ShowUnlockSplash(
				TextUtils.GetText("unlocks.research-complete"),
				researchType.Name,
				researchType.Modifiers);

			// Removing it and recaching moves CurrentResearch to the next queued research, or to
			// null.
			state.researchQueue.Remove(researchType.Id);
			CacheResearchQueue();

			PubsubManager.Instance?.DispatchConstructionTypeChanged();
			PubsubManager.Instance?.DispatchResearchComplete(researchType);

			Debug.Log("Research complete: " + researchType.Key);

			AnalyticsManager.LogGenericEvent("PlayerActions:Research:Complete:" + researchType.Key);
		}

		public IEnumerable<ResearchType> GetPossibleResearches()
		{
			return TypesManager.Instance.GetAllEntities<ResearchType>().Where(x => !IsResearchComplete(x) && x.IsUnlocked && ArePrereqsMet(x));
		}

		public float GetResearchProgress(ResearchType researchType)
		{
			// -1 marks a research with no progress entry, which IsResearchUnlocked relies on.
			return state.researchProgress.GetOrDefault(researchType.Id, -1);
		}

		public void GetResearchProgressExact(ResearchType researchType, out int have, out int need)
		{
			need = researchType.ResearchPoints;

			have = Mathf.RoundToInt(state.researchProgress.GetOrDefault(researchType.Id, 0));
		}

		public bool ArePrereqsMet(ResearchType research)
		{
			foreach (ResearchType prereq in research.Prereqs)
			{
				if (!IsResearchComplete(prereq))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Applies the research's modifiers to the player unit; called on completion and again for
		/// each completed research in InitAfterCaching.
		/// </summary>
		protected void CacheCompletedResearch(ResearchType researchType)
		{
			if (researchType.Modifiers != null)
			{
				ModifiersManager.Instance.SetModifiers(PlayerCharacter.Instance.PlayerUnit, researchType.Modifiers);
			}
		}
	}
}
