/*
 * Provides debug commands for a running game: granting items, placing objects, units or terrain,
 * deleting, removing enemies, toggling camera and fog, and more. SimulateDebugTools checks
 * keyboard input on each call and dispatches to these methods or directly to other managers, and
 * the debug window's buttons call the same public methods. The only state is a raid counter and
 * sets of spawned debug objects keyed by name, which let a second key press remove what the first
 * one created.
 */
using System;
using System.Collections;
using UnityEngine;
using Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo {
	public class DebugTools {
		/// <summary>
		/// Counts raids spawned by Ctrl+A and is passed to SpawnEnemyRaid.
		/// </summary>
		private int raidNum = 0;
		/// <summary>
		/// Debug GameObjects grouped by a name; a present key means that overlay is currently
		/// shown.
		/// </summary>
		private Dictionary<string, HashSet<GameObject>> debugObjects = new Dictionary<string, HashSet<GameObject>>();

		public void GiveAllItems() {
			foreach (ItemType t in TypesManager.Instance.GetAllEntities<ItemType>()) {
				// research-points are left out here and in GiveSpecificItem.
				if (t.Key == "research-points") {
					continue;
				}
				GameUtils.GivePlayerItems(t, 1000);
			}
		}

		public void GiveSpecificItem() {
			// Lists every item type except research-points, each with the player's current amount
			// in its own ItemInstance, so the rows can show totals as items are given.
			var itemsWindow = SystemsManager.Instance.PanelManager.ShowItemListMiniWindow("Select Item", Utils.MakeArray<ItemListWindowScript.Element>(
				new ItemListWindowScript.ItemsElement {
					contents = new MyContainer<ItemInstance>(
						from type in TypesManager.Instance.GetAllEntities<ItemType>() where type.Key != "research-points" select new ItemInstance(new State.ItemInstanceState(type.Id, GameUtils.GetPlayerItemAmount(type)))
					)
				}
				), x => {
					var ii = x as ItemInstance;
					var item = ii.ItemType;
					return new UnityActions {
						onClick = () => {
							// Adds to the displayed instance the same amount given to the player,
							// keeping the row in step without rebuilding the window.
							int amtGiven = GameUtils.GetTransferAmount(1000);
							GameUtils.GivePlayerItems(item, amtGiven);
							ii.SetAmount(ii.Amount + amtGiven);
						}
					};
				}
			);
			CoroutineRunner.Instance.StartCoroutine(KeepItemWindowUpdated());
			// Pins the window to the bottom-right corner every frame it stays open, with anchors
			// and pivot at (1,0) and a zero offset; the loop ends when IsOpen turns false.
			IEnumerator KeepItemWindowUpdated() {
				while (itemsWindow.IsOpen) {
					var rt = itemsWindow.transform as RectTransform;
					rt.anchorMax = rt.anchorMin = rt.pivot = new Vector2(1, 0);
					rt.anchoredPosition = Vector2.zero;
					yield return null;
				}
			}
		}

		public void DebugEquipment() {
			// Each debug item is given first and then equipped into its slot at index 0.
			GameUtils.GivePlayerItems(TypesManager.GetByKeyWithNull<ItemType>("debugranged"), 1);
			PlayerCharacter.Instance.PlayerEquipment.EquipItem(TypesManager.GetByKeyWithNull<ItemType>("debugranged"), "wpn-ranged", 0);
			GameUtils.GivePlayerItems(TypesManager.GetByKeyWithNull<ItemType>("debugarmor"), 1);
			PlayerCharacter.Instance.PlayerEquipment.EquipItem(TypesManager.GetByKeyWithNull<ItemType>("debugarmor"), "armor", 0);
		}

		public void AddObject() {
			var inputManager = InputManager.Instance;
			var systemsManager = SystemsManager.Instance;
			var mapManager = systemsManager.MapManager;
			var pm = systemsManager.PanelManager;
			// Declared before the call so the click lambda can capture it and close the panel that
			// contains it.
			TextButtonListPanelScript placePanel = null;
			placePanel = pm.ShowTextButtonListPanel(TextUtils.GetText("windows.placeobj.title"), new MyContainer<ITextSlabContent>(TypesManager.Instance.GetAllEntities<MapObjectType>().Cast<ITextSlabContent>()), x => {
				return new UnityActions { onClick = () => {
					// The chosen type starts a placement input mode on the displayed map, and the
					// list closes.
					systemsManager.SetActiveInputMode(new PlaceObjectInputMode(inputManager, x as MapObjectType, mapManager.DisplayedMap, mapManager.DisplayedMapScript));
					placePanel.Close();
				} };
			});
		}

		public void AddUnit() {
			var inputManager = InputManager.Instance;
			var systemsManager = SystemsManager.Instance;
			var mapManager = systemsManager.MapManager;
			var pm = systemsManager.PanelManager;
			TextButtonListPanelScript placePanel = null;
			placePanel = pm.ShowTextButtonListPanel(TextUtils.GetText("windows.placeobj.title"), new MyContainer<ITextSlabContent>(TypesManager.Instance.GetAllEntities<UnitType>().Cast<ITextSlabContent>()), x => {
				return new UnityActions { onClick = () => {
					systemsManager.SetActiveInputMode(new PlaceUnitInputMode(inputManager, x as UnitType, mapManager.DisplayedMap));
					placePanel.Close();
				} };
			});
		}

		public void ForceDelete() {
			var inputManager = InputManager.Instance;
			var systemsManager = SystemsManager.Instance;
			systemsManager.SetActiveInputMode( new DeleteObjInputMode(inputManager) );
		}

		public void DeleteAllPlayerPrefs() {
			PlayerPrefs.DeleteAll();
		}

		public void RemoveAllEnemies() {
			var mapInstance = SystemsManager.Instance.MapManager.CityMap;
			// ToArray copies the units first, since RemoveObject changes the collection being
			// iterated.
			foreach (var unit in mapInstance.UnitsManager.Objects.ToArray()) {
				if (unit.IsPlayerUnit) {
					continue;
				}
				mapInstance.UnitsManager.RemoveObject(unit);
			}
		}
		
		/// <summary>
		/// Writes both the setting and the camera so they agree; the window's toggle and Ctrl+D
		/// both go through here.
		/// </summary>
		public void SetFreeCamera( bool val ) {
			DebugSettings.Instance.freeCamera = val;
			CameraScript.Instance.FreeCamera = val;
		}

		public void SetRemoveFogOfWar( bool val ) {
			DebugSettings.Instance.removeFogOfWar = val;
			CameraScript.Instance.RemoveFogOfWar = val;
		}

		public void SimulateDebugTools() {
			var inputManager = InputManager.Instance;
			var systemsManager = SystemsManager.Instance;
			var mapManager = systemsManager.MapManager;
			var pm = systemsManager.PanelManager;

			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.Period, true)) {
				Utils.DebugUiUnderMouse();
			}

			// Example: 0.05 is reset to 1 and doubled to 2; 16 becomes 32, and 32 stays 32 because
			// of the clamp to [1, 32].
			if (inputManager.IsUnityKeyDown(KeyCode.KeypadPlus, true)) {
				if (Time.timeScale < 0.1f) {
					Time.timeScale = 1;
				}
				Time.timeScale = Mathf.Clamp(Time.timeScale*2, 1, 32);
			}
			if (inputManager.IsUnityKeyDown(KeyCode.KeypadMinus, true)) {
				// Halves down to a floor of 1: 4 becomes 2, and 1 stays 1.
				Time.timeScale = Mathf.Clamp(Time.timeScale/2, 1, 32);
			}
			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.A, true)) {
				var mapInstance = mapManager.CityMap;
				// Incremented before spawning, so the first raid spawned gets number 1.
				raidNum++;
				mapManager.CityMap.EnemySpawnSystem.SpawnEnemyRaid(mapInstance.GenParams.mapDifficulty, raidNum);
			}
			// Plain M opens the terrain list; Ctrl+M is handled further down as the island map
			// overlay.
			if (!Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.M, true)) {
				TextButtonListPanelScript placePanel = null;
				placePanel = pm.ShowTextButtonListPanel(TextUtils.GetText("windows.placeobj.title"), new MyContainer<ITextSlabContent>(TypesManager.Instance.GetAllEntities<TerrainType>().Cast<ITextSlabContent>()), x => {
					return new UnityActions { onClick = () => {
						systemsManager.SetActiveInputMode(new TerrainSetInputMode(inputManager, x as TerrainType));
						placePanel.Close();
					} };
				});
			} 
			if (inputManager.IsUnityKeyDown(KeyCode.O, true)) {
				AddObject();
			}

			if (inputManager.IsUnityKeyDown(KeyCode.U, true)) {
				AddUnit();
			}

			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.X, true)) {
				ForceDelete();
			}

			// With both Shift and Ctrl held, both actions run.
			if (inputManager.IsUnityKeyDown(KeyCode.G, true)) {
				if (inputManager.IsUnityKeyHeld(KeyCode.LeftShift, true)) {
					GiveAllItems();
				}
				if (inputManager.IsUnityKeyHeld(KeyCode.LeftControl, true)) {
					GiveSpecificItem();
				}
			}
			if (Input.GetKey(KeyCode.LeftControl) && inputManager.IsUnityKeyDown(KeyCode.H, true)) {
				DebugToolsWindowScript.Instance.ToggleOpenClose();
			}

			if (inputManager.IsUnityKeyDown(KeyCode.F3, true)) {
				systemsManager.ToggleUI();
			}

			if (inputManager.IsUnityKeyDown(KeyCode.F4, true)) {
				// Ctrl+F4 only sets the script name and returns, skipping every key check after
				// this one for this call; plain F4 plays the script stored under
				// script-player.<name> in the config.
				if (Input.GetKey(KeyCode.LeftControl)) {
					PanelManagerScript.OpenStringInput("Enter script name", "Enter script name", DebugSettings.Instance.scriptPlayerName, (string newScriptName) => {
						DebugSettings.Instance.scriptPlayerName = newScriptName;
					});
					Debug.Log("Set script");
					return;
				} else
					{
						string scriptName = "script-player."+DebugSettings.Instance.scriptPlayerName;
						Debug.Log("Playing script: " + DebugSettings.Instance.scriptPlayerName);
						if (GameConfig.Config.HasChild(scriptName)) {
							systemsManager.scriptPlayer = new ScriptPlayManager(GameConfig.Config.GetChild(scriptName), systemsManager, systemsManager.TimeManager.GameTime);
							AudioManager.Instance.MusicManager.PlayOnce("start-music");
						} else {
							Debug.LogError("No script found: " + scriptName); 
						}
					}
			}

			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.N)) {
				DestinationSelectWindowScript.StartFlightProcedure();
			}
			if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.V)) {
				foreach (var research in TypesManager.Instance.GetAllEntities<ResearchType>()) {
					ResearchManager.Instance.CompleteResearch(research);
				}
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.V) && ResearchManager.Instance.CurrentResearch != null) {
				ResearchManager.Instance.CompleteResearch(ResearchManager.Instance.CurrentResearch);
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.M)) {
				// A second Ctrl+M destroys the labels and removes the key, so the next press
				// builds them again.
				if (debugObjects.ContainsKey("mapdebug")) {
					foreach (var o in debugObjects["mapdebug"]) {
						UnityEngine.Object.Destroy(o);
					}
					debugObjects.Remove("mapdebug");
				} else {
					var map = mapManager.CityMap.IslandsMap;
					if (map != null) {
						var newSet = new HashSet<GameObject>();
						var prefab = ResourceLoader<DebugWorldTextScript>.GetResource("Prefabs", "DebugWorldTextPrefab");
						var distances = map.GetDistances(IslandsMap.CityIslandId);
						// Creates one label per non-null connection point, showing its index and
						// its entry in the distances from the city island, at five times the
						// prefab scale.
						for (int i = 0; i < map.islandConnectionPoints.Length; ++i) {
							if (map.islandConnectionPoints[i] == null) {
								continue;
							}
							var o = UnityEngine.Object.Instantiate(prefab);
							o.transform.position = map.islandConnectionPoints[i].ToWorldCenter().ToVector3();
							o.transform.localScale = prefab.transform.localScale * 5;
							o.SetText(i + "\nd = "+distances[i]);
							newSet.Add(o.gameObject);
						}
						this.debugObjects["mapdebug"] = newSet;
					}
				}
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.Q)) {
				// Adds the quadrant under the mouse only if it is among the possible expansion
				// quadrants.
				var mousePos = inputManager.GetMapMousePosition().ToGridPosition();
				var quad = mapManager.CityMap.QuadManager.GetTileQuadrant(mousePos.x, mousePos.y);
				if (!mapManager.CityMap.QuadManager.GetPossibleExpansionQuads().Contains(quad)) {
					GameUtils.ShowErrorMessageWithSound("Not near an owned quad");
				} else {
					mapManager.CityMap.QuadManager.AddCityQuadrant(mapManager.CityMap, quad, true, false);
				}
			}
			if (Input.GetKeyDown(KeyCode.P)) {
				var mousePos = inputManager.GetMapMousePosition().ToGridPosition();
				Debug.Log("MapMousePosition: "+(string)mousePos);
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.D)) {
				SetFreeCamera(!DebugSettings.Instance.freeCamera);
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F)) {
				SetRemoveFogOfWar(!DebugSettings.Instance.removeFogOfWar);
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.R)) {
				DebugSettings.Instance.revealMap = !DebugSettings.Instance.revealMap;
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.T)) {
				// The config is reset before the audio definitions and mission types load from it
				// again.
				GameConfig.ResetConfig();
				AudioManager.Instance.ResetDefs();

				foreach (var missionType in TypesManager.Instance.GetAllEntities<PlayerMissionType>())
				{
					missionType.LoadFromConfig();
				}
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C)) {
				mapManager.DisplayedMap.CitizenDisplayManager.ToggleAvailableTilesHighlight();
			}
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.L)) {
				mapManager.CityMap.TakeoffManager.ForceImmediateLaunch();
			}
			if (Input.GetKeyDown(KeyCode.Pause)) {
				systemsManager.TimeManager.TogglePause();
			}
			if (Input.GetKey(KeyCode.LeftControl)) {
				if (inputManager.IsUnityKeyDown(KeyCode.LeftBracket, true) || inputManager.IsUnityKeyDown(KeyCode.RightBracket, true)) {
					// Left bracket lowers the difficulty by 1 and right bracket raises it by 1;
					// with both pressed the left bracket wins, giving -1.
					int amt = inputManager.IsUnityKeyDown(KeyCode.LeftBracket, true) ? -1 : 1;
					mapManager.SetWorldDifficulty(mapManager.WorldDifficulty + amt, true);
				}
			}
		}
	}
}
