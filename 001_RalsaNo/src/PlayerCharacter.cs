/*
 * Runs the player's mech each frame. It owns the saved State, builds the inventory, experience,
 * skills, quickbar and equipment objects from it, and keeps the map unit that represents the
 * player. Simulate keeps the position in step with that unit, counts down cooldowns, timed actions
 * and the attack animation, heals, cools heat and moves the aiming marker. Abilities go through
 * ActivateAbility, which either performs the action at once or starts a charge that
 * EndAbilityCharging later completes using the same stored action info. If the player unit is
 * removed from the map, UnitRemoved spawns a new one and applies a respawn cost.
 */
using System;
using System.Linq;
using Infrastructure;
using UnityEngine;
using RalsaNo.State;

namespace RalsaNo
{
    public class PlayerCharacter
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed character.
        /// </summary>
        public static PlayerCharacter Instance;

        public PlayerExperience PlayerExperience { get; protected set; }
        public SkillsManager SkillsManager { get; protected set; }
        public PlayerEquipment PlayerEquipment { get; protected set; }
        public WorldPosition Position => state.position;
        public Inventory Inventory { get; protected set; }
        public PlayerQuickbar Quickbar { get; protected set; }
        public Unit PlayerUnit { get; private set; }
        /// <summary>
        /// Any one of these conditions slows the player: overheat, weapon charging, a slowing
        /// ability charge, or an attack animation that is still playing.
        /// </summary>
        public bool IsSlowdown => IsOverheat 
            || IsAttackCharging 
            || IsAbilityChargingSlowdown
            || AttackAnimationRemaining > 0f;
        public bool IsAttackCharging { get; set; }
        public bool IsAbilityChargingSlowdown { get; set; }
        public float AttackAnimationRemaining { get; set; }
        public bool IsPerformingAction => currentAction != null;

        public float CurrentHeat { get; protected set; }
        /// <summary>
        /// Ratio of current heat to maximum heat. With MaxHeat 100 and CurrentHeat 40 it is 0.4.
        /// IncreaseHeat does not clamp, so the value can go above 1 while overheated.
        /// </summary>
        public float CurrentHeatPercent => CurrentHeat / MaxHeat;
        public bool IsOverheat { get; protected set; }
        public float MaxHeat => maxHeat;
        public bool IsOnAttackCooldown => attackCooldown > 0f;

        /// <summary>
        /// Non-null from StartAbilityCharging until EndAbilityCharging, which reads its Ability.
        /// </summary>
        public AbilityChargeEffect AbilityChargingEffect;
        /// <summary>
        /// Captured when an ability is first activated and reused when a charged ability fires, so
        /// the target point is the one from the moment of activation.
        /// </summary>
        public PlayerActionInfo actionInfo;

        private State state;
        private InputManager inputManager;
        private MapInstance map;

        protected float attackCooldown;

        /// <summary>
        /// The pending timed action. It runs once, when actionTimeRemaining reaches zero in
        /// Simulate.
        /// </summary>
        protected Action currentAction;
        protected float actionTimeRemaining;
        protected float totalActionTime;
        protected InteractionProgressWindowScript interactionProgressWindow;

        protected float lowHealthWarnPercent;
        protected float healPerSecPercent;

        protected float heatMeter;
        protected float maxHeat;
        protected float heatClearTime;
        protected float overheatClearTime;
        protected float heatNoUseTimeout;
        /// <summary>
        /// Counts down from heatNoUseTimeout after each heat increase. Heat only starts to drop
        /// once it reaches zero.
        /// </summary>
        protected float remainingHeatTimeout;
        /// <summary>
        /// A fraction of maxHeat. Overheat clears once heat falls to or below overheatEnd *
        /// maxHeat.
        /// </summary>
        protected float overheatEnd;

        protected GameObject chargingPrefab;
        protected GameObject targetChargingPrefab;

        [Serializable]
        public class State {
            public WorldPosition position = null;
            public InventoryState inventoryState = null;
            public MapEntityComponentRefState playerUnitRef = null;
            public PlayerExperience.State expState = null;
            public SkillsManager.State skillsState = null;
            public PlayerEquipment.State equipmentState = null;
            public PlayerQuickbar.State quickbarState = null;

            public State () {
                inventoryState = new InventoryState();
                expState = new PlayerExperience.State();
                skillsState = new SkillsManager.State();
                equipmentState = new PlayerEquipment.State();
                quickbarState = new PlayerQuickbar.State();
            }

        }
        
