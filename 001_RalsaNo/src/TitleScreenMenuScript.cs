/*
 * Title menu. Awake caps the frame rate, shows the version and creates the input manager that
 * Update ticks every frame. Start wires the buttons, creates the load, new-game and settings
 * windows hidden under windowsParent, and sets up a chain of startup message windows. The chain
 * shows one message at a time: each message's button hides it and reveals the next. The static
 * shownOpenMessages flag keeps the chain hidden on later visits in the same run. Starting a game
 * goes through the new-game window, whose callback stores the settings and starts the game.
 */
using Infrastructure;
using System.Linq;
using TMPro;
using UnityEngine;
namespace RalsaNo
{
    /// <summary>
    /// The main menu shown at the start when the game is loaded
    /// </summary>
    public class TitleScreenMenuScript : WindowPanelBaseScript
    {
        /// <summary>
        /// Overwritten in Awake with a newly created instance, so any value assigned in the
        /// inspector is replaced.
        /// </summary>
        [SerializeField] protected InputManager InputManager;
        [SerializeField] protected TextButtonSlabScript newGameButton;
        [SerializeField] protected TextButtonSlabScript loadButton;
        [SerializeField] protected TextButtonSlabScript settingsButton;
        [SerializeField] protected TextButtonSlabScript quitButton;
        [SerializeField] protected TextMeshProUGUI versionText;
        [SerializeField] protected Transform windowsParent;
        [SerializeField] protected GameObject[] messageWindows;
        [SerializeField] protected GameObject newBuildMEssageWindow;
        [SerializeField] protected TextButtonSlabScript sendFeedbackButton;
        [SerializeField] protected TextButtonSlabScript discordButton;
        [SerializeField] protected UnityEngine.UI.Button patchNotesButton;

        protected SaveLoadWindowScript saveLoadWindow;
        protected NewGameWindowScript newGameWindow;
        protected SettingsWindowScript settingsWindow;

        /// <summary>
        /// The title menu never closes, which also turns off the base class's right-click close.
        /// </summary>
        public override bool CanClose => false;


        /// <summary>
        /// Just marks if the new game popups were shown or not
        /// </summary>
        protected static bool shownOpenMessages = false;

        protected override void Awake()
        {
            base.Awake();
            Application.targetFrameRate = 144;
            versionText.text = GameConfig.VersionNumber;
            // Created in Awake because Update calls Simulate on it every frame, so it must exist
            // before the first Update.
            InputManager = InputManager.CreateInstance();
        }

