/*
 * Shows a world-space button over each quadrant the city can expand into whose tiles hold no
 * blocking object. Clicking a button spends a free build of the construction if any remain,
 * otherwise the quadrant's expansion costs from the shared inventory. It then adds the quadrant,
 * records the purchase and rebuilds the buttons. Buttons are created on activation and destroyed
 * on deactivation, and their hover text shows either the free builds left or the costs.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
	public class ExpandCityInputMode : InputModeSystem {
		private MapInstance map;
		private MapScript mapDisplayScript;
		
		private GameObject[] expandButtons;
		private ConstructionType construction;
		
		#region Initialize
		public ExpandCityInputMode(
			InputManager inputManager,
			BuildManager buildManager,
			ConstructionType construction,
			MapInstance map,
			MapScript mapDisplayScript,
			ConstructionComponentBuildMode component
		) : this(inputManager, map, mapDisplayScript) {
			// construction is set only by this constructor; QuadSelected and GetButtonHover read
			// it for free-build counts.
			this.construction = construction;
		}

		public ExpandCityInputMode(
			InputManager inputManager,
			MapInstance map,
			MapScript mapDisplayScript
		) : base(inputManager) {
			this.map = map; 
			this.mapDisplayScript = mapDisplayScript;
		}
		#endregion
		
		#region Mode management
		public override void ActivateMode(System.Action onModeDeactivated) {
			base.ActivateMode(onModeDeactivated);
			CreateButtons();
		}

		public override void DeactivateMode() {
			base.DeactivateMode();
			RemoveButtons();
		}
		#endregion
		
		protected void CreateButtons() {
			var quads = map.QuadManager.GetPossibleExpansionQuads();
			// Loops over a copy because blocked quads are removed from quads inside the loop.
			foreach(var quad in quads.ToArray()) {
				//check if quad is clear
				var clear = true;
				foreach(var tile in map.QuadManager.GetTilesInQuad(quad.x, quad.y)) {
					// One tile blocked with block-obj is enough to drop the whole quadrant.
					if(map.BlockedTilesManager.IsTileBlocked(tile.x, tile.y, "block-obj")) {
						clear = false;
						break;
					}
				}
				if(!clear) {
					quads.Remove(quad);
				}
			}
			// The array is sized to the quads that passed the filter, which are the buttons
			// RemoveButtons later destroys.
			expandButtons = new GameObject[quads.Count];
			var i = 0;
			foreach(var quad in quads) {
				expandButtons[i++] = CreateQuadButton(quad);
			}
		}

		protected void RemoveButtons() {
			for(var i = 0; i < expandButtons.Length; i++) {
				Object.Destroy(expandButtons[i]);
			}
		}
		
		#region Button handling
		protected GameObject CreateQuadButton(GridPosition quad) {
			var settings = ResourceLoader<HudButtonScript>.GetResource("Prefabs/UI", "ExpandCityButtonPrefab", false);
			var buttonInstance = Object.Instantiate(settings);

			//build the costs container
			var container = buttonInstance.gameObject.AddComponent<CostsContainer>();
			// The costs container ties this quadrant's expansion costs to the shared inventory,
			// and the hover text shows it.
			container.Initialize(map.QuadManager.GetExpansionCosts(quad), GameUtils.SharedInventory);

			//move the button to the world position
			buttonInstance.transform.position = map.QuadManager.GetQuadCenter(quad.x, quad.y).ToVector3(NumericConstants.TempExpandButtonHeight);
			// quad is captured per button, so each click selects its own quadrant.
			buttonInstance.Initialize(new HudButtonData {
					onClick = () => QuadSelected(quad),
					sprite = settings.sprite.sprite,
					complexHoverGetter = () => GetButtonHover(container),
			});
			
			return buttonInstance.gameObject;
		}

		protected void QuadSelected(GridPosition quad) {
			var freeBuildUsed = false;
			// Free builds take priority and costs are charged only when none remain; a failed
			// payment shows an error and leaves the map unchanged.
			if(GameUtils.GetFreeBuildingsAmount(construction) > 0) {
				//if any remains, use it
				GameUtils.ReduceFreeBuilding(construction);
				freeBuildUsed = true;
			} else if(!GameUtils.RemoveSharedCosts(map.QuadManager.GetExpansionCosts(quad), false)) {
				//if not, then check for regular cost payment
				GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.build.cantbuild.nocosts"), "error");
				return;
			}

			// The last argument is true only when the expansion was paid for rather than taken
			// from a free build.
			map.QuadManager.AddCityQuadrant(map, quad, true, !freeBuildUsed);
			ScoreManager.Instance.QuadPurchased();
			
			// The buttons are rebuilt because the new quadrant changes which quadrants are
			// offered.
			RemoveButtons();
			CreateButtons();
			SystemsManager.Instance.BuildManager.MarkObjectBuilt(construction.ConstructedObject);
		}
		
		protected IEnumerable<DisplayBuilderWidgetData> GetButtonHover(CostsContainer costs) {
			var list = new List<DisplayBuilderWidgetData>();
			var amount = GameUtils.GetFreeBuildingsAmount(construction);
			// The count is read at hover time, so the text reflects free builds used since the
			// button was made.
			if(amount > 0) {
				list.AddText(TextUtils.GetText("hud.construction.free-builds", amount), false);
			} else {
				list.AddCosts(costs, false);
			}
			return list;
		}
		#endregion
	}
}
