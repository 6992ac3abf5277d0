/*
 * Task component that links an attacker to a target, both resolved from references in its state
 * once caching is done. It subscribes to removals in the target's entity manager and removes
 * itself from its own entity when the target goes away, unsubscribing again in ComponentRemoved.
 * InitAfterCaching has to run before ComponentRemoved, since the unsubscribe goes through Target.
 */
using RalsaNo.State;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class MapEntityComponentAttackTask : TypedMapEntityComponent, ITask, IMapEntityComponent
    {
        public Unit Unit {
            get { return (Unit) entity; }
        }

        public MapObject MapObject {
            get {return (MapObject) entity;}
        }

        public MapEntityComponentAttackable Target {get; private set;}
        public MapEntityComponentAttacker Attacker {get; protected set;}

		public bool IsValid {get; set; }

        public float AttackEndtime {get;set;}

        public bool FirstAttack { get; set; }

		protected new MapEntityComponentAttackTaskState State { get { return (MapEntityComponentAttackTaskState)state; } }

        public MapEntityComponentAttackTask(MapEntityComponentAttackTaskState state, MapEntity entity) : base(state, entity) 
        {
            IsValid = true;
            FirstAttack = true;
        }
		
		public override void InitAfterCaching()
		{
			base.InitAfterCaching();
			this.Target = Map.GetComponentFromRef<MapEntityComponentAttackable>(State.targetRef);
			this.Map.GetEntityManager(this.Target.MapEntity).onEntityRemoved += this.EntityRemoved;
			this.Attacker = Map.GetComponentFromRef<MapEntityComponentAttacker>(State.attackerRef);
		}

		public override void ComponentRemoved()
		{
			this.Map.GetEntityManager(this.Target.MapEntity).onEntityRemoved -= this.EntityRemoved;
			base.ComponentRemoved();
		}

		protected void EntityRemoved(MapEntity entity)
		{
            // The manager event fires for any removed entity of that kind, so only the target's
            // removal ends the task.
            if (entity == Target.MapEntity) {
				this.MapEntity.RemoveComponent(this);
			}
		}

		/// <summary>
		/// Explicit interface member that hands IMapEntityComponent the base class's EntityId.
		/// </summary>
		uint IMapEntityComponent.EntityId
		{
			get { return base.EntityId; }
		}
	}
}