        /// <summary>
        /// The order of steps matters. Instance is set before the sub-objects are built, and
        /// PlayerEquipment receives this object. The unit is set or created last, because setting
        /// it caches skills and equipment against that unit.
        /// </summary>
        public PlayerCharacter (State state, InputManager inputManager, MapInstance map) {
            this.state = state;
            this.Inventory = new Inventory(state.inventoryState);
            this.inputManager = inputManager;
            this.map = map;

            lowHealthWarnPercent = GameConfig.Config.GetValue<float>("config.tutorial.low-health-percent");
            // Healing per second as a fraction of full health. For example, 4 cycles to heal and
            // 60-second cycles give 0.25 / 60, about 0.0042 per second.
            var healPerCyclePercent = 1f / GameConfig.Config.GetValue<float>("config.mech.city-cycles-to-heal");
            healPerSecPercent = healPerCyclePercent / GameConfig.CycleTimeInSeconds;

            maxHeat = GameConfig.Config.GetValue<float>("config.mech.overheating.max-heat");
            heatClearTime = GameConfig.Config.GetValue<float>("config.mech.overheating.clear-time");
            overheatClearTime = GameConfig.OverheatClearTime;
            heatNoUseTimeout = GameConfig.HeatNoUseBeforeDrop;
            overheatEnd = GameConfig.Config.GetValue<float>("config.mech.overheating.overheat-end");

            Instance = this;

            PlayerExperience = new PlayerExperience(state.expState);
            SkillsManager = new SkillsManager(state.skillsState);
            Quickbar = new PlayerQuickbar(state.quickbarState);
            PlayerEquipment = new PlayerEquipment(state.equipmentState, this);
            if(state.playerUnitRef != null)
            {
                // A saved unit reference is resolved back to the unit on the map. Setting it also
                // caches skills and equipment.
                SetPlayerCharacterUnit(map.GetObjectFromRef<Unit>(state.playerUnitRef));
                // quickbar cache depends on Equipment cache (which isn't cached till player unit is set)
                // so only cache quickbar when no player unit
                Quickbar.Init();
            }
            else
            {
                // No saved unit, so one is spawned at the start position. Quickbar.Init is not
                // called on this path.
                CreatePlayerCharacterUnit();
            }
            // Lets UnitRemoved respawn the player when the player's unit leaves the map.
            map.UnitsManager.onObjectRemoved += UnitRemoved;
        }

        /// <summary>
        /// Skills are cached before equipment. Equipment applies modifiers, weapons and armor to
        /// PlayerUnit, so the unit must already be set.
        /// </summary>
        void CacheWithNewUnit() {
            (SkillsManager).CacheSkills();
            PlayerEquipment.CacheEquipment();
        }
       
