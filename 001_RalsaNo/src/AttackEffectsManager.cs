/*
 * Applies a hit to a target. It deals the damage from the attacker's position and plays the
 * attacker's hit sound at the target's center. It then runs each attack effect the attacker
 * supplies for that target, and spawns the effect's hit prefab when one is named and loads.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class AttackEffectsManager {
		public static AttackEffectsManager Instance { get; protected set; }

		public AttackEffectsManager() {
			Instance = this;
		}

		public void Simulate(float deltaTime, float unscaledTime) {

		}

		public void TargetHit(MapEntityComponentAttackable target, float dmg, IAttacker attacker) {
			target.TakeDamage(dmg, attacker.AttackerPosition, 1);
			
			AudioManager.PlayClipAtPoint(attacker.HitSoundEffect, target.MapEntity.CenterPosition);
			
			if (attacker.GetAttackEffects(target) != null) {
				foreach (AttackEffectBase effect in attacker.GetAttackEffects(target)) {
					effect.DoAttackEffect(attacker, target, dmg);
					var prefab = String.IsNullOrEmpty(effect.HitEffectPrefab) ? null : 
						ResourceLoader<GameObject>.GetResource("Prefabs/Effects", effect.HitEffectPrefab, false);
					if (prefab != null) {
						WorldPosition position = target.MapEntity.CenterPosition;
						var obj = UnityEngine.Object.Instantiate(prefab, position.ToVector3(target.Map.FloorHeightManager.GetHeight(position.ToGridPosition())), Quaternion.identity);
						// The spawned effect faces from the target back toward the attacker.
						obj.transform.forward = (attacker.AttackerPosition - position).ToVector3();
					}
				}
			}
		}
	}
}
