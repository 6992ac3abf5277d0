/*
 * Runs a debug panel that shows the threat time and a set of toggles and buttons bound to
 * DebugSettings and DebugTools. Initiaze must be called once the managers exist. It registers the
 * static Instance, clears and fills the toggle and button areas, and opens or closes the panel
 * according to enableDebugTools. While debug tools are enabled, closing only hides the inner
 * window, which the open-close button or Ctrl+H shows again.
 */
using System;
using Infrastructure;
using RalsaNo;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo {
	public class DebugToolsWindowScript : WindowPanelBaseScript {
		[SerializeField]
		protected TextMeshProUGUI timeInMapText;
		[SerializeField]
		protected GameObject debugWindow;
		[SerializeField]
		protected Transform togglesArea;
		[SerializeField]
		protected Transform buttonsArea;
		[SerializeField]
		protected Button openCloseButton;
		[SerializeField]
		protected WidgetToggleScript togglePrefab;
		[SerializeField]
		protected TextButtonSlabScript buttonPrefab;
		
		
		/// <summary>
		/// Set in Initiaze; DebugTools reaches the window through it for Ctrl+H.
		/// </summary>
		public static DebugToolsWindowScript Instance { get; protected set; }

		void Update() {
			if (SystemsManager.Instance.TimeManager != null) {
				// Format "0" rounds to a whole number, so 12.6 shows as 13.
				timeInMapText.text = "Threat Time: "+SystemsManager.Instance.TimeManager.ThreatTime.ToString("0");
			}
		}

		public void Initiaze() {
			this.Initialize("");
			Instance = this;
			openCloseButton.SetOnClick(ToggleOpenClose);
			debugWindow.SetActive(false);
			// Clearing first keeps a repeated Initiaze from doubling the controls.
			togglesArea.DestroyChildren();
			buttonsArea.DestroyChildren();
			// Each toggle starts from the current setting and writes back to it on change.
			AddToggle("Unlock All", DebugSettings.Instance.unlockAllBuildings, (bool val) => { DebugSettings.Instance.unlockAllBuildings = val; });
			AddToggle("Free Build", DebugSettings.Instance.freeBuildings, (bool val) => { DebugSettings.Instance.freeBuildings = val; });
			AddToggle("No Upkeep", DebugSettings.Instance.ignoreUpkeep, (bool val) => { DebugSettings.Instance.ignoreUpkeep = val; });
			AddToggle("Infinite Resources", DebugSettings.Instance.infiniteResources, (bool val) => { DebugSettings.Instance.infiniteResources = val; });
			AddToggle("No Cooldown", DebugSettings.Instance.noAbilityCooldown, (bool val) => { DebugSettings.Instance.noAbilityCooldown = val; });
			AddToggle("Pause Attacks", DebugSettings.Instance.pauseThreatTime, (bool val) => { DebugSettings.Instance.pauseThreatTime = val; });
			AddToggle("Show Attack Bar", DebugSettings.Instance.showAttackBar, (bool val) => { DebugSettings.Instance.showAttackBar = val; });
			AddToggle("Recording Mode", DebugSettings.Instance.unscaledTimeIsScaled, (bool val) => { DebugSettings.Instance.unscaledTimeIsScaled = val; });
			AddToggle("Reveal Map", DebugSettings.Instance.revealMap, (bool val) => { DebugSettings.Instance.revealMap = val; });
			// These two go through DebugTools so the camera is updated along with the setting.
			AddToggle("Fog Off", DebugSettings.Instance.removeFogOfWar, (bool val) => { SystemsManager.Instance.debugTools.SetRemoveFogOfWar(val); });
			AddToggle("Free Camera", DebugSettings.Instance.freeCamera, (bool val) => { SystemsManager.Instance.debugTools.SetFreeCamera(val); });

			AddButton("Give All Items", SystemsManager.Instance.debugTools.GiveAllItems);
			AddButton("Give Specific Item", SystemsManager.Instance.debugTools.GiveSpecificItem);
			AddButton("Debug Equpiment", SystemsManager.Instance.debugTools.DebugEquipment);
			AddButton("Add Object", SystemsManager.Instance.debugTools.AddObject);
			AddButton("Add Unit", SystemsManager.Instance.debugTools.AddUnit);
			AddButton("Remove From Map", SystemsManager.Instance.debugTools.ForceDelete);
			// A method group binds its target now, so this button keeps the TakeoffManager of the
			// city map present at Initiaze; the lambdas below look up SystemsManager.Instance on
			// each click instead.
			AddButton("Take-off", SystemsManager.Instance.MapManager.CityMap.TakeoffManager.ForceImmediateLaunch);
			AddButton("Switch Map", DestinationSelectWindowScript.StartFlightProcedure);
			AddButton("Reset City Lights", SystemsManager.Instance.MapManager.CityMap.CityLightsManager.ResetLights);
			AddButton("Clear PlayerPrefs", () => { PlayerPrefs.DeleteAll(); });
			AddButton("Remove all enemies", () => { SystemsManager.Instance.debugTools.RemoveAllEnemies(); });
			AddButton("Delete All Prefs", () => { SystemsManager.Instance.debugTools.DeleteAllPlayerPrefs(); });
			AddButton("Win Game", () => { SystemsManager.Instance.SetGameWon(); });
			AddButton("ReduceFuel", () => { GameUtils.RemoveSharedCosts(Infrastructure.TypesManager.GetByKeyWithNull<ItemType>("fuel"), 20, false); });
			
			// With enableDebugTools off, the overridden Close falls through to base Close.
			if (!DebugSettings.Instance.enableDebugTools) {
				Close();
			} else {
				Open();
			}
		}

		public void ToggleOpenClose() {
			debugWindow.SetActive(!debugWindow.activeSelf);
		}

		public override void Close() {
			// With debug tools enabled, the panel stays open and only the inner window hides.
			if (!DebugSettings.Instance.enableDebugTools) {
				base.Close();
			} else {
				debugWindow.SetActive(false);
			}
		}

		protected void AddToggle(string text, bool startVal, UnityAction<bool> changeVal) {
			togglePrefab.InstantiateChild(togglesArea).Initialize(text, startVal, changeVal);
		}

		protected void AddButton(string text, UnityAction action) {
			buttonPrefab.InstantiateChild(buttonsArea).Initialize(new TextSlabContent(text), new UnityActions { onClick = action });
		}
	}
}