        public void Simulate(float deltaTime, float unscaledTime)
        {
            // The saved position follows the unit every frame, so a save taken at any time has the
            // current position.
            state.position = PlayerUnit.CenterPosition;

            SystemsManager.Instance.ModifiersManager.DoUpgradePointsAdding(SkillsManager);

            if(attackCooldown > 0f)
            {
                attackCooldown -= deltaTime;
            }

            Quickbar.Simulate(deltaTime, unscaledTime);

            // Facing and attack-animation countdown only run when the cursor is not locked or the
            // camera is in third-person mode.
            if(Cursor.lockState != CursorLockMode.Locked || CameraScript.Instance.IsThird)
            {
                var facingVector = inputManager.GetMapMousePositionWithOffset(NumericConstants.WeaponAimingHeightOffset) - state.position;

                if(AttackAnimationRemaining > 0f)
                    AttackAnimationRemaining -= deltaTime;
                else
                    PlayerCharacterScript.Instance.SetAttackingMode(false);

                PlayerCharacterScript.Instance.FaceTarget(facingVector, deltaTime);
            }

            if(currentAction != null)
            {
                actionTimeRemaining -= deltaTime;
                // Progress rises from 0 to 1. With a total of 2 seconds and 0.5 seconds remaining
                // it shows 0.75.
                interactionProgressWindow?.SetProgress(1f - actionTimeRemaining / totalActionTime);
                if(actionTimeRemaining <= 0f)
                {
                    // The action runs before CancelAction clears it and closes the progress
                    // window.
                    currentAction();
                    CancelAction();
                }
            }

            var health = PlayerUnit.GetComponentOfType<MapEntityComponentHealth>();
            // The low-health mission is requested on every frame that health stays at or below the
            // threshold.
            if(health.HealthPercent <= lowHealthWarnPercent)
            {
                SystemsManager.Instance?.PlayerMissionsSystem.EnqueueMission("low-health");
            }

            // City tiles heal at the base rate. Outside the city, the self-repair modifier sets a
            // bonus fraction: a modified value of 1.5 gives 0.5, which is half the city rate. With
            // no bonus there is no healing.
            if(map.CityAreaManager.IsCityTile(Position.ToGridPosition()))
            {
                health.ChangeHealthPercent(healPerSecPercent * deltaTime);
            }
            else
            {
                float regenAmountMultiplier = StatModifiersManager.Instance.ApplyModifiers(1f, PlayerUnit, "self-repair", PlayerUnit.MapEntityType.ModifierSpecifiers) - 1f;
                if(regenAmountMultiplier > 0f)
                {
                    health.ChangeHealthPercent(healPerSecPercent * regenAmountMultiplier * deltaTime);
                }
            }

            // Once the idle timeout has expired, heat drops by MaxHeat / time per second. With max
            // heat 100 and a clear time of 5 seconds, that is 20 per second. While overheated, the
            // separate overheat clear time is used.
            remainingHeatTimeout -= deltaTime;
            if(remainingHeatTimeout <= 0f)
            {
                var time = IsOverheat ? overheatClearTime : heatClearTime;
                CurrentHeat -= (1f / time) * deltaTime * MaxHeat;
            }

            // With overheatEnd 0.3 and max heat 100, overheat ends at 30 or below. Heat is also
            // clamped so cooling cannot push it below zero.
            if(CurrentHeat <= overheatEnd * maxHeat)
            {
                IsOverheat = false;
                CurrentHeat = Mathf.Max(0f, CurrentHeat);
            }

            SimulateTargetMarker();
        }

        /// <summary>
        /// Updates both the saved position and the unit, if one exists.
        /// </summary>
        public void SetPosition(WorldPosition pos)
        {
            state.position = pos;
            PlayerUnit?.SetPosition(pos);
        }

        public void UseQuickbar(QuickbarEntry item)
        {
            Quickbar.UseQuickbar(item, this);
        }

        /// <summary>
        /// Starting an action replaces any current one. The same time value sets both the countdown
        /// and the total used for progress.
        /// </summary>
        public void StartAction(Action action, float time, string title)
        {
            actionTimeRemaining = totalActionTime = time;
            currentAction = action;
            interactionProgressWindow = SystemsManager.Instance.PanelManager.OpenInteractionProgressWindow(title);
        }

        public void CancelAction()
        {
            currentAction = null;
            interactionProgressWindow?.Close();
            interactionProgressWindow = null;
        }

