/*
 * Turns player input into the player character's actions each frame: ability-charge timing, weapon
 * firing, interaction prompts, smoothed movement with sprinting, and quickbar keys. The controller
 * component is captured when it is added to a unit, and Simulate runs ExecuteAi on it once per
 * call. ExecuteAi goes through its stages in a fixed order. An ability charge or the free camera
 * ends the frame early, before weapons or movement are handled. ClampMovement checks each step
 * against the blocked-tile map for the block-player filter and lets the character slide along
 * walls instead of stopping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Logger = Infrastructure.Logger;

namespace RalsaNo
{
    public class PlayerCharacterAiSystem
    {
        protected UnitComponentPlayerCharacterController playerController;

        protected MapInstance map;
        protected EntityFilterType entityFilter;
        protected BlockedTilesManager blockedTilesManager;
        protected TypesManager typesManager;
        protected WorldPosition lastDirection = WorldPosition.Zero;

        protected PlayerCharacter _playerCharacter;
        /// <summary>
        /// Fetched from the singleton on first use and cached afterwards.
        /// </summary>
        protected PlayerCharacter PlayerCharacter => _playerCharacter ??= PlayerCharacter.Instance;

        protected float currentSpeed;
        /// <summary>
        /// Time to ramp from rest to full speed or back down; speed changes by maxSpeed / 0.1 per
        /// second. Example: maxSpeed 5 with frames of 0.02 s changes speed by 1 per frame, so full
        /// speed is reached after 5 frames.
        /// </summary>
        protected const float accelerationTime = 0.1f;

        protected float slowdownMultiplier;

        protected float sprintMultiplier;
        protected float sprintHeatPerSec;

        protected InteractableEntry displayedInteractable;

        /// <summary>
        /// Time left on the current ability charge. Zero or less means no countdown is running yet.
        /// </summary>
        protected float abilityChargingTimeRemaining;
        
        /// <summary>
        /// One flag per weapon slot, grown on demand in ExecuteAi. True means the current press of
        /// that slot's mouse button is ignored until the button is released.
        /// </summary>
        protected List<bool> ignoreCurrentMousePress = new List<bool>();

        public PlayerCharacterAiSystem(MapInstance map, BlockedTilesManager blockedTilesManager,
            TypesManager typesManager)
        {
            this.map = map;
            this.blockedTilesManager = blockedTilesManager;
            this.typesManager = typesManager;

            entityFilter = typesManager.GetByKey<EntityFilterType>("block-player");

            // Only the add handler is set; removal passes null, so the last controller captured
            // stays assigned.
            map.UnitsManager.RegisterComponentHandler<UnitComponentPlayerCharacterController>(
                x => playerController = x, null);

            slowdownMultiplier = GameConfig.Config.GetValue<float>("config.combat.slowdown-multiplier");

            sprintHeatPerSec = GameConfig.Config.GetValue<float>("config.mech.sprinting.heat-per-sec");
            sprintMultiplier = GameConfig.Config.GetValue<float>("config.mech.sprinting.speed-mul");
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            ExecuteAi(playerController, deltaTime, unscaledTime);
        }

        protected void ExecuteAi(UnitComponentPlayerCharacterController aiComponent, float deltaTime, float unscaledTime)
        {
            // A new charge spends its first frame starting the countdown from ChargeTime and does
            // nothing else. Later frames count down, end the charge when time runs out (skipping
            // that frame too) and, while the effect locks the character, skip everything else.
            if (abilityChargingTimeRemaining > 0 && PlayerCharacter.AbilityChargingEffect != null)
            {
                abilityChargingTimeRemaining -= deltaTime;
                if (abilityChargingTimeRemaining <= 0)
                {
                    PlayerCharacter.EndAbilityCharging();
                    return;
                }
                else if (PlayerCharacter.AbilityChargingEffect.IsLockCharacter)
                {
                    return;
                }
            }
            else if (PlayerCharacter.AbilityChargingEffect != null)
            {
                abilityChargingTimeRemaining = PlayerCharacter.AbilityChargingEffect.ChargeTime;
                return;
            }

            if (CameraScript.Instance.FreeCamera)
                return;

            var interactable = GetInteractableEntry();
            bool anyWeaponFiring = false; 
            // Weapon slot i reads mouse button i.
            for (int i = 0; i < PlayerCharacter.PlayerEquipment.WeaponBehaviours.Length; i++)
            {
                if (ignoreCurrentMousePress.Count <= i)
                {
                    ignoreCurrentMousePress.Add(false);
                }

                var isMouseHeld = InputManager.Instance.IsMouseHeld(i);
                var systemsManagerWasDefaultInput = SystemsManager.Instance.WasDefaultInputAtStart;

               
                // A press held while the systems manager was not in default input is marked as
                // ignored. The mark stays until the button is let go, so that same press cannot
                // start firing later.
                if (isMouseHeld && !systemsManagerWasDefaultInput)
                    ignoreCurrentMousePress[i] = true;
                else if (!isMouseHeld)
                    ignoreCurrentMousePress[i] = false;

                // Firing also requires no overheat and the pointer not being over blocking UI.
                var isFiring = !PlayerCharacter.IsOverheat && !InputManager.IsPointerOverBlockingUi() &&
                               isMouseHeld && !ignoreCurrentMousePress[i];

                anyWeaponFiring |= isFiring;

                // Every weapon is simulated every frame, with isFiring false whenever it should
                // not fire.
                PlayerCharacter.PlayerEquipment.WeaponBehaviours[i].Simulate(deltaTime, unscaledTime, isFiring);
            }

            PlayerCharacter.IsAttackCharging = anyWeaponFiring;

            // Pressing interact cancels any running action and starts a timed action that performs
            // the interaction when it completes.
            if (interactable != null && InputManager.Instance.IsKeyDown(KeyId.Interact))
            {
                PlayerCharacter.CancelAction();
                PlayerCharacter.StartAction(
                    () => { interactable.interactableComponent.PerformAction(interactable.mapEntity, PlayerCharacter); },
                    interactable.interactableComponent.PerformTime,
                    interactable.interactableComponent.PerformingText);
            }

            var showInteract = interactable != null && !PlayerCharacter.IsPerformingAction;
            // The old hint is hidden first when the interactable changes or an action is running,
            // and only then is the new one shown, so this code displays at most one hint at a
            // time.
            if (displayedInteractable != null)
            {
                if (!showInteract || displayedInteractable != interactable)
                {
                    SystemsManager.Instance.PanelManager.HideContextHintsWindow(displayedInteractable
                        .interactableComponent.ActionText);
                    displayedInteractable = null;
                }
            }

            if (showInteract && displayedInteractable == null)
            {
                SystemsManager.Instance.PanelManager.ShowContextHintsWindow(
                    interactable.interactableComponent.ActionText, 0);
                displayedInteractable = interactable;
            }

            var unit = aiComponent.Unit;
            var maxSpeed = unit.Speed;
            // The sprint key is ignored while the character is slowed down.
            var isSprinting = !PlayerCharacter.IsSlowdown && InputManager.Instance.IsKeyHeld(KeyId.Sprint);
            maxSpeed = isSprinting ? maxSpeed * sprintMultiplier : maxSpeed;

            WorldPosition moveDirection = aiComponent.GetMoveDirection();

            // With no input the character coasts in its last direction while speed drops to 0,
            // instead of stopping at once.
            if (moveDirection.IsZero())
            {
                currentSpeed = Mathf.Clamp(currentSpeed - (maxSpeed / accelerationTime) * deltaTime, 0, maxSpeed);
                if (currentSpeed > 0)
                {
                    moveDirection = lastDirection;
                }
            }
            else
            {
                PlayerCharacter.CancelAction();
                // Any move input cancels a running action. Clamping to maxSpeed also cuts speed at
                // once when sprinting stops.
                currentSpeed = Mathf.Clamp(currentSpeed + (maxSpeed / accelerationTime) * deltaTime, 0, maxSpeed);
            }



            if (moveDirection.x != 0 || moveDirection.y != 0)
            {
                // The step is direction × current speed × deltaTime × slowdown factor. Queued
                // commands are cancelled, and the destination goes through ClampMovement before
                // being applied.
                var dest = unit.CenterPosition + moveDirection * (currentSpeed * deltaTime * GetSlowdownMultiplier());

                aiComponent.CancelCommands();
                unit.SetPosition(ClampMovement(unit.CenterPosition, dest));

                // Sprint heat is added only on frames where the character actually moves.
                if (isSprinting)
                    PlayerCharacter.IncreaseHeat(sprintHeatPerSec * deltaTime);
            }

            // Becomes zero once the character has stopped, so coasting cannot resume on a later
            // frame.
            lastDirection = moveDirection;
            
            for (int i = 0; i < PlayerQuickbar.QuickSlotCount; i++)
            {
                // Keys Alpha1 up to the quickbar slot count are looked up by name each frame; slot
                // i uses key i + 1.
                if (InputManager.Instance.IsUnityKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + (i + 1))))
                {
                    QuickbarEntry item = PlayerCharacter.Quickbar.GetItem(i);
                    if (item != null)
                    {
                        PlayerCharacter.CancelAction();
                        PlayerCharacter.UseQuickbar(item);
                    }
                }
            }
        }

        protected float GetSlowdownMultiplier()
        {
            return PlayerCharacter.IsSlowdown ? slowdownMultiplier : 1f;
        }

        protected InteractableEntry GetInteractableEntry()
        {
            if (PlayerCharacterScript.Instance == null)
                return null;
            var interactables = PlayerCharacterScript.Instance.interactionDetector.GetInteractables();
            // Returns the first detected interactable that currently has an interaction available,
            // or null when there is no character script, no list or no match.
            return interactables?.FirstOrDefault(x => x.interactableComponent.HasInteractionAvailable());
        }

        protected WorldPosition ClampMovement(WorldPosition source, WorldPosition dest)
        {
            var sourcePos = source.ToGridPosition();
            var destPos = dest.ToGridPosition();
            bool[,] blockedTiles = blockedTilesManager.GetOrCreateBlockerMap(entityFilter).blockedTiles;

            // If the character already stands outside the map or on a blocked tile, the move is
            // replaced by a jump to the centre of the nearest valid neighbouring tile, searched
            // without diagonals.
            if (!map.IsInBounds(sourcePos) || blockedTiles[sourcePos.x, sourcePos.y])
                return new MapSearcher(map.Size)
                    .SetAllowDiagonal(false)
                    .SetValidFunc((x, y) => !blockedTiles[x, y])
                    .GetClosestValidNeighbor(sourcePos)
                    .ToWorldCenter();

            // Moves that stay within one tile are accepted without any check.
            if (sourcePos == destPos)
                return dest;

            // A free destination tile is accepted, but while in the air only if it is a city tile.
            if (map.IsInBounds(destPos) && !blockedTiles[destPos.x, destPos.y])
                if (!map.TakeoffManager.IsInAir || map.CityAreaManager.IsCityTile(destPos))
                    return dest;

            // Otherwise the step tries to slide along one axis, keeping only the x move or only
            // the y move.
            var xClamped = new WorldPosition(dest.x, source.y);
            var yClamped = new WorldPosition(source.x, dest.y);

            var xGridPos = xClamped.ToGridPosition();
            var yGridPos = yClamped.ToGridPosition();

            var moveDiff = dest - source;

            var yClampedUnblocked = map.IsInBounds(yGridPos) && !blockedTiles[yGridPos.x, yGridPos.y];
            var xClampedUnblocked = map.IsInBounds(xGridPos) && !blockedTiles[xGridPos.x, xGridPos.y];

            // While in the air, a slide is also limited to city tiles.
            if (map.TakeoffManager.IsInAir)
            {
                var isYClampedInCity = map.CityAreaManager.IsCityTile(new GridPosition(yGridPos.x, yGridPos.y));
                var isXClampedInCity = map.CityAreaManager.IsCityTile(new GridPosition(xGridPos.x, xGridPos.y));
                
                yClampedUnblocked &= isYClampedInCity;
                xClampedUnblocked &= isXClampedInCity;
            }

            // If exactly one slide is free it is taken, and if none is free the character stays
            // put. If both are free, the axis with the larger move wins. Example: a step of (0.3,
            // 0.1) into a blocked diagonal with both slides free returns (dest.x, source.y).
            if (xClampedUnblocked && !yClampedUnblocked)
                return xClamped;
            else if (yClampedUnblocked && !xClampedUnblocked)
                return yClamped;
            else if (!yClampedUnblocked && !xClampedUnblocked)
                return source;

            if (Mathf.Abs(moveDiff.x) > Mathf.Abs(moveDiff.y))
                return xClamped;
            else
                return yClamped;
        }
    }
}
