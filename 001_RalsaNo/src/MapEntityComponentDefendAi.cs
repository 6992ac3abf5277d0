/*
 * Drives a defensive entity that has an attacker component. Each `GiveOrders` call either finds a
 * target in range and attaches an attack task, or drops the current task once its target is gone
 * or out of range. The current task is kept both as a reference in state and as a cached
 * component, and `InitAfterCaching` restores the cached one from the reference. The constructor
 * subscribes to child-component removal, so a task removed from outside also clears the cached
 * task.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class MapEntityComponentDefendAi : MapEntityComponent
	{
		protected MapEntityComponentAttackTask? givenTask;

		protected MapEntityComponentAttacker attacker;
		private bool isClearingCommands;
		private bool wasDisabled;

		protected State.MapEntityComponentDefendAiState State => (State.MapEntityComponentDefendAiState)state;

		public MapEntityComponentDefendAi(State.MapEntityComponentDefendAiState state, MapEntity obj) : base(state, obj) {
			obj.onChildComponentRemoved += ComponentRemoved;
		}

		public override void InitAfterCaching() {
			givenTask = Map.GetComponentFromRef<MapEntityComponentAttackTask>(State.currentTask);
			attacker = MapEntity.GetComponentsOfType<MapEntityComponentAttacker>().First();
			base.InitAfterCaching();
		}

		public void GiveOrders(TurretAiSystem aiSystem) {
			// Only map objects can be disabled through the disable system. Any other entity is
			// always treated as enabled.
			bool disable = MapEntity is MapObject obj && !Map.DisableSystem.IsObjectEnabled(obj);
			// Commands are cancelled only on the step where the entity first becomes disabled, not
			// on every call while it stays disabled.
			bool changed = disable && !wasDisabled;
			wasDisabled = disable;
			if (changed) {
				CancelCommands();
			}

			if (disable) {
				return;
			}

			if (givenTask == null) {
				// A new attack is started only when the entity has no task components at all, so
				// tasks added by other code are left alone.
				if (MapEntity.GetComponentsOfType<ITask>().IsEmpty()) {
					//No task given, go attack something if we can
					var target = GetValidTarget(aiSystem);
					if (target != null) {
						CancelCommands();
						CommandAttack(attacker, target);
					}
				}
			} else if (!IsValidTarget(givenTask.Target))
				CancelCommands();
		}

		protected MapEntityComponentAttackable? GetValidTarget(TurretAiSystem aiSystem) => aiSystem.GetTargetInRange(attacker, MapEntity.CenterPosition);

		protected bool IsValidTarget(MapEntityComponentAttackable target) {
			if (target == null)
				return false;
			// Squared distances are compared, so no square root is needed. A range of 5 allows a
			// squared distance of up to 25.
			return MapEntity.CenterPosition.GetDistanceSquared(target.MapEntity.CenterPosition) <= attacker.Range * attacker.Range;
		}

		protected void CancelCommands() {
			// Removing each task raises the removal event. This flag makes `ComponentRemoved`
			// ignore those events instead of re-entering this method.
			isClearingCommands = true;
			// The task list is copied before the loop because removing components changes the live
			// collection.
			foreach (var comp in new List<ITask>(MapEntity.GetComponentsOfType<ITask>())) {
				MapEntity.RemoveComponent((GameComponent)comp);
			}
			State.currentTask = null;
			givenTask = null;
			isClearingCommands = false;
		}

		protected void CommandAttack(MapEntityComponentAttacker attacker, MapEntityComponentAttackable attackable) {
			// The new attack task stores entity references to this attacker and the target. Its
			// own reference is saved in state so `InitAfterCaching` can restore it.
			var attackTaskComp = (MapEntityComponentAttackTask)MapEntity.AddComponent(new State.MapEntityComponentAttackTaskState(attacker.GetEntityRef(), attackable.GetEntityRef()));
			State.currentTask = attackTaskComp.GetEntityRef();
			givenTask = attackTaskComp;
		}

		protected void ComponentRemoved(GameComponent component) {
			if (isClearingCommands)
				return;
			// Runs only when the tracked task is removed by something other than `CancelCommands`.
			// The method then clears the state reference and any remaining tasks.
			if (component == givenTask)
				CancelCommands();
		}
	}
}
