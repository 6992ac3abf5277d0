/*
 * Runs the tools submenu: demolish, move, remove access point, pick cart and enable/disable. Each
 * tool is reached by a button, and every tool except remove access point also has a hotkey.
 * Clicking a button records it as active, highlights it, and installs an input mode plus a
 * per-frame check in simulateMode. Simulate runs that check while the submenu is open, and the
 * check calls CloseAll once the mode stops being active. CloseAll deactivates the mode, closes the
 * buttons and reports through onClosed. OpenToolsSubmenu always closes first, so the submenu holds
 * at most one tool mode at a time.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo
{
    public class HudToolsSubmenu
    {
        public enum ButtonId
        {
            Demolish,
            Move,
            RemoveAccessPoint,
            PickCart,
            EnableDisable,
        }

        #region properties

        public bool IsActive { get; protected set; }
        public ButtonId ActiveButton { get; protected set; }

        #endregion


        #region members

        protected SystemsManager systemsManager;
        protected ButtonsPanelScript subMenuButtons;
        /// <summary>
        /// The input mode started by the last tool clicked; CloseAll deactivates and clears it only
        /// if it is still active.
        /// </summary>
        protected InputModeSystem activeMode;
        /// <summary>
        /// The per-frame check for the active tool, run by Simulate only while the submenu is open.
        /// </summary>
        protected Action simulateMode;
        protected Dictionary<ButtonId, HudButtonData> buttonDatas;
        protected Action onOpened;
        protected Action onClosed;

        #endregion

        public HudToolsSubmenu(SystemsManager systemsManager, ButtonsPanelScript subMenuButtons, Action onOpened, Action onClosed)
        {
            this.systemsManager = systemsManager;
            this.subMenuButtons = subMenuButtons;
            this.onOpened = onOpened;
            this.onClosed = onClosed;

            buttonDatas = new Dictionary<ButtonId, HudButtonData>();

            // Each key selects both the sprite main_button_{key} and the id of the hover text.
            CreateButtonData(ButtonId.Demolish, "bulldoze", ActivateDemolish);
            CreateButtonData(ButtonId.Move, "move", ActivateMove);
            CreateButtonData(ButtonId.RemoveAccessPoint, "delinout", ActivateRemoveAccessPoint);
            CreateButtonData(ButtonId.PickCart, "pickcart", ActivatePickCart);
            CreateButtonData(ButtonId.EnableDisable, "enabledisable", ActivateEnableDisable);

            // A hotkey opens the submenu and then presses the matching button; no hotkey is
            // registered for removing access points.
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Bulldoze, GetActionIfNotControl(ButtonId.Demolish), false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.Move, GetActionIfNotControl(ButtonId.Move), false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.EnableDisableBuilding, GetActionIfNotControl(ButtonId.EnableDisable), false);
            systemsManager.InputManager.RegisterKeyPressed(KeyId.PickCarts, GetActionIfNotControl(ButtonId.PickCart), false);
            CloseAll();
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (IsActive && simulateMode != null)
            {
                simulateMode();
            }
        }

        public void CloseAll()
        {
            if (IsActive)
            {
                subMenuButtons.Close();
                // A mode that has already ended is left as it is; only a still-active one is
                // deactivated.
                if (activeMode?.IsActive ?? false)
                {
                    activeMode.DeactivateMode();
                    activeMode = null;
                }
                simulateMode = null;
                IsActive = false;

                onClosed?.Invoke();
            }
        }

        public void OpenToolsSubmenu()
        {
            // Closing first ends any running tool mode before the buttons are rebuilt.
            CloseAll();
            subMenuButtons.Initialize(new[] { buttonDatas[ButtonId.Demolish], buttonDatas[ButtonId.Move], 
                buttonDatas[ButtonId.RemoveAccessPoint], buttonDatas[ButtonId.PickCart], buttonDatas[ButtonId.EnableDisable] });
            IsActive = true;
            subMenuButtons.Open();
            onOpened?.Invoke();
        }


        protected HudButtonData CreateButtonData(ButtonId id, string key, Action action)
        {
            var buttonData = new HudButtonData()
            {
                sprite = Utils.GetSprite("Sprites/Buttons", $"main_button_{key}"),
                hoverText = TextUtils.GetTextFromKeyAndId("hud.buttons.{0}", key),
            };
            // simulateMode is cleared before the action runs, so a tool that returns early, such
            // as demolish while the city is airborne, keeps no check from the previous tool.
            buttonData.onClick = () => 
            {
                ActiveButton = id;
                simulateMode = null;
                subMenuButtons.MarkSelected(buttonData);
                action();
            };
            buttonDatas[id] = buttonData;
            return buttonData;
        }

        /// <summary>
        /// Holding Left Control means the key is meant for the copy shortcut, so the tool is not
        /// opened.
        /// </summary>
        protected Action GetActionIfNotControl(ButtonId buttonId) 
        {
            return () =>
            {
                //Since tools submenu has also copy functionality we have to hack this.
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftControl))
                {
                    return;
                }
                OpenToolsSubmenu();
                buttonDatas[buttonId].onClick();
            };
        }

        protected void ActivateDemolish()
        {
            // Demolishing is blocked while the city is airborne; the button stays highlighted but
            // no mode starts.
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }
            activeMode = new BulldozeInputMode(systemsManager.InputManager, systemsManager.MapManager.DisplayedMap);
            systemsManager.SetActiveInputMode(activeMode);
            subMenuButtons.MarkSelected(buttonDatas[ButtonId.Demolish]);
            // If the city takes off, the mode is ended, and once it is no longer active the
            // submenu closes.
            simulateMode = () =>
            {
                if (TakeoffManager.IsCityInAir)
                {
                    activeMode.DeactivateMode();
                }
                if (!activeMode.IsActive)
                {
                    CloseAll();
                }
            };
        }

        public void ActivateMove()
        {
            if (TakeoffManager.IsCityInAir)
            {
                return;
            }
            activeMode = new SelectTileInputMode(MoveBuilding, singleSelect: false,
                TextUtils.GetText("contexthints.move"), null);
            ((SelectTileInputMode)activeMode).defaultCursor = "cursor-move";
            systemsManager.SetActiveInputMode(activeMode);
            subMenuButtons.MarkSelected(buttonDatas[ButtonId.Move]);
            simulateMode = () =>
            {
                if (TakeoffManager.IsCityInAir)
                {
                    activeMode.DeactivateMode();
                }
                // Closes only when the selection mode has ended and the active input mode is not a
                // MoveInputMode, so an ongoing move keeps the submenu open.
                if (!activeMode.IsActive && ! (SystemsManager.Instance.ActiveInputMode is MoveInputMode))
                {
                    CloseAll();
                }
            };
        }

        protected void ActivateEnableDisable()
        {
            activeMode = new SelectTileInputMode(EnableDisableBuilding, singleSelect: false, 
                TextUtils.GetText("contexthints.enabledisable"), null);
            ((SelectTileInputMode)activeMode).defaultCursor = "cursor-operate";
            systemsManager.SetActiveInputMode(activeMode);
            subMenuButtons.MarkSelected(buttonDatas[ButtonId.EnableDisable]);
            simulateMode = () =>
            {
                if (!activeMode.IsActive)
                {
                    CloseAll();
                }
            };
        }

        protected void ActivatePickCart()
        {
            // The selection spans a rectangle of tiles, and PickCart receives its two corners.
            activeMode = new SelectMultiTileGridInputMode(PickCart, singleSelect: false,
                TextUtils.GetText("contexthints.pickcart"));
            ((SelectMultiTileGridInputMode)activeMode).defaultCursor = "cursor-pickup";
            systemsManager.SetActiveInputMode(activeMode);
            subMenuButtons.MarkSelected(buttonDatas[ButtonId.PickCart]);
            simulateMode = () =>
            {
                if (!activeMode.IsActive)
                {
                    CloseAll();
                }
            };
        }

        protected void ActivateRemoveAccessPoint()
        {
            // Unlike the other tools, this one passes a tile highlight prefab to its selection
            // mode.
            activeMode = new SelectTileInputMode(DelInputOutput, singleSelect: false,
                TextUtils.GetText("contexthints.delinout"), "TileHighlightPrefab");
            systemsManager.SetActiveInputMode(activeMode);
            subMenuButtons.MarkSelected(buttonDatas[ButtonId.RemoveAccessPoint]);
            simulateMode = () =>
            {
                if (!activeMode.IsActive)
                {
                    CloseAll();
                }
            };
        }

        protected void DelInputOutput(GridPosition pos)
        {
            systemsManager.MapManager.DisplayedMap.TransportSystem.InputOutputManager.RemoveSlotsAtGrid(pos);
        }

        /// <summary>
        /// The first object on the tile that can move enters move mode. If none can, the error
        /// message names the raid when some object there could move only outside a raid.
        /// </summary>
        protected void MoveBuilding(GridPosition pos)
        {
            bool cannotMoveBecauseOfRaid = false;
            foreach (var mapObject in systemsManager.MapManager.DisplayedMap.ObjectsManager.GetObjectsInTile(pos))
            {
                var type = mapObject.Type;
                if (type.CanMove)
                {
                    systemsManager.BuildManager.EnterMoveMode(mapObject);
                    return;
                }
                else if (type.CanMoveWhenNoRaid)
                {
                    cannotMoveBecauseOfRaid = true;
                }
            }
            GameUtils.ShowErrorMessageWithSound(cannotMoveBecauseOfRaid ? TextUtils.GetText("messages.error.cantmoveraid") : TextUtils.GetText("messages.error.cantmove"),
                "error");
        }

        protected void EnableDisableBuilding(GridPosition pos)
        {
            // Toggles every object on the tile that has an upkeep component the player may
            // deactivate.
            foreach (var mapObject in systemsManager.MapManager.DisplayedMap.ObjectsManager.GetObjectsInTile(pos))
            {
                var upkeepComp = mapObject.GetComponentOfType<MapObjectComponentUpkeep>();
                if (upkeepComp != null && upkeepComp.CanPlayerDeactivate)
                {
                    upkeepComp.SetPlayerDisabled(!upkeepComp.IsPlayerDeactivated);
                }
            }
        }

        protected void PickCart(GridPosition startPos, GridPosition endPos)
        {
            // The corners are sorted into start and end, so the bounds test works whichever way
            // the drag went.
            MapUtils.GetRect(startPos, endPos, out var start, out var end);
            var map = systemsManager.MapManager.DisplayedMap;
            // Iterates over a copy, so picking carts, which may change the Carts collection, does
            // not disturb the loop.
            foreach (var cart in map.TransportSystem.Carts.ToArray()) 
            {
                var localCartPos = cart.CenterPosition.ToGridPosition();
                if (MapUtils.IsInBoundsSorted(start, end, localCartPos))
                {
                    map.TransportSystem.PickCart(cart);
                    SystemsManager.Instance.WasCartPicked = true;
                }
            }
        }
    }
}
