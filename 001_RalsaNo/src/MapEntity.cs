/*
 * Base for entities placed on a map: position comes from the entity state's world position, and
 * grid position, distance and closest-point helpers derive from it. SetPosition writes the new
 * position and raises onPositionChanged and onGridChanged only when the world or grid position
 * changed. InitAfterCaching initializes each map component, records the attackable one, marks
 * caching finished, then drops components marked IRemoveAfterInit; components added later are
 * initialized at once by AddComponent. GetAttackEffects gathers matching attack effects from the
 * entity's active status effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo {

    public abstract class MapEntity : GameEntity, IMapEntity, IPositionChangeDispatcher, IHasWorldPosition, IHasGridPosition
        , IDisplayedEntity, IHasDistanceCalc
    {
        public MapEntity ThisMapEntity
        {
            get { return this; }
        }

        public virtual string DebugName { get { return Name + "-" + EntityId; } }

        public virtual WorldPosition CenterPosition { get { return State.worldPosition; } }
        public virtual WorldPosition WorldPosition { get { return CenterPosition; } }
        public virtual GridPosition GridPosition { get { return CenterPosition.ToGridPosition(); } }
        public virtual MapInstance MapInstance
        {
            get { return map; }
        }

        /// <summary>
        /// Default to zero, overide in class of higher view range! 
        /// </summary>
        public virtual float VisionRange
        {
            get { return 0f; }
        }

        public virtual bool IsFloor
        {
            get { return false; }
        }

        public virtual bool IsOnFloor
        {
            get { return !IsFloor; }
        }


        public virtual HashSet<string> Tags {
            get { return null; }
        }

        public virtual IEntityDisplayDefinition Display
        {
            get { return null; }
        }

        public MapEntityComponentAttackable Attackable { get; protected set; }

        public abstract string Name { get; }
        public abstract string PrefabName { get; }
        public abstract Vector3 PrefabPosition { get; }
        public abstract Vector3 EulerAngles { get; }

        public event Action onPositionChanged;
        public event Action onGridChanged;

        public bool IsFinishedCaching { get; protected set; }

        protected MapEntityState State { get { return (MapEntityState)state;  } }
        protected MapInstance map;

        public MapEntity(MapEntityState state, MapInstance map) : base(state) {
            this.map = map;
        }

        public string GameObjectName { get { return DebugName; } }

        public virtual void SetPosition(WorldPosition pos)
        {
            // Old values are captured before the write so both change checks compare against the
            // previous position.
            WorldPosition oldPosition = State.worldPosition;
            GridPosition oldGridPos = oldPosition.ToGridPosition();

            State.worldPosition = pos;
            GridPosition newGridPos = pos.ToGridPosition();

            if (onPositionChanged != null && pos != oldPosition) {
                onPositionChanged();
			}
            // Moving within one tile fires only onPositionChanged; crossing a tile boundary fires
            // both events.
            if (onGridChanged != null && oldGridPos != newGridPos) {
                onGridChanged();
			}
        }

       
        public virtual void InitAfterCaching() {
            foreach (GameComponent comp in components.Values) {
                if (comp is MapEntityComponent) {
                    (comp as MapEntityComponent).InitAfterCaching();
                    // If several attackable components exist, the last one visited is kept.
                    if (comp is MapEntityComponentAttackable) {
                        Attackable = comp as MapEntityComponentAttackable;
					}
				}
			}

            IsFinishedCaching = true;

            // ToArray takes a snapshot so removing components does not disturb the enumeration.
            foreach (var comp in GetComponentsOfType<IRemoveAfterInit>().ToArray()) {
                RemoveComponent(comp as GameComponent);
            }
		}

        public override GameComponent AddComponent(GameComponentState componentState)
        {
            var result = base.AddComponent(componentState);
            // Before caching finishes, new components wait for InitAfterCaching; afterwards they
            // are initialized here right away.
            if (IsFinishedCaching && result is MapEntityComponent) {
                (result as MapEntityComponent).InitAfterCaching();
            }
            return result;
        }


        public virtual float GetDistanceSquared(WorldPosition pos) {
            return pos.GetDistanceSquared(CenterPosition);
        }

        public virtual float GetDistanceSquared(IHasDistanceCalc other) {
            // Uses the other entity's closest point to this center, while this side always
            // measures from its own center.
            return GetDistanceSquared(other.GetClosestWorldPoint(CenterPosition));
        }
        
        /// <summary>
        /// Point-like by default: every query returns the center.
        /// </summary>
        public virtual WorldPosition GetClosestWorldPoint(WorldPosition pos) {
            return CenterPosition;
        }

        public virtual MapEntityComponentRefState GetObjectRef() {
            // Reference built with component id 0, this entity's id and its map-entity class.
            return new MapEntityComponentRefState(0U, EntityId, GameUtils.GetMapEntityClassFromObj(this));
        }

        public override string ToString() {
            return DebugName;
        }

        public virtual IEnumerable<GridPosition> GetPositions() {
            return new [] {GridPosition};
        }

        
        public virtual IEnumerable<AttackEffectBase> GetAttackEffects(MapEntityComponentAttackable target, HashSet<string> specifiers) {
            IEnumerable<StatusEffectType> activeEffects = SystemsManager.Instance.StatusEffectsSystem.GetActiveEffectsForEntity(this);
            // Returns null when the status system has no effects for the entity, but an empty list
            // when effects exist and none match.
            if (activeEffects == null) {
                return null;
            }
            List<AttackEffectBase> result = new List<AttackEffectBase>();
            foreach (StatusEffectType effect in activeEffects) {
                if (effect.AtackEffects == null) {
                    continue;
                }

                foreach (AttackEffectBase attackEffect in effect.AtackEffects) {
                    if (attackEffect.IsSpecifiersMatch(specifiers)) {
                        result.Add(attackEffect);
                    }
				}
			}
            return result;
        }
    }
}
