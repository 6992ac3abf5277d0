using UnityEngine;
using Infrastructure;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Panel to press to open feedback url on quit.
    /// </summary>
    public class QuitFeedbackPopup : MonoBehaviour
    {
        // Instance
        static QuitFeedbackPopup instance;
        // Quit Popup should only be shown once
        static bool quitPopupShown = false;

        // Serialized Fields
        [SerializeField] private Button feedbackButton;
        [SerializeField] private Button quitButton;
        [SerializeField] private GameObject lastTimeText;

        // Constants
        // Number of times feedback was left
        private const string feedbackLeftKey = "_Feedback_Quit_Left_";
        // Total time in game saved between sessions
        private const string timeInGameKey = "_Total_Time_In_Game_";
        // Number of times quit popup has been shown
        private const string timesAskedFeedbackKey = "_Times_Asked_Feedback_";
        // Min total time before asking
        private const float minTotalTimeForFeedback = 5 * 60;
        // Min time in game before asking
        private const float minTimeForFeedback = 5 * 60;
        // Max number of times feedback is asked before being ignored forever
        private const float maxFeedbackAskTimes = 3;

        // Private Fields
        // Total time in game saved between sessions
        private float totalTimeInGame = 0;
        // Time in game this session
        private float timeInGame = 0;

        /// <summary>
        /// To be called when wants to quit (is overridden by this script).
        /// </summary>
        /// <returns>Whether it quits.</returns>
        static bool WantsToQuit()
        {
            // Allow quit from system manager if exists
            if (SystemsManager.Instance != null && !SystemsManager.Instance.WantsToQuit())
            {
                // Another system vetoed quitting; the popup is not considered.
                return false;
            }

            // No instance, shouldn't be showing this script, just quit
            if (instance == null)
            {
                return true;
            }

            // Just quit if quit popup already shown
            if (quitPopupShown)
            {
                return true;
            }

            // Save total time in game
            PlayerPrefs.SetFloat(timeInGameKey, instance.totalTimeInGame);
            // Saved on every guarded quit attempt, including when no popup follows, so the total
            // carries across sessions.
            Debug.Log("Time in game on exit: " + instance.totalTimeInGame);

            // No feedback if not long enough time played
            if (instance.timeInGame < minTimeForFeedback || instance.totalTimeInGame < minTotalTimeForFeedback)
            {
                return true;
            }

            // No feedback if left feedback before
            if (PlayerPrefs.GetInt(feedbackLeftKey, 0) > 0)
            {
                return true;
            }

            // Ask for feedback only a max number of times
            int timesAskedFeedback = PlayerPrefs.GetInt(timesAskedFeedbackKey, 0);
            // Checked against the stored count, so after three popups across sessions the player
            // is never asked again.
            if (timesAskedFeedback >= maxFeedbackAskTimes)
            {
                return true;
            }

            // Show the asking for feedback screen
            instance.gameObject.SetActive(true);

            // Save updated number of times asked for feedback
            PlayerPrefs.SetInt(timesAskedFeedbackKey, timesAskedFeedback + 1);

            // Set before returning so the next quit request goes straight through.
            quitPopupShown = true;

            return false;
        }

        /// <summary>
        /// Run on startup, sets the WantsToQuit callback.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        static void RunOnStart()
        {
            // Registered before any scene loads, so the hook exists even when no popup instance is
            // present.
            Application.wantsToQuit += WantsToQuit;
        }

        #region Unity Methods
        /// <summary>
        /// Called on awake.
        /// </summary>
        private void Awake()
        {
            instance = this;
            // Hidden at start; only WantsToQuit activates it.
            gameObject.SetActive(false);

            // Init total time in game from prefs
            totalTimeInGame = PlayerPrefs.GetFloat(timeInGameKey, 0);
            Debug.Log("Time in game on start: " + totalTimeInGame);

            // If it's the last time asking for feedback, there is extra hover text
            int timesAskedFeedback = PlayerPrefs.GetInt(timesAskedFeedbackKey, 0);
            // Shown when this will be the final ask, for example the third when two asks are
            // stored.
            lastTimeText.gameObject.SetActive(timesAskedFeedback == maxFeedbackAskTimes - 1);

            // Set buttons
            feedbackButton.SetOnClick(LeaveFeedbackAndQuit);
            quitButton.SetOnClick(JustQuit);

            // Don't destroy this object when loading a new scene
            DontDestroyOnLoad(this);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Increase time spent in game.
        /// </summary>
        /// <param name="time">How much increased.</param>
        public static void IncreaseTimeInGame(float time)
        {
            // Time is only counted while a popup instance exists.
            if (instance != null)
            {
                instance.timeInGame += time;
                instance.totalTimeInGame += time;
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Leave feedback and quit.
        /// </summary>
        protected void LeaveFeedbackAndQuit()
        {
            // Open FeedbackUrl in browser
            Application.OpenURL(GameConfig.FeedbackUrl);

            // Mark that left feedback
            int timesLeftFeedback = PlayerPrefs.GetInt(feedbackLeftKey, 0);
            // Any positive count stops all future asks.
            PlayerPrefs.SetInt(feedbackLeftKey, timesLeftFeedback + 1);

            // Quit
            JustQuit();
        }

        /// <summary>
        /// Just quit.
        /// </summary>
        protected void JustQuit()
        {
            Application.Quit();
        }
        #endregion
    }
}