        /// <summary>
        /// Checks equipment slots only, unlike IsEquipped, which also checks the quickbar.
        /// </summary>
        public int GetOneIfEquipped(ItemType item)
        {
            foreach(var category in PlayerEquipment.SlotCategories.Values)
            {
                for(int i = 0; i < category.Count; i++)
                {
                    if(category.GetItemInSlot(i) == item)
                    {
                        return 1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Checks equipment slots first, then falls back to the quickbar.
        /// </summary>
        public bool IsEquipped(ItemType item)
        {
            foreach(var category in PlayerEquipment.SlotCategories.Values)
            {
                for(int i = 0; i < category.Count; i++)
                {
                    if(category.GetItemInSlot(i) == item)
                    {
                        return true;
                    }
                }
            }
             return Quickbar.IsEquipped(item);
        }

        public void MoveBackToStartPoint()
        {
            SetPosition(GetPlayerStartPos().ToWorldCenter());
        }

        /// <summary>
        /// Non-positive amounts are ignored. Overheat starts only when heat strictly exceeds
        /// MaxHeat. Every accepted call restarts the idle timeout, which pauses cooling.
        /// </summary>
        public void IncreaseHeat(float amount)
        {
            if(amount <= 0f)
                return;

            CurrentHeat += amount;
            if(CurrentHeat > MaxHeat)
            {
                IsOverheat = true;
            }

            remainingHeatTimeout = heatNoUseTimeout;
        }

        public void SetAttackCooldown(float cooldown)
        {
            attackCooldown = cooldown;
        }

        public void GetQuickbarCooldown(int slot, out float val, out float normalized)
        {
            Quickbar.GetQuickbarCooldown(slot, out val, out normalized);
        }

        /// <summary>
        /// Replaces any earlier charge visuals. The player effect is attached to the player's
        /// transform. The target effect is placed at the mouse point stored in actionInfo, raised
        /// to the floor height there, so actionInfo must already be set by ActivateAbility. The
        /// sound loops for ChargeTime.
        /// </summary>
        public void StartAbilityCharging(AbilityChargeEffect charge) {
            AbilityChargingEffect = charge;

            if(charge.IsSlowCharacter) {
                IsAbilityChargingSlowdown = true;
            }

            if(!string.IsNullOrEmpty(charge.EffectPrefab)) {
                if(chargingPrefab != null) {
                    GameObject.Destroy(chargingPrefab);
                }

                var effectPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", charge.EffectPrefab, false);
                chargingPrefab = Utils.InstantiateChild(effectPrefab, GameUtils.GetMapEntityScript(PlayerUnit).MonoBehaviour.transform);
            }

            if(!string.IsNullOrEmpty(charge.TargetEffectPrefab)) {
                if(targetChargingPrefab != null) {
                    GameObject.Destroy(targetChargingPrefab);
                }

                var targetEffectPrefab = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", charge.TargetEffectPrefab);
                targetChargingPrefab = Utils.InstantiateChild(targetEffectPrefab);
                targetChargingPrefab.transform.position = actionInfo.mousePositionWhenActivated.ToVector3(map.FloorHeightManager.GetHeight(actionInfo.mousePositionWhenActivated.ToGridPosition()));
            }

            if(!string.IsNullOrEmpty(charge.ChargeSound)) {
                AudioManager.Instance.PlayClipLoop(charge.ChargeSound, null, charge.ChargeTime, PlayerUnit.CenterPosition);
            }
        }

        /// <summary>
        /// Removes both charge visuals and then fires the stored ability with afterCharging true.
        /// AbilityChargingEffect must still be set when this is called, so it is cleared only
        /// afterwards.
        /// </summary>
        public void EndAbilityCharging() {

            if(chargingPrefab != null) {
                GameObject.Destroy(chargingPrefab);
            }
            if(targetChargingPrefab != null) {
                GameObject.Destroy(targetChargingPrefab);
            }

            ActivateAbility(AbilityChargingEffect.Ability, true);

            IsAbilityChargingSlowdown = false;
            AbilityChargingEffect = null;

        }

        public void ActivateAbility(ActiveAbilityType ability, bool afterCharging) {
            if(!afterCharging) {
                // Action info is captured only on the first activation. The call after charging
                // reuses the info stored then.
                actionInfo = CreateActionInfo();
            }

            // An ability with a charge effect starts charging and returns without going on
            // cooldown. The cooldown and the action happen when EndAbilityCharging calls back with
            // afterCharging true.
            if(!afterCharging && ability.ChargeEffect != null) {
                StartAbilityCharging(ability.ChargeEffect);
                return;
            }
            else {
            ActiveAbilitiesManager.Instance.SetOnCooldown(ability);
            }
            ability.Action.PerformAction(this, actionInfo);
        }

        protected PlayerActionInfo CreateActionInfo() {
            return new PlayerActionInfo {
                mousePositionWhenActivated = SystemsManager.Instance.InputManager.GetMapMousePosition(),
            };
        }

        /// <summary>
        /// Stores the unit's reference in the saved state so a load can find it again. Other
        /// systems are notified before skills and equipment are re-cached for the new unit.
        /// </summary>
        protected void SetPlayerCharacterUnit(Unit unit)
        {
            PlayerUnit = unit;
            state.playerUnitRef = unit.GetObjectRef();
            state.position = PlayerUnit.CenterPosition;

            PubsubManager.Instance.DispatchPlayerUnitSet(unit);

            CacheWithNewUnit();
        }

        /// <summary>
        /// Only the player's own unit triggers a respawn. The new unit is created first, so the
        /// health change below applies to it.
        /// </summary>
        protected void UnitRemoved(Unit unit)
        {
            if(unit == PlayerUnit)
            {
                CreatePlayerCharacterUnit();

                Inventory reward = new Inventory(new InventoryState());
                // Cost grows with skill level. With base 100, 20 per level and level 3, the cost
                // is 100 + 20 * 3 = 160 funds.
                var cost = GameConfig.Config.GetValue<int>("config.mech.respawn.base-cost") + GameConfig.Config.GetValue<int>("config.mech.respawn.cost-per-level") * SkillsManager.Level;
                reward.AddItem(TypesManager.GetByKeyWithNull<ItemType>("funds"), cost);
                PlayerUnit.GetComponentOfType<MapEntityComponentHealth>().SetHealthPercent(GameConfig.Config.GetValue<float>("config.mech.respawn.health"));
                // Advances threat time by a fraction of a cycle. For example, 60-second cycles and
                // an attack-meter value of 0.5 give 30 seconds.
                SystemsManager.Instance.TimeManager.AdvanceThreatTime(
                    GameConfig.CycleTimeInSeconds * GameConfig.Config.GetValue<float>("config.mech.respawn.attack-meter")
                );
                GameUtils.RemoveSharedCosts(reward);
                SystemsManager.Instance.PanelManager.ShowTutorial(
                    TextUtils.GetText("events.mechdestroyed.title"),
                    new TutorialMessageInstance{text = TextUtils.FormatHighlight(TextUtils.GetText("events.mechdestroyed.text", cost), "#85E29B")},
                    null
                    );
                AnalyticsManager.LogGenericEvent("Milestone:MechDead");
            }
        }

        protected void CreatePlayerCharacterUnit()
        {
            var playerStart = GetPlayerStartPos();
            UnitType playerType = TypesManager.GetByKeyWithNull<UnitType>("player-character");
            SetPlayerCharacterUnit(map.AddUnit(playerType.CreateUnitState(playerStart.ToWorldCenter())));
        }

        protected GridPosition GetPlayerStartPos() {
            var playerBlock = TypesManager.Instance.GetByKey<EntityFilterType>("block-player");
            bool[,] blockedTiles = map.BlockedTilesManager.GetOrCreateBlockerMap(playerBlock).blockedTiles;
            // Searches outward, without diagonal moves, for the nearest tile not blocked for the
            // player, starting two rows below the centre. On a 64 by 64 map the search starts at
            // (32, 30).
            return (new MapSearcher(map.Size))
                    .SetAllowDiagonal(false)
                    .SetValidFunc((x, y) => !blockedTiles[x,y])
                    .GetClosestValidNeighbor(new GridPosition(map.Size.x / 2, map.Size.y / 2 - 2));
        }

        GameObject targetMarker;

        /// <summary>
        /// Shows a marker on the nearest attackable entity along the aim direction, if the
        /// aiming-marker setting is on. The marker is created once, reparented onto each new
        /// target, and hidden when there is no target.
        /// </summary>
        protected void SimulateTargetMarker() {
            if(!SettingsWindowScript.IsAimingMarker)
            {
                return;
            }
            if(targetMarker == null)
            {
                targetMarker = Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "TargetMarkerPrefab"));
                targetMarker.SetActive(false);
            }

            var playerPos = PlayerUnit.WorldPosition;
            var weapon = PlayerEquipment.WeaponBehaviours[PlayerEquipment.RangedWeaponBehaviourIndex].Weapon;
            // The ray reaches one unit beyond the ranged weapon's range. Hits become map entities,
            // are filtered to those the weapon's attack tags can hit, and the entity closest to
            // the player is chosen.
            var range = weapon.Range + 1f;
            var target = Physics.RaycastAll(
                    new Ray(PlayerUnit.WorldPosition.ToVector3(NumericConstants.WeaponAimingHeightOffset), PlayerCharacterScript.Instance.attackFacingTransform.forward),
                    range, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide)
                .Select(x => x.collider.gameObject.GetComponent<MapEntityScript>()?.MapEntity?.ThisMapEntity)
                .Where(x => x != null && x.Attackable.IsAttackableByAnyTag(weapon.AttackTags))
                .OrderBy(x => MapUtils.GetDistanceSquared(x.WorldPosition, playerPos))
                .FirstOrDefault();
            // When the target has not changed, the marker stays where it is.
            if(prevTarget == target)
            {
                return;
            }

            // The marker is detached from the old target before it moves, so it is not parented to
            // that target's object.
            if(prevTarget != null)
            {
                targetMarker.SetActive(false);
                targetMarker.transform.SetParent(null);
                prevTarget = null;
            }

            if(target != null)
            {
                targetMarker.SetActive(true);
                targetMarker.transform.SetParent(GameUtils.GetMapEntityGameobj(target).transform);
                targetMarker.transform.localPosition = Vector3.zero;
                prevTarget = target;
            }
        }
       
        /// <summary>
        /// The entity currently carrying the marker, or null when the marker is hidden.
        /// </summary>
        MapEntity prevTarget;
    }
}
