/*
 * Builds the game's UI windows from prefabs and tracks one "active" panel slot. Opening a panel
 * through OpenPanel closes the one already in that slot. Panels opened with a pause request join a
 * set, and game time is unpaused only when the last of them is closed. Static helpers create
 * short-lived dialogs that destroy themselves on close. They also manage one shared hover panel,
 * which CreateHoverPanel must build before ShowHover is used. Initialize must run before any
 * toggle or open method, because those methods use the window fields it fills.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using RalsaNo;
using UnityEngine.SceneManagement;
using Infrastructure;

namespace RalsaNo
{
	// Handles opening and closing of ui "pages" or "dialogs"
	public class PanelManagerScript : MonoBehaviour
	{
		// --- Statics
		private static HoverPanelScript hoverPanel;


		// --- Non-statics
		private PanelBaseScript openPanel;
		/// <summary>
		/// Panels that asked for a pause while opening. TimeManager.Pause is called on every such
		/// open, but Unpause is called only once, when PanelClosed empties this set.
		/// </summary>
		private HashSet<object> pausingOpenPanels = new HashSet<object>();


		/// <summary>
		/// These fields stay null until Initialize instantiates their prefabs; every later open,
		/// toggle and show method uses them.
		/// </summary>
		TextButtonListPanelScript textButtonListPanel;
		ItemListWindowScript itemListMiniWindow;
		ResearchWindowScript researchWindow;
		SkillsWindowScript skillsWindow;
		JournalWindowScript journalWindow;
		CraftingWindowScript craftingWindow;
		CharacterPanelScript characterPanel;
		SelectedObjectPanelScript selectedObjectPanel;
		HudStorageAreaScript playerInventory;
		HudStorageAreaScript usableInventoryWindow;
		GamepediaWindowScript gamepediaWindow;
		ContextHintsWindowScript contextHintsWindow;
		InteractionProgressWindowScript interactionProgressWindow;
		TutorialWindowScript tutorialWindow;
		SaveLoadWindowScript saveLoadWindow;
		SettingsWindowScript settingsWindow;
		DestinationSelectWindowScript destinationSelectWindow;
		GameMenuWindowScript gameMenuWindow;
		RectTransform selectionBox;
		TwoWindowsContainerScript twoWindowsContainer;


		// --- Properties
		public bool IsPanelOpen { get { return openPanel != null; } }
		/// <summary>
		/// True when nothing is in the active slot; otherwise the open panel decides.
		/// </summary>
		public bool CanClosePanel { get { return openPanel == null || openPanel.CanClose; } }
		public HoverPanelScript HoverPanel { get { return hoverPanel; } }
		public TextButtonListPanelScript TextButtonListPanel { get { return textButtonListPanel; } }
		public PanelBaseScript CurrentOpenPanel { get { return openPanel; } }
		public CharacterPanelScript CharacterPanel { get { return characterPanel; } }
		public SaveLoadWindowScript SaveLoadWindow { get { return saveLoadWindow; } }
		public TutorialWindowScript TutorialWindow { get { return tutorialWindow; } }
		public SkillsWindowScript SkillsWindow { get { return skillsWindow; } }
		/// <summary>
		/// Only valid after Initialize has created the game menu window.
		/// </summary>
		public bool IsGameMenuOpen { get { return gameMenuWindow.IsOpen; } }
		/// <summary>
		/// Set once in Initialize from a stat modifier and then passed as the pause flag by most
		/// toggle methods.
		/// </summary>
		public bool PauseInMenus { get; private set; }
		public RectTransform SelectionBox { get { return selectionBox; } }

		/// <summary>
		/// Finds the parent transform by id and returns null with a logged exception if none is
		/// registered. Otherwise it instantiates the prefab under that parent and runs initFunc on
		/// it. The window is not opened here.
		/// </summary>
		public static T CreatePermanentWindow<T>(string prefabName, Action<T> initFunc, string parentId="windows-parent") where T : PanelBaseScript
		{
			var windowsParent = GameObjRefManager.Instance.GetRef<Transform>(parentId);
			if (windowsParent == null)
			{
				Utils.LogException("No windows parent found: " + parentId);
				return null;
			}
			var window = Utils.InstantiateChild<T>(ResourceLoader<T>.GetResource(prefabName), windowsParent);
			initFunc(window);
			return window;
		}

		public static T CreateAndOpenTempWindow<T>(string prefabName, Action<T> initFunc, string parentId="windows-parent") where T : PanelBaseScript
		{
			var window = CreatePermanentWindow(prefabName, initFunc, parentId);
			// The lambda captures this window, so each temporary dialog destroys its own
			// GameObject on close instead of piling up under the parent.
			window.onClose += () => { GameObject.Destroy(window.gameObject); };
			window.Open();
			return window;
		}

		public static TextSelectWindowScript OpenTextDropdown(string title, string[] options, string[] hovers, Action<int, string> action)
		{
			return CreateAndOpenTempWindow<TextSelectWindowScript>("Prefabs/UI/Panels/TextSelectWindowPrefab", window =>
			{
				window.Initialize(title, options, hovers, action);
			});
		}

		public static YesNoWindowScript OpenYesNoWindow(string windowKey, Action<bool> action)
		{
			// Text keys are built from the key, e.g. "quit" gives "windows.yesno.quit.title" and
			// "windows.yesno.quit.text". No dont-show-again key is passed.
			return OpenYesNoWindow(TextUtils.GetText("windows.yesno." + windowKey + ".title"), TextUtils.GetText("windows.yesno." + windowKey + ".text"), null, action);
		}

		public static YesNoWindowScript OpenYesNoWindow(string title, string text, string dontShowAgainKey, Action<bool> action)
		{
			return CreateAndOpenTempWindow<YesNoWindowScript>("Prefabs/UI/Panels/YesNoWindowPrefab", window =>
			{
				window.Initialize(title, text, dontShowAgainKey, action);
			});
		}

		public static StringInputWindowScript OpenStringInput(string title, string text, string placeholderText, Action<string> action)
		{
			return CreateAndOpenTempWindow<StringInputWindowScript>("Prefabs/UI/Panels/StringInputWindowPrefab", window =>
			{
				window.Initialize(title, text, placeholderText, action);
			});
		}

		public static KeyPromptWindowScript OpenKeyPrompt(string title, string text, Action action)
		{
			return CreateAndOpenTempWindow<KeyPromptWindowScript>("Prefabs/UI/Panels/KeyPromptWindowPrefab", window =>
			{
				window.Initialize(title, text, action);
			});
		}

		public static KeyBindWindowScript OpenKeyBindWindow()
		{
			return CreateAndOpenTempWindow<KeyBindWindowScript>("Prefabs/UI/Panels/KeyBindingWindowPrefab", window =>
			{
				window.Initialize();
			});
		}

		public static HoverPanelScript CreateHoverPanel()
		{
			// Only one hover panel is kept in the static field, so an earlier one is destroyed
			// before being replaced.
			if (hoverPanel != null)
			{
				Destroy(hoverPanel.gameObject);
			}

			// Placed under "hover-parent" rather than the windows parent, and closed right away so
			// it stays hidden until ShowHover opens it.
			hoverPanel = CreatePermanentWindow<HoverPanelScript>("Prefabs/UI/Panels/HoverPanelPrefab", (window) =>
			{
				window.Close();
			}, "hover-parent");
			return hoverPanel;
		}

		public void Initialize(PlayerCharacter playerCharacter, Transform windowsParent)
		{
			// Runs base value 0 through the "df-pause-in-menu" modifiers. Pausing is enabled only
			// if the result is positive, e.g. a +1 modifier gives true and no modifier gives
			// false.
			PauseInMenus = StatModifiersManager.Instance.ApplyModifiers(0, null, "df-pause-in-menu") > 0;

			Debug.Log("Pause in menus: " + PauseInMenus);

			CreateHoverPanel();

			var contextHintsWindowPrefab = ResourceLoader<ContextHintsWindowScript>.GetResource("Prefabs/UI/Panels/ContextHintsWindowPrefab");
			contextHintsWindow = Utils.InstantiateChild<ContextHintsWindowScript>(contextHintsWindowPrefab, windowsParent);
			// Copies the prefab's anchored position so the instance sits where the prefab places
			// it.
			contextHintsWindow.GetComponent<RectTransform>().anchoredPosition = contextHintsWindowPrefab.GetComponent<RectTransform>().anchoredPosition;
			contextHintsWindow.Close();

			// Requires the windows parent's first child to carry a TwoWindowsContainerScript. It
			// is then moved to sibling index 1, which sets its draw order among its siblings.
			twoWindowsContainer = windowsParent.GetChild(0).GetComponent<TwoWindowsContainerScript>();
			twoWindowsContainer.transform.SetSiblingIndex(1);
			twoWindowsContainer.Close();

			RectTransform selectionBoxPrefab = ResourceLoader<RectTransform>.GetResource("Prefabs/UI/SelectionBoxPrefab");
			selectionBox = Utils.InstantiateChild<RectTransform>(selectionBoxPrefab, windowsParent);
			selectionBox.gameObject.SetActive(false);

			var playerInventoryPrefab = ResourceLoader<HudStorageAreaScript>.GetResource("Prefabs/UI/Panels/PlayerInventoryPrefab");
			// The player inventory lives inside the two-window container so it can be shown next
			// to another panel. Right-click doesn't close it, and its item clicks are routed
			// through GetItemActions.
			this.playerInventory = twoWindowsContainer.CreateChild(playerInventoryPrefab);
			this.playerInventory.Initialize(playerCharacter.Inventory);
			this.playerInventory.rightClickClose = false;
			this.playerInventory.SetActions(GetItemActions);
			this.playerInventory.Close();

			var usableInventoryPrefab = ResourceLoader<HudStorageAreaScript>.GetResource("Prefabs/UI/Panels/UsableInventoryWindowPrefab");
			this.usableInventoryWindow = Utils.InstantiateChild(usableInventoryPrefab, windowsParent);
			this.usableInventoryWindow.Close();

			var interactionProgressWindowPrefab = ResourceLoader<InteractionProgressWindowScript>.GetResource("Prefabs/UI/Panels/InteractionProgressWindowPrefab");
			this.interactionProgressWindow = Utils.InstantiateChild(interactionProgressWindowPrefab, windowsParent);
			interactionProgressWindow.GetComponent<RectTransform>().anchoredPosition = interactionProgressWindowPrefab.GetComponent<RectTransform>().anchoredPosition;
			this.interactionProgressWindow.Close();

			var selectionListPrefab = ResourceLoader<TextButtonListPanelScript>.GetResource("Prefabs/UI/Panels/TextButtonListPanelPrefab");
			textButtonListPanel = Utils.InstantiateChild<TextButtonListPanelScript>(selectionListPrefab, windowsParent);
			textButtonListPanel.Close();

			// Also make mini-windows here
			var itemListMiniWindowPrefab = ResourceLoader<ItemListWindowScript>.GetResource("Prefabs/UI/Panels/ItemListMiniWindowPrefab");
			itemListMiniWindow = Utils.InstantiateChild(itemListMiniWindowPrefab, windowsParent);
			itemListMiniWindow.Close();
			
			var researchWindowPrefab = ResourceLoader<ResearchWindowScript>.GetResource("Prefabs/UI/Panels/ResearchWindowPrefab");
			// Uses CreateWindow so the research window also gets the prefab's anchors, size and
			// offsets, not just its position.
			researchWindow = CreateWindow(researchWindowPrefab, windowsParent);
			researchWindow.Initialize(SystemsManager.Instance.ResearchManager);
			researchWindow.Close();

			var gamepediaWindowPrefab = ResourceLoader<GamepediaWindowScript>.GetResource("Prefabs/UI/Panels/GamepediaWindowPrefab");
			this.gamepediaWindow = Utils.InstantiateChild(gamepediaWindowPrefab, windowsParent);
			gamepediaWindow.Initialize(SystemsManager.Instance.GameState.gamepediaSeenState);
			gamepediaWindow.Close();

			var skillsWindowPrefab = ResourceLoader<SkillsWindowScript>.GetResource("Prefabs/UI/Panels/NewSkillsWindowPrefab");
			this.skillsWindow = Utils.InstantiateChild(skillsWindowPrefab, windowsParent);
			skillsWindow.Initialize(PlayerCharacter.Instance.SkillsManager);
			skillsWindow.Close();

			var journalWindowPrefab = ResourceLoader<JournalWindowScript>.GetResource("Prefabs/UI/Panels/JournalWindowPrefab");
			this.journalWindow = Utils.InstantiateChild(journalWindowPrefab, windowsParent);
			journalWindow.Initialize(SystemsManager.Instance.PlayerMissionsSystem);
			journalWindow.Close();

			var craftingWindowPrefab = ResourceLoader<CraftingWindowScript>.GetResource("Prefabs/UI/Panels/CraftingWindowPrefab");
			this.craftingWindow = Utils.InstantiateChild(craftingWindowPrefab, windowsParent);
			//This one needs to be positioned using its prefab
			craftingWindow.transform.localPosition = craftingWindowPrefab.transform.localPosition;
			craftingWindow.Initialize(SystemsManager.Instance.CraftingManager);
			craftingWindow.Close();

			var selectedObjectPanelPrefab = ResourceLoader<SelectedObjectPanelScript>.GetResource("Prefabs/UI/Panels/SelectedObjectPanelPrefab");
			this.selectedObjectPanel = twoWindowsContainer.CreateChild(selectedObjectPanelPrefab);
			selectedObjectPanel.Close();

			var characterPanelPrefab = ResourceLoader<CharacterPanelScript>.GetResource("Prefabs/UI/Panels/CharacterPanelPrefab");
			this.characterPanel = twoWindowsContainer.CreateChild(characterPanelPrefab);
			characterPanel.Initialize(playerCharacter);
			characterPanel.Close();

			var saveWindowPrefab = ResourceLoader<SaveLoadWindowScript>.GetResource("Prefabs/UI/Panels/SaveGamePanelPrefab");
			this.saveLoadWindow = Utils.InstantiateChild(saveWindowPrefab, windowsParent);
			saveLoadWindow.Close();

			var settingsWindowPrefab = ResourceLoader<SettingsWindowScript>.GetResource("Prefabs/UI/Panels/SettingsWindowPrefab");
			this.settingsWindow = Utils.InstantiateChild(settingsWindowPrefab, windowsParent);
			settingsWindow.Initiaze();
			settingsWindow.Close();

			var destinationSelectWindowPrefab = ResourceLoader<DestinationSelectWindowScript>.GetResource("Prefabs/UI/Panels/DestinationSelectWindowPrefab");
			var destinationSelectWindow = Utils.InstantiateChild(destinationSelectWindowPrefab, windowsParent);
			this.destinationSelectWindow = destinationSelectWindow;
			destinationSelectWindow.Close();

			var gameMenuWindowPrefab = ResourceLoader<GameMenuWindowScript>.GetResource("Prefabs/UI/Panels/GameMenuWindowPrefab");
			var gameMenuWindow = Utils.InstantiateChild(gameMenuWindowPrefab, windowsParent);
			this.gameMenuWindow = gameMenuWindow;
			gameMenuWindow.Initiaze();
			gameMenuWindow.Close();

			var tutorialWindowPrefab = ResourceLoader<TutorialWindowScript>.GetResource("Prefabs/UI/Panels/TutorialWindowPrefab");
			this.tutorialWindow = Utils.InstantiateChild(tutorialWindowPrefab, windowsParent);
			tutorialWindow.Close();
		}

		/// <summary>
		/// Clears the active slot only if this panel holds it. The pause set is not touched, so a
		/// hidden pausing panel keeps time paused until PanelClosed is called for it.
		/// </summary>
		public void PanelHidden(PanelBaseScript panel)
		{
			if (openPanel == panel)
			{
				openPanel = null;
			}
		}

		/// <summary>
		/// Removes the panel from the pause set and unpauses only when the set becomes empty.
		/// Panels that never paused are ignored. The active slot is not cleared here.
		/// </summary>
		public void PanelClosed(PanelBaseScript panel)
		{
			if (pausingOpenPanels.Contains(panel))
			{
				pausingOpenPanels.Remove(panel);
				if (pausingOpenPanels.Count == 0)
				{
					SystemsManager.Instance.TimeManager.Unpause();
				}
			}
		}

		/// <summary>
		/// Acts only on the panel in the active slot. Windows opened directly with Open, or through
		/// OpenPanel with setActivePanel false, are left alone.
		/// </summary>
		public void ClosePanel()
		{
			if (openPanel != null)
			{
				openPanel.Close();
			}
		}

		public void ClosePanel(PanelBaseScript panel)
		{
			if (openPanel == panel)
			{
				ClosePanel();
			}
		}

		public void HidePanel()
		{
			if (openPanel != null)
			{
				openPanel.Hide();
			}
		}

		/// <summary>
		/// An open panel is closed through the active slot, so this relies on that panel being the
		/// one OpenPanel last made active.
		/// </summary>
		public void TogglePanel(PanelBaseScript panel, bool pause = false)
		{
			if (panel.IsOpen)
			{
				ClosePanel();
			}
			else
			{
				OpenPanel(panel, pause);
			}
		}

		/// <summary>
		/// A null panel means "inventory alone". The open test then uses the inventory, otherwise
		/// the given panel. To open, the container's children are set and the container itself goes
		/// into the active slot. For example, ToggleCharacterWindow shows inventory plus character
		/// panel.
		/// </summary>
		public void ToggleInventoryTwoPanel(PanelBaseScript panel, bool pause = false)
		{
			var testPanel = panel ?? playerInventory;
			if (testPanel.IsOpen)
			{
				ClosePanel();
			}
			else
			{
				if (panel == null)
				{
					twoWindowsContainer.SetActiveChildren(playerInventory);
				}
				else
				{
					twoWindowsContainer.SetActiveChildren(playerInventory, panel);
				}
				OpenPanel(twoWindowsContainer, pause: pause);
			}
		}

		/// <summary>
		/// Wraps plain text as a one-widget list so all hover overloads share the same path.
		/// </summary>
		public static void ShowHover(string hoverText)
		{
			var hoverData = new List<DisplayBuilderWidgetData>();
			hoverData.AddText(hoverText);
			ShowHover(hoverData);
		}

		public static void ShowHover(Func<string> textGetter)
		{
			// Passes the getter itself as init data to the updating-text widget prefab, so the
			// shown text can change while the hover is open.
			var hoverData = new DisplayBuilderWidgetData() { widgetPrefabName = "HoverWidgetUpdatingTextPrefab", initData = textGetter};
			ShowHover(Utils.MakeArray(hoverData));
		}

		/// <summary>
		/// Needs CreateHoverPanel to have run, because it uses the static panel directly. Each call
		/// reinitializes the panel with new data and opens it.
		/// </summary>
		public static void ShowHover(IEnumerable<DisplayBuilderWidgetData> hoverData)
		{
			hoverPanel.Initialize(hoverData);
			hoverPanel.Open();
		}

		/// <summary>
		/// Safe to call before any hover panel exists.
		/// </summary>
		public static void CloseHover()
		{
			if (hoverPanel == null)
			{
				return;
			}
			if (hoverPanel.IsOpen)
			{
				hoverPanel.Close();
			}
		}


		/// <summary>
		/// Opened directly rather than through OpenPanel. It does not take the active slot, close
		/// other panels or pause time.
		/// </summary>
		public ItemListWindowScript ShowItemListMiniWindow(string title, IEnumerable<ItemListWindowScript.Element> elements, Func<IIconTextSlabData, UnityActions> actionGetter)
		{
			itemListMiniWindow.Initialize(title, elements, actionGetter);
            itemListMiniWindow.Open();

            CoroutineRunner.Instance.StartCoroutine(HackFixLayoutSystem());

            return itemListMiniWindow;
		}

		/// <summary>
		/// Positions the window now, then waits one frame with yield return null and positions it
		/// again, once its layout has had a frame to update its size.
		/// </summary>
		IEnumerator HackFixLayoutSystem()
		{
			Utils.SetHoverPosition(itemListMiniWindow.transform as RectTransform);
            yield return null;
            Utils.SetHoverPosition(itemListMiniWindow.transform as RectTransform);
        }

		public TextButtonListPanelScript ShowTextButtonListPanel(string title, IContainer<ITextSlabContent> contents, Func<ITextSlabContent, UnityActions> actionsGetter)
		{
			textButtonListPanel.Initialize(title, contents, actionsGetter);
			OpenPanel(textButtonListPanel);
			return textButtonListPanel;
		}

		public TutorialWindowScript ShowTutorial(string title, TutorialMessageInstance msg, Inventory rewards)
		{
			tutorialWindow.Initialize(title, msg, rewards);
			// Pauses time but does not close or replace the active panel, so the tutorial can sit
			// over whatever is already open.
			OpenPanel(tutorialWindow, true, false);
			return tutorialWindow;
		}

		public ContextHintsWindowScript ShowContextHintsWindow(string text, int priority)
		{
			contextHintsWindow.Initialize(text, priority);
			// Text and priority are passed on every call, but the window is opened only if it
			// isn't already open.
			if (!contextHintsWindow.IsOpen)
			{
				contextHintsWindow.Open();
			}
			return contextHintsWindow;
		}

		public void HideContextHintsWindow(string text)
		{
			contextHintsWindow.RemoveText(text);
		}

		public SaveLoadWindowScript OpenLoadWindow()
		{
			// Clicking an entry closes this window, then loads the game by that entry's file name.
			saveLoadWindow.Initialize(
				TextUtils.GetText("windows.saveload.loadtitle"),
				SaveGameSystem.GetAllMetadatas(),
				false, onClickAction: x =>
				{
					saveLoadWindow.Close();
					SaveGameSystem.LoadGame(x.fileName);
				});
			OpenPanel(saveLoadWindow, true);
			return saveLoadWindow;
		}

		public SettingsWindowScript OpenSettingsWindow()
		{
			OpenPanel(settingsWindow, true);
			return settingsWindow;
		}

		public SaveLoadWindowScript OpenSaveWindow()
		{
			// When saving is not allowed, it shows an error with the "error" sound, opens nothing
			// and returns null.
			if (!SystemsManager.Instance.SaveSystem.CanSave)
			{
				GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.cantsave"), "error");
				return null;
			}
			// Tack a new save on the front
			var saveMetadatas = SaveGameSystem.GetAllMetadatas().ToList();

			// The entry inserted at the front acts as the new-save slot. The callback below treats
			// any entry with an empty file name as a new save that still needs a name.
			var currMetadata = SaveGameSystem.GetCurrentMetadata("", "New Save");
			saveMetadatas.Insert(0, currMetadata);

			saveLoadWindow.Initialize(
				TextUtils.GetText("windows.saveload.savetitle"),
				saveMetadatas,
				true,
				saveMetadata =>
			{
				// Prompt for a name input, get save name
				if (string.IsNullOrEmpty(saveMetadata.fileName))
				{
					// Day number is floor(GameTime / CycleTimeInSeconds), e.g. 2500 seconds with a
					// 1000-second cycle gives 2. If the time manager or the systems manager is
					// missing, the value defaults to 0.
					var dayName = Mathf.FloorToInt((SystemsManager.Instance?.TimeManager?.GameTime).GetValueOrDefault() / GameConfig.CycleTimeInSeconds);
					// The name prompt is prefilled with a default built from the city name and
					// that day number.
					OpenStringInput(TextUtils.GetText("windows.saveload.savename.title"), TextUtils.GetText("windows.saveload.savename.text"), TextUtils.GetText("windows.saveload.savename.placeholder"),
						saveName =>
					{
						// An empty name cancels silently and leaves the save window open.
						if (string.IsNullOrEmpty(saveName))
						{
							return;
						}
						saveMetadata.name = saveName;
						saveMetadata.fileName = SaveGameSystem.GetFileNameFromSaveName(saveName);

						// If a file of that name already exists, the player must confirm.
						// Declining leaves the save window open and saves nothing.
						if (SaveGameSystem.CheckSaveExists(saveMetadata.fileName))
						{
							OpenYesNoWindow(TextUtils.GetText("windows.yesno.overwrite-save.title"), TextUtils.GetText("windows.yesno.overwrite-save.text"),
								null, cntnue =>
							{
								if (cntnue)
								{
									SystemsManager.Instance.SaveSystem.SaveGame(saveMetadata);
									saveLoadWindow.Close();
								}
							});
						}
						else
						{
							SystemsManager.Instance.SaveSystem.SaveGame(saveMetadata);
							saveLoadWindow.Close();
						}
					}).SetInputText(TextUtils.GetText("windows.saveload.default-name", GameUtils.CityName, dayName));
				}
				else
				{
					// An existing entry is overwritten only after confirmation, and its metadata
					// is updated before the save is written.
					OpenYesNoWindow(TextUtils.GetText("windows.yesno.overwrite-save.title"), TextUtils.GetText("windows.yesno.overwrite-save.text"),
						null, val =>
					{
						if (val)
						{
							SaveGameSystem.UpdateMetadata(saveMetadata);
							SystemsManager.Instance.SaveSystem.SaveGame(saveMetadata);
							saveLoadWindow.Close();
						}
					});
				}
			});
			OpenPanel(saveLoadWindow, true);
			return saveLoadWindow;
		}

		public DestinationSelectWindowScript OpenDestinationSelectWindow(List<MapGenParams> genOptions, int worldDifficulty)
		{
			destinationSelectWindow.Initialize(genOptions, worldDifficulty);
			// Key input goes to this window while it is open.
			SystemsManager.Instance.InputManager.InterceptKeys(destinationSelectWindow);

			// The handler is declared as null first so the lambda can refer to itself and
			// unsubscribe. Each open therefore adds one handler that releases the keys once and
			// then removes itself.
			Action releaseKeys = null;
			releaseKeys = () =>
			{
				SystemsManager.Instance.InputManager.ReleaseKeys(destinationSelectWindow);
				destinationSelectWindow.onClose -= releaseKeys;
			};
			destinationSelectWindow.onClose += releaseKeys;
			OpenPanel(destinationSelectWindow, true);
			return destinationSelectWindow;
		}

		public GameMenuWindowScript OpenGameMenu()
		{
			OpenPanel(gameMenuWindow, true);
			return gameMenuWindow;
		}


		public ResearchWindowScript ToggleResearchWindow()
		{
			TogglePanel(researchWindow, PauseInMenus);
			return researchWindow;
		}

		public GamepediaWindowScript ToggleGamepediaWindow()
		{
			// The analytics event is logged only when the toggle is about to open the window, not
			// when it closes it.
			if (!gamepediaWindow.IsOpen)
			{
				AnalyticsManager.LogGenericEvent("PlayerActions:Interaction:GamepediaOpened");
			}
			TogglePanel(gamepediaWindow, PauseInMenus);
			return gamepediaWindow;
		}

		public SkillsWindowScript ToggleSkillsWindow()
		{
			TogglePanel(skillsWindow, PauseInMenus);
			return skillsWindow;
		}

		public JournalWindowScript ToggleJournalWindow()
		{
			TogglePanel(journalWindow, PauseInMenus);
			return journalWindow;
		}

		public CraftingWindowScript ToggleCraftingWindow()
		{
			// Clears any categories, recipes and charges set by OpenCraftingWindowSpecific, so the
			// plain toggle shows the default contents. This runs even when the toggle ends up
			// closing the window.
			craftingWindow.SetContents(null, null, null, false);
			TogglePanel(craftingWindow, PauseInMenus);
			return craftingWindow;
		}

		public CraftingWindowScript OpenCraftingWindowSpecific(HashSet<CraftingCategoryType> categories, HashSet<CraftingType> recipes, IChargesManager charges, bool allowLocked)
		{
			craftingWindow.SetContents(categories, recipes, charges, allowLocked);
			// Uses OpenPanel rather than a toggle, so calling it while the window is open closes
			// the active panel and reopens with the new contents.
			OpenPanel(craftingWindow, PauseInMenus);
			return craftingWindow;
		}

		public CharacterPanelScript ToggleCharacterWindow()
		{
			ToggleInventoryTwoPanel(characterPanel, PauseInMenus);
			return characterPanel;
		}

		public HudStorageAreaScript ToggleConstructionInventory()
		{
			// Reinitialized with the construction inventory on every toggle. It opens without
			// pausing, whatever PauseInMenus says.
			usableInventoryWindow.Initialize(SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.ConstructionInventory);
			TogglePanel(usableInventoryWindow);
			return usableInventoryWindow;
		}

		public SelectedObjectPanelScript OpenSelectedObjectWindow(MapObject obj)
		{
			// The active panel is closed first. If the selected object yields no widgets, nothing
			// new is opened; otherwise it is shown alongside the player inventory.
			ClosePanel();
			this.selectedObjectPanel.Initialize(obj);
			if (selectedObjectPanel.HasWidgets)
			{
				ToggleInventoryTwoPanel(selectedObjectPanel);
			}
			return selectedObjectPanel;
		}

		public InteractionProgressWindowScript OpenInteractionProgressWindow(string text)
		{
			this.interactionProgressWindow.Initialize(text);
			// Opened directly, outside the active slot, so it does not close other panels.
			this.interactionProgressWindow.Open();
			return interactionProgressWindow;
		}



		/// <summary>
		/// Instantiates a window and copies the prefab's rect layout onto it.
		/// </summary>
		private T CreateWindow<T>(T prefab, Transform windowsParent) where T : Component
		{
			// Both the prefab and the instance must have a RectTransform, or these casts give
			// null. Offsets are copied last because their setters also change sizeDelta, so the
			// instance ends up with the prefab's offsets.
			var window = Utils.InstantiateChild<T>(prefab, windowsParent);
			var windowTransform = window.transform as RectTransform;
			var prefabTransform = prefab.transform as RectTransform;
			windowTransform.anchorMin = prefabTransform.anchorMin;
			windowTransform.anchorMax = prefabTransform.anchorMax;
			windowTransform.sizeDelta = prefabTransform.sizeDelta;
			windowTransform.offsetMin = prefabTransform.offsetMin;
			windowTransform.offsetMax = prefabTransform.offsetMax;
			return window;
		}

		/// <summary>
		/// When setActivePanel is true, the current active panel is closed before the new one
		/// replaces it. With pause set, the panel joins the pause set and Pause is called even if
		/// time is already paused.
		/// </summary>
		private void OpenPanel(PanelBaseScript panel, bool pause = false, bool setActivePanel=true)
		{
			if (setActivePanel)
			{
				ClosePanel();
				openPanel = panel;
			}
			panel.Open();

			if (pause)
			{
				pausingOpenPanels.Add(panel);
				SystemsManager.Instance.TimeManager.Pause();
			}
		}



        /// <summary>
        /// Casts slab data to ItemInstance, so these actions fit only item slabs. Left click
        /// transfers the item and right click tries to consume it.
        /// </summary>
        private UnityActions GetItemActions(IIconTextSlabData slabData)
        {
            return new UnityActions()
            {
                onClick = () => ItemClicked((ItemInstance)slabData),
                onRightClick = () => ItemRightClicked((ItemInstance)slabData)
            };
        }

        private void ItemClicked(ItemInstance item)
        {
            // Item transfer goes only to receivers offered by the selected-object panel; with
            // none, a click does nothing.
            var recievers = selectedObjectPanel.GetItemReceivers();
            var playerChar = PlayerCharacter.Instance;
            if (recievers.Count == 0)
            {
                return;
            }
            // Each receiver is asked for whatever is still missing, until the target is reached.
            // Only what was accepted leaves the inventory, e.g. target 10: the first receiver
            // takes 6 and the second is asked for 4; if it takes 0, only 6 are removed.
            var transferAmount = GameUtils.GetTransferAmount(item.Amount);
            var actualTransferAmount = 0;
            foreach (var reciever in recievers)
            {
                actualTransferAmount += reciever.TryRecieveItem(item.ItemType, transferAmount - actualTransferAmount);
                if (actualTransferAmount >= transferAmount)
                {
                    break;
                }
            }
            playerChar.Inventory.RemoveItem(item.ItemType, actualTransferAmount);
        }

        private void ItemRightClicked(ItemInstance item)
        {
            var playerChar = PlayerCharacter.Instance;
            // Only consumables marked for right-click use are used, through a new quickbar entry
            // built from the item's id.
            var consumableComponent = item.ItemType.TypeComponents.GetComponentOfType<ItemComponentConsumable>();
            if (consumableComponent != null &&
                consumableComponent.IsRightClick)
            {
                playerChar.Quickbar.UseQuickbar(new QuickbarEntry(new QuickbarEntry.State() { consumableItemId = consumableComponent.ItemType.Id }), playerChar);
            }
        }
	}
}
