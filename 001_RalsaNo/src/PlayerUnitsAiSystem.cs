/*
 * Runs the player-controlled units: each follows move orders set on its component and attacks
 * enemy-side targets that come within its weapon range. The constructor registers handlers that
 * track every attackable with the "enemy" tag and every entity with a player-controlled component.
 * Simulate walks the units, and ExecuteAi chooses between keeping an attack, applying a new order,
 * attacking or resuming a move. Orders are carried out by adding attack and move task components,
 * and each new one removes the previous tasks first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class PlayerUnitsAiSystem
    {
        protected MapInstance map;
        protected TypesManager typesManager;
        protected EntityFilterType entityFilter;
        protected BlockedTilesManager blockedTilesManager;

        /// <summary>
        /// Only attackables with the "enemy" tag are kept here.
        /// </summary>
        protected HashSet<MapEntityComponentAttackable> targets = new HashSet<MapEntityComponentAttackable>();
        protected HashSet<UnitComponentPlayerControlled> ais = new HashSet<UnitComponentPlayerControlled>();

        public PlayerUnitsAiSystem(MapInstance map, BlockedTilesManager blockedTilesManager,
            TypesManager typesManager)
        {
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
            this.typesManager = typesManager;

            entityFilter = typesManager.GetByKey<EntityFilterType>("block-player");

            map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);

            map.UnitsManager.RegisterComponentHandler<UnitComponentPlayerControlled>(AddAi, RemoveAi);
            map.ObjectsManager.RegisterComponentHandler<UnitComponentPlayerControlled>(AddAi, RemoveAi);
        }

        public void Simulate(float deltaTime)
        {
            foreach (var ai in ais)
                ExecuteAi(ai);
        }


        /// <summary>
        /// True when any unit still has a destination whose move-attack flag matches the argument.
        /// </summary>
        public bool HasMoveCommands(bool moveAttack)
        {
            return ais.Where(x => x.MoveCommandDest != null && x.MoveAttack == moveAttack).IsEmpty() == false;
        }

        protected void AddAttackable(MapEntityComponentAttackable component)
        {
            if (IsValidTarget(component))
                targets.Add(component);
        }

        protected void RemoveAttackable(MapEntityComponentAttackable component)
        {
            targets.Remove(component);
        }

        protected void AddAi(UnitComponentPlayerControlled component)
        {
            ais.Add(component);
        }

        protected void RemoveAi(UnitComponentPlayerControlled component)
        {
            ais.Remove(component);
        }

        protected void ExecuteAi(UnitComponentPlayerControlled aiComponent)
        {
            // A changed order is applied once and its flag cleared. A destination starts a fresh
            // move, while a null destination cancels all tasks.
            if (aiComponent.CommandChanged)
            {
                aiComponent.ClearCommandsChangedFlag();
                if (aiComponent.MoveCommandDest != null)
                    CommandMove(aiComponent, aiComponent.MoveCommandDest);
                else
                    CancelCommands(aiComponent);
            }

            // A valid attack runs to completion. An invalid one is removed and the unit chooses
            // again in the same frame.
            if (aiComponent.AttackTask != null)
            {
                if (aiComponent.AttackTask.IsValid)
                    return;
                else
                    aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            }

            // A plain move ignores enemies; only a move-attack or an idle unit looks for targets.
            if (aiComponent.MoveTask != null && !aiComponent.MoveAttack)
                return;

            var targetInRange = GetTargetInRange(aiComponent);

            if (targetInRange != null)
            {
                CommandAttack(aiComponent, targetInRange);
                return;
            }

            // After an attack ends, a unit that still has a destination but no move task gets its
            // move reissued, so a move-attack resumes toward the same destination.
            if (aiComponent.MoveTask == null && aiComponent.MoveCommandDest != null)
            {
                CommandMove(aiComponent, aiComponent.MoveCommandDest);
                return;
            }
        }

        protected MapEntityComponentAttackable GetTargetInRange(UnitComponentPlayerControlled aiComponent)
        {
            // The range is squared once so it can be compared with squared distances.
            float attackRangeSquared = aiComponent.Attacker.Range;
            attackRangeSquared *= attackRangeSquared;
            // Returns the first target in range in the set's enumeration order, not necessarily
            // the nearest one.
            foreach (var attackable in targets)
            {
                if (aiComponent.MapEntity.GetDistanceSquared(attackable.MapEntity) <= attackRangeSquared)
                {
                    return attackable;
                }
            }

            return null;
        }

        protected bool IsValidTarget(MapEntityComponentAttackable component)
        {
            return component.IsAttackableByTag("enemy");
        }

        protected void CommandAttack(UnitComponentPlayerControlled aiComponent, MapEntityComponentAttackable target)
        {
            if (aiComponent.AttackTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            // The move task is dropped before attacking; ExecuteAi reissues it later while
            // MoveCommandDest is still set.
            if (aiComponent.MoveTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.MoveTask.ThisComponent);
            var attackTask = (MapEntityComponentAttackTask)aiComponent.MapEntity.AddComponent(
                new MapEntityComponentAttackTaskState(aiComponent.Attacker.GetEntityRef(), target.GetEntityRef(), false));
            aiComponent.SetAttackTask(attackTask);
        }

        protected void CommandMove(UnitComponentPlayerControlled aiComponent, WorldPosition dest)
        {
            if (aiComponent.AttackTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            if (aiComponent.MoveTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.MoveTask.ThisComponent);
            // The new move task is recorded on the component so later frames see MoveTask as set.
            aiComponent.SetMoveTask((UnitComponentMoveTask)aiComponent.MapEntity.AddComponent(
                new UnitComponentMoveTaskState(dest)));
        }

        protected void CancelCommands(UnitComponentPlayerControlled aiComponent)
        {
            if (aiComponent.AttackTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            if (aiComponent.MoveTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.MoveTask.ThisComponent);
        }
    }
}
