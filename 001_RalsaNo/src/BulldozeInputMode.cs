/*
 * Demolition mode: a left click removes the first clicked map object whose type allows demolition.
 * If the object has a construction, part of its cost is refunded to the player. It then plays a
 * destroy sound and queues a mission.
 */
using System.Linq;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
	public class BulldozeInputMode : InputModeSystem {
		private MapInstance map;
		public override string DefaultCursor => "cursor-dynamite_02";

		protected override string ContextHintsText => TextUtils.GetText("contexthints.bulldoze");

		#region Initialize
		public BulldozeInputMode(InputManager inputManager, MapInstance map) : base(inputManager) {
			this.map = map;
		}
		#endregion
		
		#region Mouse control
		protected override void Register() {
			inputManager.RegisterMouseClick(0, MouseClicked);
			
			base.Register();
		}

		protected override void Unregister() {
			inputManager.UnregisterMouseClick(0, MouseClicked);
			
			base.Unregister();
		}
		#endregion

		protected virtual void MouseClicked(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
			// Only map objects whose type allows demolition count, other entities under the cursor
			// are skipped, and the first match wins.
			var clickedObject = clickableObjects.Select(x => x.MapEntity).Where(x => x is MapObject obj && obj.Type.CanDemolish).Cast<MapObject>().FirstOrDefault();
			if (clickedObject != null) {
				var construction = clickedObject.Type.GetConstruction();

				if(construction != null) {
					var refundAmount = GameConfig.Config.GetValue<float>("config.demolish.refund-amount");
					var globalRefund = GameConfig.Config.GetValue<bool>("config.demolish.refund-global");

					var inventory = construction.Costs.MakeCopy();
					// Refund is the configured fraction of the cost, rounded down: at one half, a cost of 7
					// gives back 3, a cost of 1 gives back nothing.
					inventory.Multiply(refundAmount, UnityEngine.Mathf.FloorToInt);

					//Do not return globals when global refund is off
					if(!globalRefund) {
						// ToArray snapshots the items so removing from the inventory does not
						// alter the sequence being looped over.
						foreach(var item in inventory.Items.ToArray()) {
							if(item.ItemType.IsGlobal) {
								inventory.RemoveItem(item.ItemType, item.Amount);
							}
						}
					}

					// The refund is handed out at the object's centre before the object is removed
					// below.
					GameUtils.GivePlayerItems(inventory, true, clickedObject.CenterPosition);
				}

				// Objects without a construction are still removed, just with no refund.
				map.ObjectsManager.RemoveObject(clickedObject);
				AudioManager.PlayClipAtPoint("destroy", clickedObject.CenterPosition);

				SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("reorganizing");
			}
		}
	}
}
