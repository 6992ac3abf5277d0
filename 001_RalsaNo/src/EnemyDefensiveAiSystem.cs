/*
 * Runs guard-style enemies that hold a home position, attack player-side targets that come near,
 * chase them within a leash and walk back home. The constructor registers component handlers that
 * keep three things up to date as entities gain or lose attackable and defensive-AI components:
 * the set of AIs, their per-AI state, and a target lookup. Simulate then runs ExecuteAi on each AI
 * every frame. Targets are only entities attackable by the "player" tag. Units are found through
 * the map's unit position manager, filtered by that lookup, and map objects through a separate
 * grid partition. Every decision becomes a task component (attack, chase or move home) added to
 * the entity, and each new task is added only after the earlier ones are removed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class EnemyDefensiveAiSystem
    {
        protected MapInstance map;
        protected TypesManager typesManager;

        /// <summary>
        /// Holds map objects only. Units are never stored here and are looked up through the unit
        /// position manager instead. Only objects that passed IsValidTarget are inserted.
        /// </summary>
        protected RectGridSpacePartitionManager<MapObject> objTargets;
        /// <summary>
        /// Maps every valid target entity, unit or object, to its attackable component. It serves
        /// as the filter for unit queries and as the way from a found entity back to its component.
        /// </summary>
        protected Dictionary<MapEntity, MapEntityComponentAttackable> targetComps =
            new Dictionary<MapEntity, MapEntityComponentAttackable>();
        protected HashSet<UnitComponentDefensiveAi> ais = new HashSet<UnitComponentDefensiveAi>();

        protected RangeValue aggroCheckInterval;
        /// <summary>
        /// Cached attackable of the player's unit. Simulate fetches it lazily, and RemoveAttackable
        /// clears it when that component goes away, so a replacement player unit is picked up on a
        /// later frame.
        /// </summary>
        protected MapEntityComponentAttackable playerUnitAttackable;

        protected StatModifierType untargetableStat;

        /// <summary>
        /// Per-AI countdown and aggro flag, created in AddAi and dropped in RemoveAi. ExecuteAi and
        /// the neighbour alert index it directly, so each AI they touch needs an entry.
        /// </summary>
        protected Dictionary<UnitComponentDefensiveAi, AiStateInfo> aiStates =
            new Dictionary<UnitComponentDefensiveAi, AiStateInfo>();

        /// <summary>
        /// Recomputed at the start of each Simulate and read by all AIs that frame. When set, the
        /// player unit is skipped as a target and an attack already aimed at it is dropped.
        /// </summary>
        protected bool playerUntargetable;

        public EnemyDefensiveAiSystem(MapInstance map, TypesManager typesManager)
        {
            this.map = map;
            this.typesManager = typesManager;
            // Sized to the whole map so any object position can be inserted.
            objTargets = new RectGridSpacePartitionManager<MapObject>(map.Size, 10);

            aggroCheckInterval = GameConfig.Config.GetValue<RangeValue>("config.ai.aggroCheckInterval");
            this.untargetableStat = TypesManager.GetByKeyWithNull<StatModifierType>("untargetable");

            // Handlers go on both the unit and object managers, so either kind of entity can be a
            // target or run this AI.
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);

            map.UnitsManager.RegisterComponentHandler<UnitComponentDefensiveAi>(AddAi, RemoveAi);
            map.ObjectsManager.RegisterComponentHandler<UnitComponentDefensiveAi>(AddAi, RemoveAi);
        }

        public void Simulate(float deltaTime)
        {
            // A zero time step skips the whole frame, so no aggro timer counts down and no task is
            // issued.
            if (deltaTime.FloatEqual(0f))
                return;
            if (playerUnitAttackable == null)
                playerUnitAttackable = PlayerCharacter.Instance?.PlayerUnit?.Attackable;

            // The untargetable stat is applied to a base of 0, so any positive result means some
            // modifier currently makes the player untargetable.
            playerUntargetable = playerUnitAttackable != null && StatModifiersManager.Instance
                .ApplyModifiers(0f, playerUnitAttackable.MapEntity, untargetableStat) > 0f;

            foreach (var controller in ais)
                ExecuteAi(controller, deltaTime);
        }

        protected void AddAttackable(MapEntityComponentAttackable component)
        {
            // Components that fail the tag check are never stored, so neither search can ever
            // return them.
            if (IsValidTarget(component))
            {
                targetComps[component.MapEntity] = component;
                if (component.MapEntity is MapObject mapObject)
                    objTargets.AddObject(mapObject);
            }
        }

        protected void RemoveAttackable(MapEntityComponentAttackable component)
        {
            if (component.MapEntity is MapObject mapObject)
                objTargets.RemoveObject(mapObject);
            // Removal is unconditional; removing a dictionary key that was never added just
            // returns false.
            targetComps.Remove(component.MapEntity);
            if (playerUnitAttackable == component)
                playerUnitAttackable = null;
        }

        protected void AddAi(UnitComponentDefensiveAi component)
        {
            ais.Add(component);
            aiStates[component] = new AiStateInfo();
            // The first scan waits a random time drawn from the configured interval, so AIs added
            // together are spread out rather than all scanning on the same frame.
            SetNextAggroCheck(aiStates[component]);
        }

        protected void RemoveAi(UnitComponentDefensiveAi component)
        {
            ais.Remove(component);
            aiStates.Remove(component);
        }

        protected void SetNextAggroCheck(AiStateInfo stateInfo)
        {
            stateInfo.nextAggroCheck = aggroCheckInterval.GetRandomFloat();
        }

        protected void ExecuteAi(UnitComponentDefensiveAi aiComponent, float deltaTime)
        {
            // Home is fixed lazily on the first run, at wherever the unit stands at that moment.
            if (aiComponent.HomePosition == null)
                aiComponent.SetHomePosition(aiComponent.Unit.CenterPosition);

            var stateInfo = aiStates[aiComponent];
            float attackRange = aiComponent.Attacker.Range;
            float aggroRange = aiComponent.AggroRange;
            float deaggroRange = aiComponent.DeaggroRange;

            var prevAggroed = stateInfo.aggroed;

            // An ongoing attack is left alone unless its task reports invalid, or it targets the
            // player while the player is untargetable. In that case every task is cancelled and
            // the rest of the method picks a new action in this same frame.
            if (aiComponent.AttackTask != null)
            {
                if (aiComponent.AttackTask.IsValid &&
                    !(playerUntargetable && aiComponent.AttackTask.Target.MapEntity.IsEntityPlayerUnit()))
                    return;
                else
                    CancelPreviousCommands(aiComponent);
            }

            // Only an AI that is already aggroed picks a fight within attack range every frame,
            // measured from its current position. An idle guard must wait for its timed scan.
            if (prevAggroed)
            {
                var targetInRange = GetTargetInRange(aiComponent, attackRange);
                if (targetInRange != null )
                {
                    CommandAttack(aiComponent, stateInfo, targetInRange);
                    return;
                }
            }

            // Scans happen only when the countdown drops to zero or below, and then a new random
            // delay is drawn. Example: with a drawn delay of 0.5 and steps of 0.2 s, the countdown
            // goes 0.3, 0.1, -0.1, so the scan runs on the third frame.
            stateInfo.nextAggroCheck -= deltaTime;
            if (stateInfo.nextAggroCheck > 0f)
                return;
            SetNextAggroCheck(stateInfo);

            // Once aggroed, the scan radius switches from the aggro range to the deaggro range,
            // still centred on home.
            if (prevAggroed)
                aggroRange = deaggroRange;
            var aggroTarget = GetAggroInRange(aiComponent, aggroRange);

            // A chase is kept only while the scan still returns its own target. A different
            // nearest target, or no target at all, cancels it.
            if (aiComponent.ChaseTask != null)
                if (aggroTarget == null || aggroTarget.MapEntity != aiComponent.ChaseTask.Target)
                    CancelPreviousCommands(aiComponent);

            if (aiComponent.ChaseTask == null && aggroTarget != null)
            {
                ChaseTarget(aiComponent, stateInfo, aggroTarget);
                // On first aggro, every unit with a defensive AI within IndirectRange of this AI's
                // home is marked aggroed, including this one. Those guards then attack anything in
                // their attack range on their next run and scan with their deaggro range.
                if (!prevAggroed)
                {
                    foreach (var unit in map.UnitsManager.UnitPositionManager.GetUnitsInRange(aiComponent.HomePosition,
                        aiComponent.IndirectRange))
                    {
                        var helperAi = unit.GetComponentOfType<UnitComponentDefensiveAi>();
                        if (helperAi != null)
                            aiStates[helperAi].aggroed = true;
                    }
                }

                return;
            }

            // Also reached when an existing chase matches the scanned target; in that case the
            // chase simply continues and nothing is issued.
            if (aiComponent.ChaseTask == null)
                ReturnToGuardPoint(aiComponent, stateInfo);
        }

        protected bool IsValidTarget(MapEntityComponentAttackable component)
        {
            return component.IsAttackableByTag("player");
        }

        protected MapEntityComponentAttackable GetTargetInRange(UnitComponentDefensiveAi aiComponent, float range)
        {
            // UpdateMin keeps the candidate with the smallest squared distance, so the nearest
            // target within range is returned, or null if none.
            MapEntityComponentAttackable bestTarget = null;
            float bestDistance = float.MaxValue;

            foreach (var unit in map.UnitsManager.UnitPositionManager.GetUnitsInRange(aiComponent.MapEntity.CenterPosition, range,
                         x => targetComps.ContainsKey(x)))
            {
                // The object loop has no such check because it only sees map objects.
                if (playerUntargetable && unit.IsPlayerUnit)
                    continue;

                Utils.UpdateMin(targetComps[unit], unit.CenterPosition.GetDistanceSquared(aiComponent.MapEntity.CenterPosition),
                    ref bestTarget, ref bestDistance);
            }

            foreach (var obj in objTargets.GetObjectsInRange(aiComponent.MapEntity.CenterPosition, range))
            {
                Utils.UpdateMin(targetComps[obj], obj.GetDistanceSquared(aiComponent.MapEntity.CenterPosition), ref bestTarget,
                    ref bestDistance);
            }

            return bestTarget;
        }

        protected MapEntityComponentAttackable GetAggroInRange(UnitComponentDefensiveAi aiComponent, float range)
        {
            MapEntityComponentAttackable bestTarget = null;
            float bestDistance = float.MaxValue;

            // Candidates are gathered around home rather than around the guard, so the leash is
            // tied to the guard point, yet the nearest one is picked by distance to the guard's
            // current position. Example: two targets both within range of home, at 4 and 9 units
            // from the guard, give the one at 4 units.
            foreach (var unit in map.UnitsManager.UnitPositionManager.GetUnitsInRange(aiComponent.HomePosition, range, x => targetComps.ContainsKey(x)))
            {
                if (playerUntargetable && unit.IsPlayerUnit)
                    continue;

                Utils.UpdateMin(targetComps[unit], unit.CenterPosition.GetDistanceSquared(aiComponent.MapEntity.CenterPosition),
                    ref bestTarget, ref bestDistance);
            }

            foreach (var obj in objTargets.GetObjectsInRange(aiComponent.HomePosition, range))
            {
                Utils.UpdateMin(targetComps[obj], obj.GetDistanceSquared(aiComponent.MapEntity.CenterPosition), ref bestTarget,
                    ref bestDistance);
            }

            return bestTarget;
        }

        protected void CancelPreviousCommands(UnitComponentDefensiveAi aiComponent)
        {
            // The attack task is removed as the component itself; the chase and return tasks are
            // removed through their ThisComponent.
            if (aiComponent.AttackTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            if (aiComponent.ChaseTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.ChaseTask.ThisComponent);
            if (aiComponent.ReturnTask != null)
                aiComponent.MapEntity.RemoveComponent(aiComponent.ReturnTask.ThisComponent);
        }

        protected void CommandAttack(UnitComponentDefensiveAi aiComponent, AiStateInfo aiState, MapEntityComponentAttackable target)
        {
            CancelPreviousCommands(aiComponent);
            // Attacking always counts as aggro, so the next frames keep looking for targets within
            // attack range.
            aiState.aggroed = true;
            var attackTask = (MapEntityComponentAttackTask)aiComponent.MapEntity.AddComponent(
                new MapEntityComponentAttackTaskState(aiComponent.Attacker.GetEntityRef(), target.GetEntityRef(), false));
            aiComponent.SetAttackTask(attackTask);
        }

        protected void ReturnToGuardPoint(UnitComponentDefensiveAi aiComponent, AiStateInfo aiState)
        {
            // Within squared distance 0.3 of home (about 0.55 units) the guard counts as home and
            // no move is issued. Returning drops aggro, so the next scan uses the normal aggro
            // range again.
            aiState.aggroed = false;
            if (aiComponent.ReturnTask != null || aiComponent.MapEntity.CenterPosition.GetDistanceSquared(aiComponent.HomePosition) <= 0.3f)
                return;
            CancelPreviousCommands(aiComponent);
            // If home lies on a tile blocked for the block-enemy filter, it is replaced by the
            // unblocked position found, and that position stays the home for later returns.
            var entityFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy");
            var unblockedHome = GameUtils.CheckAndUnblockPosition(map, aiComponent.HomePosition, entityFilter);
            if (unblockedHome != null)
            {
                aiComponent.SetHomePosition(unblockedHome);
            }
            aiComponent.ReturnTask = (UnitComponentMoveTask)aiComponent.Unit.AddComponent(
                new UnitComponentMoveTaskState(aiComponent.HomePosition));
        }

        protected void ChaseTarget(UnitComponentDefensiveAi aiComponent, AiStateInfo aiState, MapEntityComponentAttackable target)
        {
            CancelPreviousCommands(aiComponent);
            aiState.aggroed = true;
            // The attacker's range is passed to the chase task. Because the AI is now aggroed,
            // ExecuteAi switches to an attack as soon as a target lies within that range.
            aiComponent.ChaseTask = (UnitComponentChaseTask)aiComponent.MapEntity.AddComponent(
                new UnitComponentChaseTaskState(target.GetEntityRef(), aiComponent.Attacker.Range));
        }

        public class AiStateInfo
        {
            /// <summary>
            /// Seconds left until the next scan, counted down by deltaTime in ExecuteAi.
            /// </summary>
            public float nextAggroCheck;
            /// <summary>
            /// Set by attacking, by chasing or by a neighbour's alert. It is cleared only by
            /// ReturnToGuardPoint.
            /// </summary>
            public bool aggroed;
        }
    }
}
