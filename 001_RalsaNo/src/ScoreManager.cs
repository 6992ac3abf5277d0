/*
 * Records three run-wide facts in a serializable State (the hardest raid difficulty beaten,
 * whether the game was won, how many expansions were bought) and turns them, together with live
 * game data, into a weighted score. The constructor keeps the given state and publishes itself as
 * the static Instance, so the most recently constructed manager is the one reached globally.
 * CalculateScore reads per-category weights from the "config.score.values" entry, multiplies each
 * raw quantity by its weight, rounds it and sums the six results.
 */
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class ScoreManager
	{
		[System.Serializable]
		public class State
		{
			public float maxDefeatedRaidDifficulty;
			public bool isVictory;
			public int expansionsPurchased;
		}

		public static ScoreManager Instance { get; protected set; }

		private State state;

		public ScoreManager(State state)
		{
			this.state = state;

			ScoreManager.Instance = this;

		}

		/// <summary>
		/// Only the maximum is kept: beating difficulty 3 and then 2 leaves 3 stored.
		/// </summary>
		public void RaidDefeated(float difficultyVal)
		{
			state.maxDefeatedRaidDifficulty = Mathf.Max(difficultyVal, state.maxDefeatedRaidDifficulty);
		}

		public void GameWon()
		{
			state.isVictory = true;
		}

		public void QuadPurchased()
		{
			state.expansionsPurchased++;
		}

		public int CalculateScore(MapInstance map, out System.Collections.Generic.Dictionary<string, int> scorePerCat)
		{
			ConfigEntity scoreValueConfig = GameConfig.Config.GetValue<ConfigEntity>("config.score.values");

			// The breakdown is rebuilt on every call, and the returned total is the sum of these
			// already-rounded values, so it matches the breakdown exactly.
			scorePerCat = new System.Collections.Generic.Dictionary<string, int>();

			// Example: a stored difficulty of 2.4 with weight 10 scores 24.
			scorePerCat["raid-defeated"] = Mathf.RoundToInt(state.maxDefeatedRaidDifficulty * scoreValueConfig.GetValue<float>("raid-defeated"));
			scorePerCat["population"] = Mathf.RoundToInt(GameUtils.GetSharedItemCount("worker") * scoreValueConfig.GetValue<float>("population"));
			// Sums ResearchPoints over completed research types only, then applies the weight.
			scorePerCat["research"] = Mathf.RoundToInt(TypesManager.Instance.GetAllEntities<ResearchType>().Where(x => ResearchManager.Instance.IsResearchComplete(x)).Select(x => x.ResearchPoints).Sum() * scoreValueConfig.GetValue<float>("research"));
			// Victory is a flat bonus: the full weight if the game was won, otherwise 0.
			scorePerCat["victory"] = Mathf.RoundToInt(state.isVictory ? scoreValueConfig.GetValue<float>("victory") : 0f);
			scorePerCat["infrastructure"] = Mathf.RoundToInt(PlayerCharacter.Instance.SkillsManager.Level * scoreValueConfig.GetValue<float>("infrastructure"));
			scorePerCat["expansion"] = Mathf.RoundToInt(state.expansionsPurchased * scoreValueConfig.GetValue<float>("expansion"));

			return scorePerCat.Values.Sum();
		}
	}
}
