/*
 * Gives orders to defensive AI components on units and objects and answers their target queries.
 * It tracks attackable components that pass the enemy tag check in a map keyed by entity, and
 * defend AIs in a set. Both are maintained through component handlers on the units and objects
 * managers. Simulate asks each AI to GiveOrders, passing this system so the AI can call
 * GetTargetInRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class TurretAiSystem
    {
        protected MapInstance map;

        public HashSet<MapEntityComponentDefendAi> ais = new HashSet<MapEntityComponentDefendAi>();
        protected Dictionary<MapEntity, MapEntityComponentAttackable> targetComps = new Dictionary<MapEntity, MapEntityComponentAttackable>();
        
        public TurretAiSystem(MapInstance map)
        {
            this.map = map;
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentDefendAi>(AddAi, RemoveAi);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentDefendAi>(AddAi, RemoveAi);
        }

        public void Simulate(float deltaTime)
        {
            foreach (var ai in ais)
            {
                ai.GiveOrders(this);
            }
        }

        public MapEntityComponentAttackable GetTargetInRange(MapEntityComponentAttacker attacker, WorldPosition position)
        {
            // Only units are searched, around the attacker's center within its Range and filtered
            // to entities in targetComps. The first match the position manager yields is returned,
            // so the choice follows its ordering.
            var unit = map.UnitsManager.UnitPositionManager.GetUnitsInRange(attacker.MapEntity.CenterPosition, attacker.Range, x => targetComps.ContainsKey(x)).FirstOrDefault();
            if (unit != null)
            {
                return targetComps[unit];
            }

            return null;
        }

        protected void AddAttackable(MapEntityComponentAttackable component)
        {
            if (IsValidTarget(component))
            {
                // Keyed by entity, so a second qualifying attackable on the same entity replaces
                // the first.
                targetComps[component.MapEntity] = component;
            }
        }

        protected void RemoveAttackable(MapEntityComponentAttackable component)
        {
            // Entities that were never added are ignored.
            if (targetComps.ContainsKey(component.MapEntity))
                targetComps.Remove(component.MapEntity);
        }
        
        protected void AddAi(MapEntityComponentDefendAi component)
        {
            ais.Add(component);
        }

        protected void RemoveAi(MapEntityComponentDefendAi component)
        {
            ais.Remove(component);
        }
        
        protected bool IsValidTarget(MapEntityComponentAttackable component)
        {
            // Only attackables accepting the enemy tag become turret targets.
            return component.IsAttackableByTag("enemy");
        }
    }
}