        protected void Start()
        {
            newGameButton.Initialize(TextSlabContent.CreateFromKey("windows.newgame.title"), new UnityActions()
            {
                onClick = StartGameClicked
            });
            loadButton.Initialize(TextSlabContent.CreateFromKey("windows.gamemenu.load"), new UnityActions()
            {
                onClick = ShowLoad
            });
            settingsButton.Initialize(TextSlabContent.CreateFromKey("windows.settings.title"), new UnityActions()
            {
                onClick = ShowSettings
            });
            quitButton.Initialize(TextSlabContent.CreateFromKey("windows.titlemenu.quit"), new UnityActions()
            {
                onClick = Quit
            });
            patchNotesButton.SetOnClick(ShowPatchNotes);

            //Preabs
            PanelManagerScript.CreateHoverPanel();
            
            var saveLoadPrefab = ResourceLoader<SaveLoadWindowScript>.GetResource("Prefabs/UI/Panels/SaveGamePanelPrefab");
            saveLoadWindow = Utils.InstantiateChild(saveLoadPrefab, windowsParent);
            // Each window is instantiated once, closed at once, and then reused every time its
            // button is clicked.
            saveLoadWindow.Close();

            var newGamePrefab = ResourceLoader<NewGameWindowScript>.GetResource("Prefabs/UI/Panels/NewGameWindowPrefab");
            newGameWindow = Utils.InstantiateChild(newGamePrefab, windowsParent);
            newGameWindow.Close();

            var settingsPrefab = ResourceLoader<SettingsWindowScript>.GetResource("Prefabs/UI/Panels/SettingsWindowPrefab");
            settingsWindow = Utils.InstantiateChild(settingsPrefab, windowsParent);
            // The settings window is initialized only once here, while the load and new-game
            // windows are initialized again each time they open.
            settingsWindow.Initiaze();
            settingsWindow.Close();

            // Copied to a list so the new-build message can be appended without changing the
            // serialized array.
            var messageWindowsLst = messageWindows.ToList();

            // Compares the build number saved by an earlier launch, or the default when nothing is
            // saved, with the current one. For example, saved 150 and current 152 means the
            // new-build message is added to the end of the chain.
            var lastBuildNumber = PlayerPrefs.GetInt("_LAST_BUILD_", 141);
            if (GameConfig.VersionBuildNumber > lastBuildNumber)
            {
                messageWindowsLst.Add(newBuildMEssageWindow);
            }
            // Saved every time, so the new-build message appears only on the first launch of each
            // newer build.
            PlayerPrefs.SetInt("_LAST_BUILD_", GameConfig.VersionBuildNumber);

            for (var i = 0; i < messageWindowsLst.Count; i++)
            {
                var wnd = messageWindowsLst[i];
                // Each window is activated first so that GetComponentsInChildren finds its texts
                // and button; windows after the first are deactivated again below.
                wnd.SetActive(true);

                foreach (var tx in wnd.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    var txt = tx.text;
                    // Every text in the window is rewritten through FormatHighlight with a fixed
                    // colour.
                    tx.text = txt.FormatHighlight("#85E29B");
                }

                var btn = wnd.GetComponentInChildren<UnityEngine.UI.Button>();
                if (messageWindowsLst.Count > i + 1)
                {
                    // Copied into a local so each closure captures its own index; capturing i
                    // would give every closure the loop's final value.
                    var nextIndex = i + 1;
                    btn.SetOnClick(() =>
                    {
                        wnd.SetActive(false);
                        messageWindowsLst[nextIndex].SetActive(true);
                    });
                }
                else
                {
                    btn.SetOnClick(() => { wnd.SetActive(false); });
                }

                // Only the first window stays visible, and none do once the messages were shown
                // earlier in this run. With three windows on the first visit, window 0 shows and
                // windows 1 and 2 wait for the chain.
                if (i > 0 || shownOpenMessages)
                {
                    wnd.SetActive(false);
                }
            }

            shownOpenMessages = true;

            if (sendFeedbackButton != null)
            {
                sendFeedbackButton.Initialize(TextSlabContent.CreateFromKey("windows.gamemenu.feedback"), new UnityActions()
                {
                    onClick = () => Application.OpenURL(GameConfig.FeedbackUrl),
                });
            }

            if (discordButton != null)
            {
                discordButton.Initialize(TextSlabContent.CreateFromKey("windows.gamemenu.discord"), new UnityActions()
                {
                    onClick = () => Application.OpenURL("https://www.discord.gg/examplestudio"),
                });
            }


            AudioManager.PlayClipAtCamera("start-for-hiccup");
            // Frees loaded assets that nothing references any more, after all the prefabs above
            // were instantiated.
            Resources.UnloadUnusedAssets();
        }

        private void Update()
        {
            InputManager.Simulate();
        }

        protected void ShowLoad()
        {
            saveLoadWindow.Initialize(TextUtils.GetText("windows.saveload.loadtitle"), SaveGameSystem.GetAllMetadatas(), false, (x) =>
                        SaveGameSystem.LoadGame(x.fileName));

            saveLoadWindow.Open();
        }

        protected void StartGameClicked()
        {
            newGameWindow.Initialize(DoStartGame);
            newGameWindow.Open();
        }

        protected void ShowSettings()
        {
            settingsWindow.Open();
        }

        protected void DoStartGame(NewGameWindowScript.NewGameSettingsData newGameData)
        {
            // The chosen settings are stored in the static field before StartNewGame runs.
            NewGameWindowScript.CurrentNewGameData = newGameData;
            
            GameStarterScript.StartNewGame();

            AnalyticsManager.LogNewGame(newGameData.tutorial, !newGameData.difficultyOverTime);
        }

        protected void Quit()
        {
            Application.Quit();
        }

        protected void ShowPatchNotes()
        {
            Application.OpenURL("http://studio.example/patchnotes");
        }
    }
}
