/*
 * Owns the game's high-level systems for one scene and drives them once per frame. Awake registers
 * the single static instance, and InitializeSystems must then be called with the loaded GameState.
 * It builds each system from its slice of that state in dependency order and then sets
 * initialized. Until then Update does nothing. Afterwards each frame handles Escape, debug and
 * screenshot hotkeys around SimulateSystems, which steps TimeManager first and then every other
 * system with that frame's times. Game over, win and ironman quit flows pause time or postpone
 * quitting, and input modes are swapped through SetActiveInputMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Contains all the high level systems and propagates the update tick to them
/// (it also contains core references to lower level things, like map)
/// </summary>

namespace RalsaNo {
  public class SystemsManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake or InitializeSystems and cleared in OnDestroy only by the instance it points
    /// at, so code running before Awake or after teardown sees null; TimeManager's static
    /// properties use that null to fall back to Unity's own timers.
    /// </summary>
    public static SystemsManager Instance => _instance;

    public static MapCreationData createData;
    public bool isGameOver;
    /// <summary>
    /// Guards InitializeSystems against a second run and keeps Update idle until every system has
    /// been built.
    /// </summary>
    private bool initialized = false;
    private static SystemsManager _instance;

    public RalsaNo.State.GameState GameState { get; protected set; }
    public PubsubManager PubsubManager => pubsubManager;
    public InputManager InputManager => inputManager;
    public SaveGameSystem SaveSystem => saveSystem;
    public Infrastructure.ObjectIdsManager ObjectIdsManager => objectIdsManager;
    public Infrastructure.ObjectIdsManager UnitIdsManager => unitIdsManager;
    public TimeManager TimeManager => timeManager;
    public ModifiersManager ModifiersManager { get; protected set; }
    public DifficultyManager DifficultyManager { get; protected set; }
    public StatusEffectsSystem StatusEffectsSystem { get; protected set; }
    public EconomyManager EconomyManager => economyManager;
    public MapManager MapManager => mapManager;
    public BuildManager BuildManager => buildManager;
    public CameraScript CameraScript => cameraScript;
    public SelectionManager SelectionManager { get; private set; }
    public ActiveAbilitiesManager ActiveAbilitiesManager { get; private set; }
    public GlobalStorageSystem GlobalStorageSystem => globalStorageSystem;
    public TotalInventorySystem TotalInventory => totalInventory;
    public EconomyBalanceSystem EconomyBalanceSystem { get; private set; }
    public ResearchManager ResearchManager { get; private set; }
    public CraftingManager CraftingManager { get; private set; }
    public CitySizeManager CitySizeManager { get; private set; }
    public AttackEffectsManager AttackEffectsManager { get; private set; }
    public ScoreManager ScoreManager { get; private set; }
    public PanelManagerScript PanelManager { get; private set; }
    public MessageSystem MessageSystem { get; private set; }
    public CursorManager CursorManager { get; private set; }
    public PlayerMissionSystem PlayerMissionsSystem { get; private set; }
    public InputModeSystem ActiveInputMode => activeInputMode;
    public HudScript Hud => hudScript;
    public LoadingScreenScript LoadingScreen => loadingPanel.GetComponent<LoadingScreenScript>();
    /// <summary>
    /// Captured at the start of each Update, before SimulateSystems can switch input mode, so later
    /// code in the frame can tell whether the default mode was active when the frame began.
    /// </summary>
    public bool WasDefaultInputAtStart { get; protected set; }
    public bool WasPlayerDisabled { get; set; }
    public bool WasCartPicked { get; set; }
    /// <summary>
    /// Set when Cancel is pressed; HandleEscNextFrame opens the game menu one frame later only if
    /// nothing has cleared it by then, so a Cancel that went to an open panel does not also open
    /// the menu.
    /// </summary>
    public bool EscClickedAndNotHandled { get; set; }

    public bool pauseTransport = false;
    public string startConfig = "";
    public int currentLaunchSeed = 0;

    /// <summary>
    /// Handed to MapManager during InitializeSystems.
    /// </summary>
    [SerializeField] private Camera[] visionCameras = new Camera[0];
    /// <summary>
    /// Entries switched by ToggleUI: GameObjects are activated or deactivated, Behaviours enabled
    /// or disabled, and any other object type is skipped.
    /// </summary>
    [SerializeField] private UnityEngine.Object[] uiObjects = new UnityEngine.Object[0];

    [SerializeField] private CameraScript cameraScript;
    [SerializeField] private HudScript hudScript;

    [SerializeField] private Transform windowsParent;
    [SerializeField] private Transform messagesParent;
    [SerializeField] private GameObject loadingPanel;

    [SerializeField] public GameObject gameoverPanel;
    [SerializeField] public GameObject winPanel;
    [SerializeField] public GameObject winTextPanel;
    [SerializeField] public ScorePanelScript scorePanel;

    [SerializeField] public GameObject savingMessagePanel;
    [SerializeField] public Button gameoverButton;

    [SerializeField] public Button winButton;

    [SerializeField] public MinimapCameraScript minimapCameraScript;

    private PubsubManager pubsubManager;
    private InputManager inputManager;

    private TimeManager timeManager;

    private EconomyManager economyManager;

    private Infrastructure.ObjectIdsManager objectIdsManager;
    private Infrastructure.ObjectIdsManager unitIdsManager;
    private MapManager mapManager;
    private InputModeSystem activeInputMode;
    /// <summary>
    /// Created once in InitializeSystems; SetActiveInputMode activates it with no resume callback
    /// and gives every other mode ResumeDefaultInputMode so that mode can hand control back.
    /// </summary>
    private InputModeSystem defaultInputMode;
    /// <summary>
    /// Last value passed to ToggleUI(bool); the parameterless overload flips it.
    /// </summary>
    protected bool uiEnabled = true;

    private SaveGameSystem saveSystem;
    public ScriptPlayManager scriptPlayer;
    private PlayerCharacter playerCharacter;

    public GlobalStorageSystem globalStorageSystem;
    private TotalInventorySystem totalInventory;
    public WarningsSystem warningsSystem;

    private BuildManager buildManager;

    /// <summary>
    /// Set by the ironman save callback in WantsToQuit so the repeated quit request goes through
    /// instead of saving again.
    /// </summary>
    private bool savedBeforeQuit;

    public DebugTools debugTools = new DebugTools();

    #region Initialization
  
    void Awake() {
      // A second SystemsManager logs, destroys its own GameObject and returns before touching
      // frame rate, mouse settings or the instance field, so only one live instance exists.
      if (_instance != null && _instance != this) {
        Debug.LogException(new LoggedException("Duplicate SystemsManager"));
        Destroy(gameObject);
        return;
      }
      
      Application.targetFrameRate = 144;
      SettingsWindowScript.SetMouseConfinement();
      Debug.Log($"Start aa: {QualitySettings.antiAliasing}");

      _instance = this;
    }

    /// <summary>
    /// Builds all systems from gameState, and the order matters because later constructors take
    /// earlier objects: ModifiersManager feeds DifficultyManager and StatusEffectsSystem,
    /// TimeManager feeds EconomyManager, the city map must exist before PlayerCharacter,
    /// PanelManager before SelectionManager, SelectionManager before the default input mode, and
    /// EconomyBalanceSystem before TotalInventorySystem.
    /// </summary>
    public void InitializeSystems(GameState gameState, Action createMap) {
      if (initialized) {
        Debug.LogException(new LoggedException("Trying to intialize systems manager twice"));
        return;
      }

      // Repeats the Awake check so a duplicate that reaches this point is destroyed instead of
      // overwriting the registered instance.
      if (_instance != null && _instance != this) {
        Debug.LogException(new LoggedException("Duplicate SystemsManager"));
        Destroy(gameObject);
        return;
      }

      _instance = this;
      
      GameState = gameState;
      pubsubManager = PubsubManager.Instance;
      inputManager = RalsaNo.InputManager.CreateInstance();
      objectIdsManager = new Infrastructure.ObjectIdsManager(gameState.objectIdsManagerState);
      unitIdsManager = new Infrastructure.ObjectIdsManager(gameState.unitIdsManagerState);

      ModifiersManager = new ModifiersManager(gameState.modifiersManagerState);
      DifficultyManager = new DifficultyManager(gameState.difficultyManagerState, ModifiersManager);
      timeManager = new TimeManager(gameState.timeManagerState);
      economyManager = new EconomyManager(timeManager);
      // Also published through ResearchManager.Instance before CraftingManager and the later
      // systems are constructed.
      ResearchManager = ResearchManager.Instance = new ResearchManager(gameState.researchManagerState, this);
      CraftingManager = new CraftingManager(gameState.craftingManagerState, this);
      ScoreManager = new ScoreManager(gameState.scoreManagerState);
      globalStorageSystem = new GlobalStorageSystem(gameState.globalStorageSystemState);
      MessageSystem = new MessageSystem(messagesParent);
      PlayerMissionsSystem = new PlayerMissionSystem(gameState.tutorialState, this);
      StatusEffectsSystem = new StatusEffectsSystem(gameState.statusEffectsState, ModifiersManager);

      MapInstance.SystemReferences refs = GetMapSystemReferences();
      mapManager = new MapManager(gameState.mapManagerState, refs, visionCameras);

      // add city map if it wasn't set automatically
      if (mapManager.CityMap == null) {
        // Called only when MapManager produced no city map from the saved state, and before
        // PlayerCharacter, which is given mapManager.CityMap.
        createMap();
      }

      cameraScript.Initialize(inputManager, pubsubManager);
      minimapCameraScript.Initialize();
      saveSystem = new SaveGameSystem(gameState, inputManager);
      ActiveAbilitiesManager = new ActiveAbilitiesManager(gameState.activeAbilitiesManagerState);
      playerCharacter = new PlayerCharacter(gameState.playerCharacterState, inputManager, mapManager.CityMap);
      RalsaNo.PubsubManager.Instance.DispatchPlayerCharacterSet(playerCharacter);
      // Lets ResearchManager finish its setup once the map and player exist, before difficulty is
      // activated.
      InitAfterCaching();
      DifficultyManager.ActivateDifficultyPostInitialization();
      // The panel manager lives on a new child GameObject, so Unity destroys it together with this
      // manager.
      PanelManager = new GameObject("PanelManager").AddComponent<PanelManagerScript>();
      PanelManager.transform.SetParent(transform);
      PanelManager.Initialize(playerCharacter, windowsParent);
      SelectionManager = new SelectionManager(PanelManager);
      CursorManager = new CursorManager();
      buildManager = new BuildManager(gameState.buildManagerState, inputManager, mapManager);

      defaultInputMode = new DefaultInputMode(inputManager, SelectionManager);
      // activeInputMode is still null here, so the default mode is activated without the warning
      // ResumeDefaultInputMode logs when the default is already active.
      ResumeDefaultInputMode();
      
      EconomyBalanceSystem = new EconomyBalanceSystem(mapManager);
      totalInventory = new TotalInventorySystem(globalStorageSystem, EconomyBalanceSystem, mapManager, pubsubManager);

      CitySizeManager = new CitySizeManager();

      AttackEffectsManager = new AttackEffectsManager();
      warningsSystem = new WarningsSystem(this);
      
      // The HUD receives this manager only after every system field has been assigned, and
      // initialized is raised only after that.
      hudScript.Initialize(this);

      initialized = true;
      Debug.Log("Systems Initialized");
      WasPlayerDisabled = false;
      WasCartPicked = false;
    }

    #endregion
  
    #region Update Systems

    void Update() {
      if (!initialized) {
        return;
      }
      
      // SetGameOver and SetGameWon set isGameOver, which freezes all simulation and hotkeys from
      // the next frame on.
      if (isGameOver) return;

      if (LoadingScreen.IsLoading) return;

      // Escape is only recorded here. The panel check further down clears the flag in the same
      // frame when a panel is open, so one press either goes to the panel or opens the game menu
      // next frame, never both.
      if (inputManager.IsKeyDown(KeyId.Cancel, true)) {
        EscClickedAndNotHandled = true;
        StartCoroutine(HandleEscNextFrame());
      }

      WasDefaultInputAtStart = ActiveInputMode is DefaultInputMode;

      SimulateSystems();

      // With debug tools off, the Pause key can only unpause here; it never pauses.
      if (!DebugSettings.Instance.enableDebugTools && inputManager.IsKeyDown(KeyId.Pause, true)) {
        timeManager.Unpause();
      }

      // Ctrl with tilde or backquote flips the debug tools flag, opens or closes the debug window
      // when one exists, and reports the new state on screen.
      if (Input.GetKey(KeyCode.LeftControl) && (Input.GetKeyDown(KeyCode.Tilde) || Input.GetKeyDown(KeyCode.BackQuote))) {
        DebugSettings.Instance.enableDebugTools = !DebugSettings.Instance.enableDebugTools;

        if (DebugSettings.Instance.enableDebugTools) {
          DebugToolsWindowScript.Instance?.Open();
            
        } else {
          DebugToolsWindowScript.Instance?.Close();
        }
        this.MessageSystem.ShowMessage("Debug Tools Enabled: " + DebugSettings.Instance.enableDebugTools, Color.yellow);
        Debug.Log("Toggled debug tools");
      }

      if (DebugSettings.Instance.enableDebugTools) {
        debugTools.SimulateDebugTools();
      }

      // With a panel open, Cancel closes it if the panel allows. In either case Escape is marked
      // handled, so HandleEscNextFrame will not open the game menu.
      if (inputManager.IsKeyDown(KeyId.Cancel, true) && PanelManager.IsPanelOpen) {
        if (PanelManager.CurrentOpenPanel.CanClose) {
          PanelManager.ClosePanel();
        } 
        EscClickedAndNotHandled = false;
      }

      // Ctrl+F12 writes a 3840x2160 JPEG rendered without UI; Ctrl+F11 below captures the screen
      // as shown, UI included, as a PNG.
      if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F12)) {
        TakeScreenshotNoUi();
      }

      if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F11)) {
        Debug.Log($"Capturing screen");
        string filename = GetNextFreeFile("Screenshot-Ui", "png");
        ScreenCapture.CaptureScreenshot(filename);
        Debug.Log($"Took screenshot to: {filename}");
      }
    }

    private void OnApplicationFocus(bool focusStatus) {
      SettingsWindowScript.SetMouseConfinement();
    }

    private void OnDestroy() {
      // Only the registered instance clears the static field, so destroying a rejected duplicate
      // leaves the live instance reachable.
      if (_instance == this) {
        _instance = null;
      }

      InputManager.ClearInstance();
    }

    protected IEnumerator HandleEscNextFrame() {
      // Waiting one frame gives the rest of the current Update a chance to mark Escape handled
      // before the game menu opens.
      yield return null;

      if (EscClickedAndNotHandled) {
        PanelManager.OpenGameMenu();
      }
    }
    #endregion
    
    #region Change Systems

    // gets the reference for the system manager in the specified map instance
    public MapInstance.SystemReferences GetMapSystemReferences() {
      return new MapInstance.SystemReferences(this);
    }

    #endregion

    #region UI
    public void ToggleUI() {
      ToggleUI(!uiEnabled);
    }

    /// <summary>
    /// Applies val to each entry of uiObjects and remembers it in uiEnabled.
    /// </summary>
    public void ToggleUI(bool val) {
      foreach(UnityEngine.Object obj in uiObjects) {
        GameObject go = obj as GameObject;
        if(go!= null) {
          go.SetActive(val);
          continue;
        }

        Behaviour comp = obj as Behaviour;
        if(comp!= null) {
          comp.enabled = val;
        }
      }

      uiEnabled = val;
    }

    public void SetGameOver() {
      AnalyticsManager.LogGenericEvent("Milestone:GameOver");
      // In ironman mode the ironman save is deleted when the run is lost. Setting isGameOver then
      // stops Update, and time is paused while the game-over panel and score are shown.
      if (GameUtils.IsIronmanMode) {
        saveSystem.DeleteIronman();
      }

      isGameOver = true;
      gameoverPanel.SetActive(true);
      gameoverButton.SetOnClick(GameMenuWindowScript.BackToTitleScreenNoSave);
      timeManager.Pause();
      ShowScore();
    }
    
    public void SetGameWon() {
      AnalyticsManager.LogGenericEvent("Milestone:GameWon");
      ScoreManager.Instance.GameWon();

      if (GameUtils.IsIronmanMode) {
        saveSystem.DeleteIronman();
      }

      isGameOver = true;
      winPanel.SetActive(true);

      // The win button works in two steps: the first click hides the win text, shows the score and
      // rebinds the button, so the second click returns to the title screen without saving.
      winButton.SetOnClick(() => {
        winButton.SetOnClick(GameMenuWindowScript.BackToTitleScreenNoSave);
        winTextPanel.SetActive(false);
        ShowScore();
      });

      timeManager.Pause();
    }

    #endregion

    public void ResumeDefaultInputMode() {
      // Logs when the default mode is already active, but still re-activates it through
      // SetActiveInputMode.
      if (activeInputMode == defaultInputMode) {
        Debug.LogException(new LoggedException("This shouldn't be called when default input mode is the active one"));
      }

      SetActiveInputMode(defaultInputMode);
    }
    
    public void SetActiveInputMode(InputModeSystem inputMode) {
      // The outgoing mode is deactivated only if it still reports being active, so a mode that is
      // no longer active is not deactivated again.
      if (activeInputMode != null && activeInputMode.IsActive) {
        activeInputMode.DeactivateMode();
      }

      activeInputMode = inputMode;
      // Non-default modes receive ResumeDefaultInputMode as their exit callback; the default mode
      // receives null because there is nothing to return to.
      inputMode.ActivateMode(inputMode == defaultInputMode ? null : ResumeDefaultInputMode);
    }

    public bool WantsToQuit() {
      // In ironman mode with saving possible, the first call starts an ironman save and returns
      // false to refuse the quit. The save callback sets savedBeforeQuit and calls
      // Application.Quit again, and that second call returns true. Outside ironman mode, or once
      // saved, it returns true at once.
      if (!savedBeforeQuit && GameUtils.IsIronmanMode && saveSystem.CanSave) {
        saveSystem.IronmanSave(() => {
          savedBeforeQuit = true;
          Application.Quit();
        });
        return false;
      }
      return true;
    }

    public static void RestartWithDataset(IEnumerable<string> dataPaths) {
      // Resets GameConfig to the given data paths before reloading GameScene, so the scene starts
      // over on the new data.
      GameConfig.ResetConfig(dataPaths);
      SceneManager.LoadScene("GameScene");
    }

    private void ShowScore() {
      scorePanel.Initialize(MapManager.CityMap, ScoreManager);
      scorePanel.gameObject.SetActive(true);
    }

    private void InitAfterCaching() {
      ResearchManager.InitAfterCaching();
    }

    private void SimulateSystems() {
      // Time and input are stepped first so every system below reads this frame's step and key
      // states. frameTime is the capped, scaled step and is 0 while paused, whereas
      // unscaledFrameTime keeps running, which is why MessageSystem, given only the unscaled time,
      // keeps timing messages during a pause.
      timeManager.Simulate();
      inputManager.Simulate();

      float frameTime = timeManager.simulationFrameTime;
      float unscaledFrameTime = timeManager.unscaledFrameTime;

      // we only want to count actual game time
      if (!PanelManager.IsGameMenuOpen) {
        QuitFeedbackPopup.IncreaseTimeInGame(unscaledFrameTime);
      }
      
      AnalyticsManager.OnGameUpdate(frameTime, unscaledFrameTime);

      // Simulate Game State Systems
      economyManager.Simulate(frameTime);
      mapManager.Simulate(frameTime, unscaledFrameTime);
      globalStorageSystem.Simulate(frameTime);
      EconomyBalanceSystem.Simulate(frameTime, unscaledFrameTime);
      StatusEffectsSystem.Simulate(frameTime, unscaledFrameTime);
      ActiveAbilitiesManager.Simulate(frameTime, unscaledFrameTime);

      // Simulate objects
      playerCharacter.Simulate(frameTime, unscaledFrameTime);

      // Simulate camera
      cameraScript.Simulate(frameTime, unscaledFrameTime);

      // Simulate ui
      MessageSystem.Simulate(unscaledFrameTime);

      // Run current input mode
      activeInputMode.Simulate(frameTime, unscaledFrameTime);
    
      // Time-passed listeners are notified only after the active input mode ran for this frame;
      // inventory totals, warnings, saving, HUD and audio follow in the same frame.
      PubsubManager.DispatchTimePassed(frameTime, unscaledFrameTime);

      totalInventory.Simulate(frameTime);

      CitySizeManager.Simulate(frameTime, unscaledFrameTime);

      AttackEffectsManager.Simulate(frameTime, unscaledFrameTime);
      scriptPlayer?.Simulate(frameTime, unscaledFrameTime);

      PlayerMissionsSystem.Simulate(frameTime, unscaledFrameTime);

      warningsSystem.Simulate(frameTime, unscaledFrameTime);
      saveSystem.Simulate(frameTime, unscaledFrameTime);
      Hud.Simulate(frameTime, unscaledFrameTime);
      AudioManager.Instance.Simulate(frameTime, unscaledFrameTime);
    }

    private void TakeScreenshotNoUi() {
      byte[] screenshot = GameUtils.TakeScreenshotNoUi(3840, 2160);

      string filename = GetNextFreeFile("Screenshot", "jpg");
      System.IO.File.WriteAllBytes(filename, screenshot);
      Debug.Log($"Took screenshot to: {filename}");
    }

    private void TakeScreenshotWithUi() {
      string filename = GetNextFreeFile("Screenshot-Ui", "png");
      ScreenCapture.CaptureScreenshot(filename);
      Debug.Log($"Took screenshot to: {filename}");
    }

    /// <summary>
    /// Returns the first unused numbered name, for example Screenshots/Screenshot3.jpg when 1 and 2
    /// exist; it probes every index up from 1 on each call.
    /// </summary>
    private string GetNextFreeFile(string prefix, string extension) {
      // The path is relative, so the Screenshots folder is created under the process working
      // directory.
      if (!Directory.Exists("Screenshots")) {
        Directory.CreateDirectory("Screenshots");
      }

      // Probing is linear: with n numbered files already present, a call makes n+1 existence
      // checks.
      int i = 1;
      while (File.Exists(Path.Combine("Screenshots", $"{prefix}{i}.{extension}"))) {
        i++;
      }
      return Path.Combine("Screenshots", $"{prefix}{i}.{extension}");
    }
  }
}
