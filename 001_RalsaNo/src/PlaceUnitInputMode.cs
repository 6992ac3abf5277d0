/*
 * Adds a unit of one type to the map at each left click. When no type is given, the first
 * registered UnitType is used, and CycleObj steps through the types in a loop. The rotate-right
 * key toggles a flag that turns newly placed enemy units into raiders by swapping their AI
 * components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class PlaceUnitInputMode : InputModeSystem
    {
        MapInstance map;
        UnitType objectType;

        /// <summary>
        /// False until the first toggle.
        /// </summary>
        bool enemiesAttack;

        public PlaceUnitInputMode(InputManager inputManager, UnitType objectType, MapInstance map) : base(inputManager)
        {
            this.objectType = objectType;
            this.map = map;
        }

        public override void ActivateMode(Action onModeDeactivated)
        {
            base.ActivateMode(onModeDeactivated);
            lastMousePosition = inputManager.GetMapMousePosition();

            if (objectType == null)
            {
                CycleObj();
            }
        }

        public void CycleObj()
        {
            var types = new List<UnitType>(TypesManager.Instance.GetAllEntities<UnitType>());
            var prevIndex = objectType == null ? -1 : types.FindIndex(x => x == objectType);
            // Wraps around the same way as the object mode does, and needs at least one registered
            // unit type.
            prevIndex = ++prevIndex % types.Count;
            objectType = types[prevIndex];
        }

        protected override void Register()
        {
            inputManager.RegisterMouseClick(0, BuildObject);
            inputManager.RegisterKeyPressed(KeyId.RotateRight, ToggleAttack);

            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterMouseClick(0, BuildObject);

            inputManager.UnregisterKeyPressed(KeyId.RotateRight, ToggleAttack);
            base.Unregister();
        }

        protected virtual void BuildObject(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            var unit = map.AddUnit(objectType.CreateUnitState(position));

            if (unit.Type.IsEnemy && enemiesAttack)
            {
                // The components are copied to an array first, so removing them does not change
                // the sequence being walked; every AI component is removed before the raid AI is
                // added.
                unit.GetComponentsOfType<UnitComponentAiBase>().ToArray().Iterate(x => unit.RemoveComponent(x.ThisComponent));
                unit.AddComponent(new UnitComponentRaidAiState(1));
            }
        }

        protected void ToggleAttack()
        {
            enemiesAttack = !enemiesAttack;
            // Shows the new state of the flag as a message.
            SystemsManager.Instance.MessageSystem.ShowMessage("Enemies attack: " + enemiesAttack, Color.blue, 0.0f);
        }
    }
}
