/*
 * Drives raid units carrying UnitComponentRaidAi, grouped by GroupId. Each Simulate first runs the
 * pending AI add and remove handlers and checks whether the player unit has the untargetable
 * modifier, then runs every group. A group recomputes the tiles reachable within aggro range only
 * after one of its units changed grid cell. It then collects attackable units and objects on those
 * tiles that passed IsValidTarget. With targets present, every unit attacks or chases the closest
 * one. Without targets, any unit lacking a move task gets a flow field move task toward the sorted
 * base positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class RaidAiSystem
    {
        protected RalsaNo.State.RaidAiSystemState state;
        protected MapInstance map;
        protected BlockedTilesManager blockedTilesManager;
        protected List<GridPosition> basePositions;
        protected FlowFieldMetadataState _flowFieldMetadataState;
        protected Dictionary<uint, RaidGroup> raidgroups = new Dictionary<uint, RaidGroup>();
        protected HashSet<MapEntityComponentAttackable> possibleTargets = new HashSet<MapEntityComponentAttackable>();
        protected DelayedAddRegister<UnitComponentRaidAi> delayedAdder;
        protected float raidMoveSpeed;
        protected int raidAggroRange;
        protected bool playerUntargetable;

        /// <summary>
        /// Each access builds a new FlowFieldMetadata, but its equality compares filter id and
        /// targets, so every instance matches the same dictionary key.
        /// </summary>
        public FlowFieldMetadata FlowFieldMetadata => new FlowFieldMetadata(FlowFieldMetadataState);
        /// <summary>
        /// Built once on first use and shared by all move tasks this system creates.
        /// </summary>
        protected FlowFieldMetadataState FlowFieldMetadataState => _flowFieldMetadataState ?? (_flowFieldMetadataState = CreateFFMetadataState());

        public RaidAiSystem(RalsaNo.State.RaidAiSystemState state, MapInstance map, List<GridPosition> basePositions)
        {
            this.state = state;
            this.map = map;
            this.basePositions = basePositions;
            blockedTilesManager = map.BlockedTilesManager;
            map.UnitsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            map.ObjectsManager.RegisterComponentHandler<MapEntityComponentAttackable>(AddAttackable, RemoveAttackable);
            // AI components reach AddAi and RemoveAi through delayedAdder, whose handlers Simulate
            // runs before iterating raidgroups.
            delayedAdder = new DelayedAddRegister<UnitComponentRaidAi>(AddAi, RemoveAi);
            map.UnitsManager.RegisterComponentHandler<UnitComponentRaidAi>(delayedAdder.ObjectAdded, delayedAdder.ObjectRemoved);
            raidMoveSpeed = GameConfig.Config.GetValue<float>("config.combat.raid-move-speed");
            raidAggroRange = GameConfig.Config.GetValue<int>("config.combat.raid-aggro-range");
        }

        public void Simulate(float deltaTime)
        {
            if (deltaTime.FloatEqual(0, 0.0001f))
                return;
            
            delayedAdder.CallHandlers();
            var player = PlayerCharacter.Instance?.PlayerUnit;
            // The player counts as untargetable when the untargetable modifier applied to a base
            // of 0 yields a positive value.
            playerUntargetable = player != null && StatModifiersManager.Instance.ApplyModifiers(0, player, TypesManager.GetByKeyWithNull<StatModifierType>("untargetable"), null) > 0;

            foreach (var raidGroup in raidgroups.Values)
            {
                ExecuteGroupAi(raidGroup);
            }
        }

        protected FlowFieldMetadataState CreateFFMetadataState()
        {
            // Targets are sorted by GetCompareValue so the same base set always produces the same
            // list, as FlowFieldMetadata's order-sensitive equality requires.
            return new FlowFieldMetadataState(
                TypesManager.GetByKeyWithNull<EntityFilterType>("block-enemy").Id,
                basePositions.OrderBy(x => x.GetCompareValue()).ToList()
            );
        }
        
        protected void AddAttackable(MapEntityComponentAttackable component)
        {
            // Only components passing IsValidTarget when added are tracked.
            if (IsValidTarget(component))
            {
                possibleTargets.Add(component);
            }
        }

        protected void RemoveAttackable(MapEntityComponentAttackable component)
        {
            possibleTargets.Remove(component);
        }

        protected void AddAi(UnitComponentRaidAi component)
        {
            // The group is created when the first unit with that id arrives.
            var raidGroup = raidgroups.GetOrAddFunc(component.GroupId, () => new RaidGroup(component.GroupId));
            raidGroup.units.Add(component);
            // OnUnitMoved flags the group to recompute aggro tiles; RemoveAi unsubscribes it.
            component.Unit.onGridChanged += raidGroup.OnUnitMoved;
            
            // Adopts an existing chase task so ChaseTarget can compare against its target.
            var chaseTask = component.Unit.GetComponentOfType<UnitComponentChaseTask>();
            if (chaseTask != null)
                component.ChaseTask = chaseTask;
        }

        protected void RemoveAi(UnitComponentRaidAi component)
        {
            var raidGroup = raidgroups.GetOrDefault(component.GroupId);
            if (raidGroup == null)
            {
                Debug.LogWarning("Trying to remove a raid AI but group is not found");
                return;
            }
            component.Unit.onGridChanged -= raidGroup.OnUnitMoved;
            raidGroup.units.Remove(component);
            // An empty group is dropped; a later unit with the same id starts a new group with
            // unitMoved set.
            if (raidGroup.units.Count == 0)
                raidgroups.Remove(raidGroup.groupId);
        }

        protected void ExecuteGroupAi(RaidGroup group)
        {
            UpdateAggroRange(group);
            group.isAggro = group.targetsInAggro.Count > 0;
                
            if (group.isAggro)
            {
                foreach (var unit in group.units)
                {
                    ExecuteAggro(unit, group);
                }
            }
            else
            {
                var maxSpeed = GetMaxSpeedForGroup(group);
                foreach (var unit in group.units)
                {
                    ExecuteNonAggro(unit, maxSpeed);
                }
            }
        }
        
        protected void UpdateAggroRange(RaidGroup group)
        {
            // Tiles are recomputed only after movement, but enemies are re-scanned every tick
            // since targets can move.
            if (group.unitMoved)
            {
                UpdateAggroTiles(group);
            }
            group.unitMoved = false;
            UpdateAggroEnemies(group);
        }
        
        protected void UpdateAggroTiles(RaidGroup group)
        {
            var range = GetAggroRange(group);
            var blockedTiles = blockedTilesManager.GetOrCreateBlockerMap(FlowFieldMetadata.Filter).blockedTiles;
            var unblockFilter = TypesManager.GetByKeyWithNull<EntityFilterType>("unblock-aggro");
            var unblockAggroTiles = blockedTilesManager.GetOrCreateBlockerMap(unblockFilter).blockedTiles;

            // Searches from all group units' cells in orthogonal steps up to range. A tile is
            // passable if it is free in the raid filter's blocker map or set in the unblock-aggro
            // map.
            MapSearcher mapSearcher = new MapSearcher(map.Size)
                .SetAllowDiagonal(false)
                .SetSearchDistance(0, range)
                .SetValidFunc((x, y) => !blockedTiles[x, y] || unblockAggroTiles[x, y])
                ;
            group.aggroTiles = mapSearcher.GetConnectedNeighborsHashSet(group.units.Select(x => x.Unit.GridPosition));
        }
        
        protected void UpdateAggroEnemies(RaidGroup group)
        {
            // A new set each tick, so targets that left the tiles drop out.
            group.targetsInAggro = new HashSet<MapEntityComponentAttackable>();
            foreach (var unit in map.UnitsManager.UnitPositionManager.GetUnitsInGrids(group.aggroTiles))
            {
                // Player units are ignored while the player is untargetable.
                if (playerUntargetable && unit.IsPlayerUnit)
                    continue;
                
                var attackable = unit.Attackable;
                if (attackable != null && possibleTargets.Contains(attackable))
                    group.targetsInAggro.Add(attackable);
            }
            // Objects are gathered in a set first so one found on several tiles is checked once.
            var possibleObjects = new HashSet<MapObject>();
            foreach (var tile in group.aggroTiles)
            {
                foreach (var obj in map.ObjectsManager.GetObjectsInTile(tile))
                {
                    possibleObjects.Add(obj);
                }
            }
            foreach (var obj in possibleObjects)
            {
                var attackable = obj.Attackable;
                if (attackable != null && possibleTargets.Contains(attackable))
                    group.targetsInAggro.Add(attackable);
            }
        }
        
        // Balance variables

        protected float GetMaxSpeedForGroup(RaidGroup group)
        {
            return raidMoveSpeed;
        }
        
        protected int GetAggroRange(RaidGroup group)
        {
            return raidAggroRange;
        }
        
        protected void ExecuteAggro(UnitComponentRaidAi aiComponent, RaidGroup group)
        {
            if (aiComponent.AttackTask != null)
            {
                // A still-valid attack is kept unless its target is the player unit while the
                // player is untargetable.
                if (aiComponent.AttackTask.IsValid && !(playerUntargetable && aiComponent.AttackTask.Target.MapEntity.IsEntityPlayerUnit()))
                    return;
                    
                CancelPreviousCommands(aiComponent);
            }
            // Squared so it can be compared with squared distances.
            var attackRangeSquared = aiComponent.Attacker.Range;
            attackRangeSquared *= attackRangeSquared;
            MapEntityComponentAttackable closestTarget = null;
            var closestDistance = 0f;
            // Linear scan for the closest target; on equal distances the first one found is kept.
            foreach (var target in group.targetsInAggro)
            {
                var distance = MapUtils.GetDistanceSquared(aiComponent.MapEntity, target.MapEntity);
                if (closestTarget == null || distance < closestDistance)
                {
                    closestDistance = distance;
                    closestTarget = target;
                }
            }

            // isAggro guarantees targetsInAggro is non-empty here, so closestTarget is set.
            if (closestDistance <= attackRangeSquared)
            {
                CommandAttack(aiComponent, closestTarget);
            }
            else
            {
                ChaseTarget(aiComponent, closestTarget);
            }
        }
        
        protected void ExecuteNonAggro(UnitComponentRaidAi aiComponent, float maxSpeed)
        {
            // Only a unit without a move task gets one, so an existing task keeps running; the
            // speed is fixed when the task is created.
            if (aiComponent.MoveTask == null)
            {
                CancelPreviousCommands(aiComponent);
                aiComponent.SetMoveTask((UnitComponentFlowFieldMoveTask)aiComponent.MapEntity.AddComponent(new UnitComponentFlowFieldMoveTaskState(FlowFieldMetadataState, maxSpeed)));
            }
        }
        
        protected void ChaseTarget(UnitComponentRaidAi aiComponent, MapEntityComponentAttackable target)
        {
            // Already chasing this entity, so the task is not re-created every tick.
            if (aiComponent.ChaseTask?.Target == target.MapEntity)
                return;
            CancelPreviousCommands(aiComponent);
            
            aiComponent.ChaseTask = (UnitComponentChaseTask)aiComponent.MapEntity.AddComponent(new UnitComponentChaseTaskState(target.GetEntityRef(), aiComponent.Attacker.Range));
        }

        /// <summary>
        /// Removes whichever attack, chase or move task components are present before a new order
        /// is given.
        /// </summary>
        protected void CancelPreviousCommands(UnitComponentRaidAi aiComponent)
        {
            if (aiComponent.AttackTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.AttackTask);
            }
            if (aiComponent.ChaseTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.ChaseTask);
            }
            if (aiComponent.MoveTask != null)
            {
                aiComponent.MapEntity.RemoveComponent(aiComponent.MoveTask.ThisComponent);
            }
        }

        protected bool IsValidTarget(MapEntityComponentAttackable component)
        {
            return component.IsAttackableByTag("player");
        }
        
        protected void CommandAttack(UnitComponentRaidAi aiComponent, MapEntityComponentAttackable target)
        {
            CancelPreviousCommands(aiComponent);
            
            var attackTask = (MapEntityComponentAttackTask)aiComponent.MapEntity.AddComponent(new MapEntityComponentAttackTaskState(aiComponent.Attacker.GetEntityRef(), target.GetEntityRef(), false));
            aiComponent.SetAttackTask(attackTask);
        }

        public class RaidGroup
        {
            public uint groupId;
            public bool isAggro;
            public HashSet<UnitComponentRaidAi> units = new HashSet<UnitComponentRaidAi>();
            public HashSet<GridPosition> aggroTiles = new HashSet<GridPosition>();
            public HashSet<MapEntityComponentAttackable> targetsInAggro = new HashSet<MapEntityComponentAttackable>();
            /// <summary>
            /// Starts true so the first run computes aggro tiles.
            /// </summary>
            public bool unitMoved = true;
            
            
            public RaidGroup(uint groupId)
            {
                this.groupId = groupId;
            }

            public void OnUnitMoved()
            {
                unitMoved = true;
            }
        }
    }
}
