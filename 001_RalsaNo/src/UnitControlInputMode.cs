/*
 * Input mode used while player-controlled units are being commanded. A right click gives each
 * controller a new order: an attack on the first valid target under the cursor, or else a move.
 * The cancel key clears every controller's commands. A left click or a finished drag leaves the
 * mode and passes the click, or the drag's screen rectangle, to the selection manager. Leaving
 * dispatches a null unit selection.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
	public class UnitControlInputMode : InputModeSystem {
		protected UnitComponentPlayerControlled[] controllers;
		protected SelectionManager selectionManager;

		public UnitControlInputMode(UnitComponentPlayerControlled controller, InputManager inputManager,
					SelectionManager selectionManager) :
				base(inputManager) {
			
			this.controllers = new UnitComponentPlayerControlled[] { controller };
			this.selectionManager = selectionManager;
		}

		public UnitControlInputMode(UnitComponentPlayerControlled[] controllers, InputManager inputManager,
						SelectionManager selectionManager) :
					base(inputManager) {
			
			this.controllers = controllers;
			this.selectionManager = selectionManager;
		}

		public override void DeactivateMode() {
			SystemsManager.Instance.PubsubManager.DispatchUnitsSelected(null);
			base.DeactivateMode();
		}
		
		protected override void Register() {
			inputManager.RegisterMouseClick(0, MouseClicked);
			inputManager.RegisterKeyPressed(KeyId.CancelCommands, CancelCommandPressed, false);
			base.Register();
		}
		
		protected override void Unregister() {
			inputManager.UnregisterMouseClick(0, MouseClicked);
			inputManager.UnregisterKeyPressed(KeyId.CancelCommands, CancelCommandPressed, false);
			base.Unregister();
		}

		protected override void RightMouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
			// OfType drops null entries and any that are not MapEntity.
			MapEntity[] entities = clickableObjects.Select(x => x.MapEntity).OfType<MapEntity>().ToArray();
			
			foreach (var controller in controllers) {
				controller.CancelCommands();
				bool attacking = false;
				
				// Only the unit's first attacker component is used to test targets.
				MapEntityComponentAttacker attacker = controller.Unit.GetComponentsOfType<MapEntityComponentAttacker>().FirstOrDefault();
				if (attacker != null) {
					foreach (MapEntity mapEntity in entities) {
						MapEntityComponentAttackable[] attackables =  mapEntity.GetComponentsOfType<MapEntityComponentAttackable>();
						foreach (MapEntityComponentAttackable attackable in attackables) {
							if (attacker.IsValidAttackable(attackable)) {
								controller.CommandAttack(attacker, attackable);
								attacking = true;
								// The first valid attackable ends both loops, so each controller
								// gets at most one attack command.
								break;
							}
						}
						if (attacking) {
							break;
						}
					}
				}
				if (!attacking) {
					// Falls back to moving to the clicked point; the second argument is true
					// unless the force-move key is held.
					controller.CommandMove(position, !inputManager.IsKeyHeld(KeyId.ForceMove, true));
				}
			}
		}
		
		protected void CancelCommandPressed() {
			foreach (var controller in controllers) {
				controller.CancelCommands();
			}
		}

		protected void MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
			DeactivateMode();
			selectionManager.MouseClicked(clickableObjects, position);
		}
		
		protected override void DragEnded() {
			DeactivateMode();
			
			// The drag corners are converted from world positions to screen points with the main
			// camera, for screen-space selection.
			selectionManager.MouseDragSelected(
				Camera.main.WorldToScreenPoint(dragStartWorldPosition.ToVector3()),
				Camera.main.WorldToScreenPoint(lastMousePosition.ToVector3()));
		}
	}
}
