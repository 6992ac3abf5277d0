/*
 * Tracks how long each ability has left on cooldown, in a serializable dictionary keyed by the
 * ability's cooldown key, so abilities that share a key share one cooldown. SetOnCooldown writes
 * the full cooldown time. Simulate counts each entry down and removes it once it drops below zero.
 * Queries treat a missing key as ready, with zero time left.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class ActiveAbilitiesManager {
		protected State state;
		
		public static ActiveAbilitiesManager Instance { get; protected set; }

		public ActiveAbilitiesManager(State state) {
			this.state = state;
			Instance = this;
		}

		public void Simulate(float deltaTime, float unscaledTime) {
			// Iterates a snapshot array because entries are removed or overwritten inside the
			// loop, which would break a live dictionary enumerator.
			foreach (var kv in state.activeCooldowns.ToArray()) {
				if (DebugSettings.Instance.noAbilityCooldown) {
					state.activeCooldowns.Remove(kv.Key);
					continue;
				}
				
				float newValue = kv.Value - deltaTime;
				// Example: 0.5 left with deltaTime 0.6 gives -0.1, so the entry is removed; a
				// value landing exactly on 0 stays for one more frame.
				if (newValue < 0) {
					state.activeCooldowns.Remove(kv.Key);
				} else {
					state.activeCooldowns[kv.Key] = newValue;
				}
			}
		}
		
		public bool IsAbilityUsable(ActiveAbilityType ability) {
			return IsAbilitySelectable(ability) && 
				!state.activeCooldowns.ContainsKey(ability.CooldownKey) && ability.CanUseNow();
		}
		
		public bool IsAbilitySelectable(ActiveAbilityType ability) {
			return ability.IsUnlocked;
		}

		public void SetOnCooldown(ActiveAbilityType ability) {
			if (ability.CooldownTime <= 0) {
				return;
			}
			state.activeCooldowns[ability.CooldownKey] = ability.CooldownTime;
		}

		public float GetAbilityCooldown(ActiveAbilityType ability) {
			return state.activeCooldowns.GetOrDefault(ability.CooldownKey, 0f);
		}

		public void GetAbilityCooldown(ActiveAbilityType ability, out float val, out float normalized) {
			if (ability == null || ability.CooldownTime <= 0) {
				val = normalized = 0;
				return;
			}
			val = GetAbilityCooldown(ability);
			// Runs from 1 right after SetOnCooldown down toward 0; the early return above avoids
			// dividing by a zero cooldown time.
			normalized = val / ability.CooldownTime;
		}

		[Serializable]
		public class State {
			public Dictionary<string, float> activeCooldowns;

			public State() {
				activeCooldowns = new Dictionary<string, float>();
			}
		}
	}
}
