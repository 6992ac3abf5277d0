/*
 * Drives the game's start-up, save/load and meta flows end to end: it loads scenes, runs frames
 * through the engine harness, and then checks the active scene, the SystemsManager, the save files
 * and PlayerPrefs. A module initializer points the data folder at a new temp directory before any
 * test reads Application.persistentDataPath. The test class constructor then clears .game files,
 * PlayerPrefs and key bindings, so each test starts from nothing. Helpers find components in the
 * scene, reach serialized children by name, and pump frames until a new SystemsManager has a city
 * map. Tests combine these helpers with the statically imported Click, PressKeys and RunFrames to
 * act as a player would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static RalsaNo.Tests.GameSceneRun;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Saves and PlayerPrefs of the test run go to a fresh temporary folder (read by
    /// Application.persistentDataPath on first use), never to the player's own folder.
    /// </summary>
    internal static class TestDataFolder
    {
        /// <summary>
        /// The attribute makes the runtime call Use once, before any other code in the assembly
        /// runs, so the variable is set before the first read of the data path.
        /// </summary>
        [ModuleInitializer]
        internal static void Use()
        {
            // A variable that is already set is kept, so a run can choose its own folder. A new
            // folder name is made only when the variable is missing or empty.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RALSANO_DATA_PATH")))
            {
                // The "N" format gives 32 hex digits with no dashes, so each run gets a folder
                // such as RalsaNo.Tests- followed by 32 hex digits under the temp path.
                Environment.SetEnvironmentVariable("RALSANO_DATA_PATH", Path.Combine(Path.GetTempPath(), "RalsaNo.Tests-" + Guid.NewGuid().ToString("N")));
            }
        }
    }

    /// <summary>
    /// Start-up, persistence and meta jobs: boot, title menu, new game from
    /// the menu or from GameScene, the simulation clock, quick/window/auto/ironman saves,
    /// key rebinding, the game menu and quitting, analytics.
    /// </summary>
    public class StartAndPersistenceJobsTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this cleanup runs before each one.
        /// </summary>
        public StartAndPersistenceJobsTests()
        {
            // Every test starts with no saves and no stored settings.
            foreach (var file in Directory.GetFiles(Application.persistentDataPath, "*.game"))
            {
                // Only *.game files are removed; any other file in the data folder stays.
                File.Delete(file);
            }
            PlayerPrefs.DeleteAll();
            // Bindings are reset after PlayerPrefs are cleared, so a rebinding from an earlier
            // test, such as QuickSave on F6, doesn't carry into the next one.
            KeyBindingUtils.ResetKeys();
        }

        /// <summary>
        /// Save file names are resolved against the same data folder the game writes to.
        /// </summary>
        private static string SavePath(string fileName) => Path.Combine(Application.persistentDataPath, fileName);

        /// <summary>
        /// Returns the first matching component in the order of Engine.SceneGameObjects, or null
        /// when no object has one.
        /// </summary>
        private static T Find<T>() where T : Component =>
            Engine.SceneGameObjects.Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>The serialized child the scene data gave a script, found by its field name.</summary>
        private static T Child<T>(Component owner, string fieldName) where T : Component =>
            owner.transform.Find(fieldName).GetComponent<T>();

        /// <summary>Runs frames until a new SystemsManager (not <paramref name="previous"/>) has a city map.</summary>
        private static SystemsManager RunUntilGameStarted(SystemsManager previous = null)
        {
            // Runs at most 30 frames and stops early once an instance exists that isn't previous
            // and has a city map. When previous is null, any instance with a map ends the loop.
            for (int i = 0; i < 30 && (SystemsManager.Instance == null || SystemsManager.Instance == previous || SystemsManager.Instance.MapManager?.CityMap == null); i++)
            {
                Engine.Frame();
            }
            // With previous null, this fails only when no instance appeared at all.
            Assert.NotSame(previous, SystemsManager.Instance);
            Assert.NotNull(SystemsManager.Instance.MapManager.CityMap);
            // Set near the end of InitializeSystems.
            Assert.NotNull(SystemsManager.Instance.ActiveInputMode);
            return SystemsManager.Instance;
        }

        private static MapObject CommandCenter(SystemsManager systems)
        {
            var type = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
            // FirstOrDefault gives null when the map holds no command center, and the callers
            // check for that with NotNull.
            return systems.MapManager.CityMap.ObjectsManager.GetObjectsOfType(type).FirstOrDefault();
        }

        /// <summary>Starts a game from the title scene with the given new-game settings, as the new-game window does.</summary>
        private static SystemsManager StartFromMenu(NewGameWindowScript.NewGameSettingsData settings)
        {
            GameSceneRun.Load("TitleScene");
            // One frame runs the title scene before a game is started from it.
            Engine.Frame();
            // The settings go into the static field before StartNewGame is called, which is the
            // order the new-game window uses.
            NewGameWindowScript.CurrentNewGameData = settings;
            GameStarterScript.StartNewGame();
            return RunUntilGameStarted();
        }

        // ------------------------------------------------------------------ A. start-up

        [Fact]
        public void BootInitializesAnalyticsAndGoesToTitle()
        {
            GameSceneRun.Load("LaunchScene");
            Engine.Frame();

            // A single frame of LaunchScene is enough to reach the title scene.
            Assert.Equal("TitleScene", Engine.ActiveSceneName);
            Assert.NotNull(GoogleAnalyticsV4.getInstance());
            Assert.NotNull(AnalyticsManager.buildAmounts);
            Assert.NotNull(Find<TitleScreenMenuScript>());
        }

        [Fact]
        public void TitleMenuBuildsItsWindowsStoresTheBuildAndQuits()
        {
            GameSceneRun.Load("TitleScene");
            Engine.Frame();
            var menu = Find<TitleScreenMenuScript>();

            // Opening the title stores the current build number under "_LAST_BUILD_".
            Assert.Equal(GameConfig.VersionBuildNumber, PlayerPrefs.GetInt("_LAST_BUILD_"));
            Assert.False(Find<NewGameWindowScript>().IsOpen);
            Assert.False(Find<SaveLoadWindowScript>().IsOpen);
            Assert.False(Find<SettingsWindowScript>().IsOpen);

            Click(Child<TextButtonSlabScript>(menu, "loadButton"));
            Assert.True(Find<SaveLoadWindowScript>().IsOpen);

            // The quit shows up as Engine.QuitRequested, which the test reads afterwards.
            Click(Child<TextButtonSlabScript>(menu, "quitButton"));
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void NewGameFromMenuStartsGameWithChosenNameRelaxedModeAndNoTutorials()
        {
            GameSceneRun.Load("TitleScene");
            Engine.Frame();
            var menu = Find<TitleScreenMenuScript>();

            Click(Child<TextButtonSlabScript>(menu, "newGameButton"));
            var newGameWindow = Find<NewGameWindowScript>();
            Assert.True(newGameWindow.IsOpen);
            // The score multiplier shown follows the choices: ironman "hard" raises it, relaxed
            // time lowers it.
            var scoreText = Child<TextMeshProUGUI>(newGameWindow, "scoreText");
            // A frame lets the score text fill in before it is kept as the normal baseline.
            Engine.Frame();
            string normalScore = scoreText.text;
            ChooseDifficulty(newGameWindow, "ironman", "hard");
            Assert.True(ShownMultiplier(scoreText.text) > ShownMultiplier(normalScore));
            ChooseDifficulty(newGameWindow, "ironman", "normal");
            // Going back to "normal" restores the exact text, so the multiplier depends only on
            // the choices made now.
            Assert.Equal(normalScore, scoreText.text);
            Click(Child<WidgetToggleScript>(newGameWindow, "relaxedModeToggle").toggle);
            // The frame after the click lets the score text update before it is parsed.
            Engine.Frame();
            float relaxedMultiplier = ShownMultiplier(scoreText.text);
            Assert.True(relaxedMultiplier < ShownMultiplier(normalScore));
            // A click on the tutorial toggle unticks it and logs no error.
            var errors = new List<string>();
            // Only errors and exceptions are collected; warnings and plain logs are ignored.
            Application.LogCallback onLog = (text, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    errors.Add(text);
                }
            };
            Application.logMessageReceived += onLog;
            try
            {
                Click(Child<WidgetToggleScript>(newGameWindow, "tutorialToggle").toggle);
            }
            finally
            {
                // Unsubscribing in finally stops the handler from collecting logs from later code,
                // even when the click throws.
                Application.logMessageReceived -= onLog;
            }
            Assert.Empty(errors);
            Click(Child<TextButtonSlabScript>(newGameWindow, "startButton"));

            var nameInput = Find<StringInputWindowScript>();
            // It suggests a name from the city name pool.
            Assert.Contains("\"" + Child<TMP_InputField>(nameInput, "input").text + "\"", Resources.Load<TextAsset>("Data/NamePools").text);
            Child<TMP_InputField>(nameInput, "input").text = "Testburg";
            // onClick is invoked directly on the Done button instead of going through Click.
            Child<Button>(nameInput, "doneButton").onClick.Invoke();

            var systems = RunUntilGameStarted();
            Assert.Equal("GameScene", Engine.ActiveSceneName);
            Assert.Equal("Testburg", systems.GameState.cityName);
            // Relaxed mode is checked as increasingDifficulty being false, and the unticked
            // tutorial toggle as tutorialsDisabled being true.
            Assert.False(systems.GameState.increasingDifficulty);
            Assert.True(systems.GameState.tutorialsDisabled);
            // The third argument compares to 3 decimal places, because the expected value was
            // parsed from shown text such as "75%".
            Assert.Equal(relaxedMultiplier, systems.DifficultyManager.Multiplier, 3);
            Assert.NotNull(CommandCenter(systems));
        }

        /// <summary>Opens a difficulty setting's dropdown in the New Game window and clicks the option, then lets a frame pass.</summary>
        private static void ChooseDifficulty(NewGameWindowScript window, string settingId, string option)
        {
            // Reads the private difficultySelections field by reflection. If the field is renamed,
            // GetField returns null and GetValue then throws. A missing settingId throws
            // KeyNotFoundException.
            var setting = ((Dictionary<string, SettingsDropdownScript>)typeof(NewGameWindowScript)
                .GetField("difficultySelections", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window))[settingId];
            // The dropdown's button sits at this nested path under the setting.
            Click(setting.transform.Find("dropDown/dropDown/button").GetComponent<Button>());
            string label = TextUtils.GetText("difficulty.settings." + settingId + ".options." + option);
            // Single needs exactly one option whose label equals the localized text, so no match
            // or a duplicate label throws.
            Click(Shown<TextSelectWindowScript>().GetComponentsInChildren<TextButtonSlabScript>().Single(x => x.transform.Find("text").GetComponent<TextMeshProUGUI>().text == label));
            Engine.Frame();
        }

        /// <summary>The multiplier in a score text such as "Score multiplier: 75%".</summary>
        private static float ShownMultiplier(string scoreText) =>
            float.Parse(scoreText.Substring(scoreText.LastIndexOf(' ') + 1).TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture) / 100f;

        [Fact]
        public void GameSceneStartsWithCommandCenterHoldingStartingItems()
        {
            var systems = GameSceneRun.StartGameScene();

            var commandCenter = CommandCenter(systems);
            Assert.NotNull(commandCenter);
            // First throws when the command center has no storage component.
            var storage = commandCenter.GetComponentsOfType<MapObjectComponentStorage>().First();
            var startConfig = new NewGameStarter.GameStartConfig(GameConfig.Config.GetChild("config.gamestart"));
            var startingItems = GameUtils.ParseInventory(startConfig.startingItems);
            // Checks that the list isn't empty, so the next check compares at least one item type.
            Assert.True(startingItems.TypesCount > 0);
            // Global items (workers) go to global storage, which HasCosts counts too.
            Assert.True(GameUtils.HasCosts(storage.OutputInventory, startingItems));
        }

        [Fact]
        public void SimulationAdvancesTimeAndThreatStopsWhenPausedAndRaisesWorldDifficulty()
        {
            var systems = GameSceneRun.StartGameScene();
            var time = systems.TimeManager;
            float gameTime = time.GameTime;
            float threatTime = time.ThreatTime;

            // Sixty frames at the harness's default frame step.
            Engine.Run(60);
            Assert.True(time.GameTime > gameTime);
            Assert.True(time.ThreatTime > threatTime);

            time.Pause();
            gameTime = time.GameTime;
            Engine.Run(10);
            Assert.True(time.IsPaused);
            // While paused, game time must stay exactly the same, not just nearly.
            Assert.Equal(gameTime, time.GameTime);

            time.Unpause();
            Engine.Run(10);
            Assert.True(time.GameTime > gameTime);

            // Let the world-difficulty timer run out: 10 s of game time a frame.
            int difficulty = systems.MapManager.WorldDifficulty;
            // Reads how many cycles the current world difficulty lasts from the difficulty range
            // table.
            float cycles = new RangeDefintions<float>(GameConfig.Config.GetChild("difficulty.cycles-per-world-difficulty")).GetValue(difficulty);
            float step = Engine.FrameStep;
            try
            {
                // With timeScale 100 and a 0.1 s frame step, each frame moves game time 10 s. For
                // example, 3 cycles of 60 s need ceil(180 / 10) + 2 = 20 frames; the +2 gives
                // slack for a timer that fires a frame late.
                Time.timeScale = 100f;
                Engine.FrameStep = 0.1f;
                Engine.Run(Mathf.CeilToInt(cycles * GameConfig.CycleTimeInSeconds / 10f) + 2);
            }
            finally
            {
                // The old step and time scale are restored in finally, because they are static and
                // later tests would otherwise run fast.
                Engine.FrameStep = step;
                Time.timeScale = 1f;
            }
            Assert.Equal(difficulty + 1, systems.MapManager.WorldDifficulty);
        }

        // ------------------------------------------------------------------ B. persistence

        [Fact]
        public void QuickSaveAndQuickLoadRestoreTheSavedGame()
        {
            var systems = GameSceneRun.StartGameScene();
            Engine.Run(30);

            // F5 is the default QuickSave key and writes "Savegame_Quick1.game".
            PressKeys(KeyCode.F5);
            // The time is read right after the save; the load is then checked against it with a
            // 0.1 s margin.
            float savedTime = systems.TimeManager.GameTime;
            Assert.True(File.Exists(SavePath("Savegame_Quick1.game")));

            Engine.Run(60);
            PressKeys(KeyCode.F9);
            // Passing the old instance makes the wait go on until the loaded game has replaced it.
            var loaded = RunUntilGameStarted(systems);

            // The old SystemsManager can still be read, so its city name serves as the expected
            // value.
            Assert.Equal(systems.GameState.cityName, loaded.GameState.cityName);
            Assert.InRange(loaded.TimeManager.GameTime, savedTime - 0.1f, savedTime + 0.1f);
            Assert.NotNull(CommandCenter(loaded));
        }

        [Fact]
        public void SaveLoadAndDeleteThroughTheSaveWindow()
        {
            var systems = GameSceneRun.StartGameScene();

            // Esc, the game menu's Save: the window lists "New Save", still there frames later.
            PressKeys(KeyCode.Escape);
            Click(Child<Button>(Find<GameMenuWindowScript>(), "saveButton"));
            // Three frames let the save window build its list before it is searched.
            RunFrames(3);
            // The data folder was emptied, so the only slab is "New Save" and Single finds it.
            Click(SaveLoadWindowScript.Instance.GetComponentsInChildren<SaveGameSlabScript>().Single());
            // The name prompt suggests the city and the day, and Done saves under it.
            var prompt = Find<StringInputWindowScript>();
            // No game time has passed, so the suggested name ends in day 0.
            string suggested = systems.GameState.cityName + " day 0";
            Assert.Equal(suggested, Child<TMP_InputField>(prompt, "input").text);
            Click(Child<Button>(prompt, "doneButton"));

            var listed = SaveGameSystem.GetAllMetadatas().Single();
            Assert.Equal(suggested, listed.name);
            Assert.True(File.Exists(SavePath(listed.fileName)));
            // The saved build number must be at least the oldest build the game still loads.
            Assert.True(listed.buildNum >= GameConfig.MinSavegameVersion);

            // The game menu's Load lists the save; a click on it loads the game.
            RunFrames(3);
            Click(Child<Button>(Find<GameMenuWindowScript>(), "loadButton"));
            RunFrames(3);
            // Clicking an existing save's slab in Load mode loads it; no name prompt is shown.
            Click(SaveLoadWindowScript.Instance.GetComponentsInChildren<SaveGameSlabScript>().Single());
            var loaded = RunUntilGameStarted(systems);
            Assert.Equal(systems.GameState.cityName, loaded.GameState.cityName);

            // The save's delete button, confirmed, deletes the file and takes the save off the list.
            PressKeys(KeyCode.Escape);
            Click(Child<Button>(Find<GameMenuWindowScript>(), "loadButton"));
            RunFrames(3);
            // Delete first asks for confirmation; the file goes only after Yes.
            Click(Child<Button>(SaveLoadWindowScript.Instance.GetComponentsInChildren<SaveGameSlabScript>().Single(), "delButton"));
            Click(Child<Button>(Find<YesNoWindowScript>(), "yesButton"));
            RunFrames(3);
            Assert.Empty(SaveGameSystem.GetAllMetadatas());
            Assert.Empty(SaveLoadWindowScript.Instance.GetComponentsInChildren<SaveGameSlabScript>());

            // A save file holding a type that no save holds is refused, not built.
            var foreign = new MemoryStream();
            // A System.Version is written as a stand-alone object graph to stand for a save
            // holding an unexpected type.
            new BinaryFormatter().Serialize(foreign, new Version(1, 2));
            // The stream is rewound so the read starts at the beginning.
            foreign.Position = 0;
            // The game's binder rejects the type during deserialization, and BinaryFormatter
            // surfaces this as a SerializationException.
            Assert.Throws<SerializationException>(() => new BinaryFormatter { Binder = new VersionDeserializationBinder() }.Deserialize(foreign));
        }

        [Fact]
        public void AutoSaveWritesAFileAndThenContinues()
        {
            var systems = GameSceneRun.StartGameScene();
            bool continued = false;

            // The callback runs once the auto save has been written; three frames give it time to
            // finish.
            systems.SaveSystem.AutoSave(true, () => continued = true);
            Engine.Run(3);

            Assert.True(continued);
            Assert.True(File.Exists(SavePath("Savegame_Auto1.game")));
        }

        [Fact]
        public void IronmanRefusesQuickSaveSavesOnQuitAndDeletesOnGameOver()
        {
            // Starts from the default difficulty state and changes only ironman to "hard".
            var difficulty = DifficultyManager.CreateDefaultState();
            difficulty.difficultySettings["ironman"] = "hard";
            var systems = StartFromMenu(new NewGameWindowScript.NewGameSettingsData
            {
                cityName = "Iron City",
                difficulty = difficulty,
                difficultyOverTime = true,
            });
            Assert.True(GameUtils.IsIronmanMode);

            PressKeys(KeyCode.F5);
            // In ironman, F5 writes no .game file of any kind.
            Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "*.game"));

            // Quitting waits for the ironman save, then quits.
            Application.Quit();
            // Calling Quit doesn't set the flag at once, because quitting is held back until the
            // ironman save is done.
            Assert.False(Engine.QuitRequested);
            Engine.Run(3);
            // Ironman saves are looked up by city name.
            Assert.True(SaveGameSystem.CheckIronmanSaveExists("Iron City"));
            Assert.True(Engine.QuitRequested);

            // What game over does in ironman.
            systems.SaveSystem.DeleteIronman();
            Assert.False(SaveGameSystem.CheckIronmanSaveExists("Iron City"));
        }

        // ------------------------------------------------------------------ I. meta

        [Fact]
        public void RebindingAKeyIsStoredAndResetRestoresTheDefault()
        {
            GameSceneRun.Load("TitleScene");
            Engine.Frame();

            var bindWindow = PanelManagerScript.OpenKeyBindWindow();
            var control = bindWindow.GetComponentsInChildren<SettingsKeyBindControl>()
                .Single(x => x.transform.Find("titleText").GetComponent<TextMeshProUGUI>().text == TextUtils.GetTextOrDefault("keymapping.action.QuickSave", "QuickSave"));
            // After the click, the next key press becomes the new binding.
            Child<Button>(control, "button").onClick.Invoke();
            PressKeys(KeyCode.F6);

            Assert.Equal(KeyCode.F6, KeyBindingUtils.GetKeycode(KeyId.QuickSave));
            // The binding is stored as the key's name under "_KEY_" plus the action id.
            Assert.Equal("F6", PlayerPrefs.GetString("_KEY_QuickSave"));

            Click(Child<TextButtonSlabScript>(bindWindow, "resetButton"));
            Assert.Equal(KeyCode.F5, KeyBindingUtils.GetKeycode(KeyId.QuickSave));
            // Reset removes the stored entry instead of writing F5 back.
            Assert.False(PlayerPrefs.HasKey("_KEY_QuickSave"));
        }

        [Fact]
        public void EscapeOpensGameMenuWhichGoesBackToTitle()
        {
            var systems = GameSceneRun.StartGameScene();

            PressKeys(KeyCode.Escape);
            Assert.True(systems.PanelManager.IsGameMenuOpen);

            // A static call takes the game back to the title without going through the menu
            // buttons.
            GameMenuWindowScript.BackToTitleScreen();
            Engine.Frame();
            Assert.Equal("TitleScene", Engine.ActiveSceneName);
        }

        [Fact]
        public void QuittingAfterFiveMinutesOfPlayAsksForFeedback()
        {
            // From launch: a new game from the title's new-game window, the seconds of play (a
            // second a frame), Esc, the game menu's quit back to the title, then the title's Quit.
            void PlayThenQuitFromTitle(int seconds)
            {
                GameSceneRun.Load("LaunchScene");
                // Two frames take the launch scene through to the title.
                RunFrames(2);
                Click(Child<TextButtonSlabScript>(Find<TitleScreenMenuScript>(), "newGameButton"));
                Click(Child<TextButtonSlabScript>(Find<NewGameWindowScript>(), "startButton"));
                // Done keeps the suggested city name.
                Click(Child<Button>(Find<StringInputWindowScript>(), "doneButton"));
                RunUntilGameStarted();
                // A one-second frame step makes each frame a second of play, so the seconds
                // argument equals frames run.
                Engine.FrameStep = 1f;
                try
                {
                    RunFrames(seconds);
                }
                finally
                {
                    // Restored in finally to 1/60 s per frame, even when a frame throws.
                    Engine.FrameStep = 1f / 60f;
                }
                PressKeys(KeyCode.Escape);
                Click(Child<Button>(Find<GameMenuWindowScript>(), "quitButton"));
                Engine.Frame();
                Click(Child<TextButtonSlabScript>(Find<TitleScreenMenuScript>(), "quitButton"));
            }

            // Under a minute of play: the game quits at once.
            PlayThenQuitFromTitle(30);
            // Thirty seconds of play is under the threshold, so the popup stays hidden and the
            // game quits.
            Assert.True(Engine.QuitRequested);
            Assert.False(Find<QuitFeedbackPopup>().gameObject.activeSelf);

            // The next run, over five minutes of play: the popup shows instead.
            PlayThenQuitFromTitle(5 * 60 + 1);
            var popup = Find<QuitFeedbackPopup>();
            Assert.True(popup.gameObject.activeSelf);
            // While the popup shows, the quit is held back.
            Assert.False(Engine.QuitRequested);

            // Leave feedback opens the feedback page and quits.
            var logged = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => logged.Add(text);
            Application.logMessageReceived += onLog;
            try
            {
                Click(Child<Button>(popup, "feedbackButton"));
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
            // The harness logs an opened URL as a log line, so the feedback URL is checked in the
            // collected logs.
            Assert.Contains("Application.OpenURL: " + GameConfig.FeedbackUrl, logged);
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void OpeningGamepediaIsReportedToBothAnalyticsSdks()
        {
            // Boot sets up both SDKs; the game then reports through them.
            GameSceneRun.Load("LaunchScene");
            // The launch scene runs first so both analytics SDKs are set up before the game
            // starts.
            Engine.Frame();
            GameSceneRun.StartGameScene();
            var sent = new List<string>();
            Application.LogCallback onLog = (text, stack, type) => sent.Add(text);
            Application.logMessageReceived += onLog;
            try
            {
                // Tab opens the Gamepedia, which sends the event to both SDKs.
                PressKeys(KeyCode.Tab);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }

            // One SDK gets the event as a colon-separated design event.
            Assert.Contains("[GameAnalytics stand-in] NewDesignEvent PlayerActions:Interaction:GamepediaOpened", sent);
            // The other gets it as category, action and label separated by slashes, with the value
            // 1.
            Assert.Contains("[GoogleAnalyticsV4 stand-in] LogEvent PlayerActions / Interaction / GamepediaOpened = 1", sent);
        }
    }
}
