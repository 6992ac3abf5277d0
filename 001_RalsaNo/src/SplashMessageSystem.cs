using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// A system that keeps a queue of splash image to show
    /// </summary>
    public class SplashMessageSystem : MonoBehaviour
    {
        #region Private Serialized vars
        /// <summary>
        /// All splash prefabs are spawned under this transform.
        /// </summary>
        [SerializeField]
        private Transform splashesParent = default;
        #endregion


        #region Protected vars
        /// <summary>
        /// Simulate stores the frame times so the queued coroutines can read them when they are
        /// stepped.
        /// </summary>
        protected float deltaTime;
        protected float unscaledTime;

        protected string milestoneAudio;
        protected string unlockAudio;
        #endregion


        #region Instance

        /// <summary>
        /// The instance of this system
        /// </summary>
        public static SplashMessageSystem Instance
        {
            get;
            protected set;
        }

        #endregion


        /// <summary>
        /// Initialize
        /// </summary>
        public void Initialize()
        {
            Instance = this;
            milestoneAudio = "splash-unlock-title";
            unlockAudio = "splash-unlock-specific";
        }

        /// <summary>
        /// Simulate the splash messages
        /// </summary>
        /// <param name="deltaTime">Simulation frame time</param>
        /// <param name="unscaledTime">Real frame time</param>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            this.deltaTime = deltaTime;
            this.unscaledTime = unscaledTime;

            // Check if the queue has a splash message set
            if (queuedSplashes.Count > 0 && !queuedSplashes.Peek().MoveNext())
            {
                // Remove the message that is done
                queuedSplashes.Dequeue();
            }
        }

        /// <summary>
        /// Show a new unlock splash screen
        /// </summary>
        /// <param name="title">The title of the milestone that was unlocked</param>
        /// <param name="text">The text for the milestone that was unlocked</param>
        public void ShowUnlockSplash(string title, string text, ModifierSet modifiers)
        {
            // The coroutine is created now but does nothing until Simulate first steps it.
            queuedSplashes.Enqueue(UnlockSplashEvent(title, text, modifiers));
        }

        /// <summary>
        /// Show a new warning splash screen
        /// </summary>
        /// <param name="title">The title of the warning</param>
        /// <param name="text">The text for the warning</param>
        public void ShowWarningSplash(string title, string text, string audio)
        {
            queuedSplashes.Enqueue(SingleSplashEvent(title, text, audio, "WarningSplashPrefab"));
        }

        /// <summary>
        /// Show a new milestone splash screen
        /// </summary>
        /// <param name="title">The title of the milestone</param>
        /// <param name="text">The text for the milestone</param>
        public void ShowMilestoneSplash(string title, string text, string audio)
        {
            queuedSplashes.Enqueue(SingleSplashEvent(title, text, audio, "MilestoneSplashPrefab"));
        }

        /// <summary>
        /// Show a new notification splash screen
        /// </summary>
        /// <param name="title">The title of the notification</param>
        /// <param name="text">The text for the notification</param>
        public void ShowNotificationSplash(string title, string text, string audio)
        {
            // Notifications reuse the milestone prefab, so they look the same as milestones.
            queuedSplashes.Enqueue(SingleSplashEvent(title, text, audio, "MilestoneSplashPrefab"));
        }


        #region Protected methods

        /// <summary>
        /// Show a new single splash screen
        /// </summary>
        /// <param name="title">The title of the message</param>
        /// <param name="text">The text for the message</param>
        /// <param name="audio">The audio for the message</param>
        /// <param name="prefab">The relative path to the prefab to instantiate</param>
        protected IEnumerator SingleSplashEvent(string title, string text, string audio, string prefab)
        {
            // Skip first frame
            yield return null;

            // Create the panel
            SplashMessageScript script = Utils.InstantiateChild<SplashMessageScript>(ResourceLoader<SplashMessageScript>.GetResource($"Prefabs/UI/Slabs", prefab), splashesParent);
            script.Initialize(title, text);
            AudioManager.PlayClipAtCamera(audio);

            // Get times for the states
            float appearTime = GameConfig.Config.GetValue<float>("display.splash.appear-time");
            float disappearTime = GameConfig.Config.GetValue<float>("display.splash.disappear-time");
            // Every single splash, milestones and notifications included, uses the warning stay
            // time.
            float stayTime = GameConfig.Config.GetValue<float>("display.splash.stay-time-warning");

            // Appear animation
            float time = appearTime;
            float origTime = appearTime;
            while (time > 0)
            {
                // Decrement
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                {
                    // Real frame time is used so splashes run at normal speed under time scaling,
                    // but the countdown stops while the game is paused.
                    time -= unscaledTime;
                }

                // Set the new alpha
                script.Alpha = 1f - time / origTime;

                // Wait a frame
                yield return null;
            }

            // Stay
            time = stayTime;
            while (time > 0)
            {
                // Decrement
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                {
                    time -= unscaledTime;
                }

                // Wait a frame
                yield return null;
            }

            // Disappear
            time = disappearTime;
            origTime = disappearTime;
            while (time > 0)
            {
                // Decrement
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                {
                    time -= unscaledTime;
                }

                // Set the new alpha
                script.Alpha = time / origTime;

                // Wait a frame
                yield return null;
            }

            // Destroy
            Destroy(script.gameObject);
        }

        /// <summary>
        /// Show a new unlock splash screen
        /// </summary>
        /// <param name="title">The title of the milestone that was unlocked</param>
        /// <param name="text">The text for the milestone that was unlocked</param>
        protected IEnumerator UnlockSplashEvent(string title, string text, ModifierSet modifiers)
        {
            // Skip first frame
            yield return null;

            // Create the unlock panel
            SplashMessageScript script = Utils.InstantiateChild<SplashMessageScript>(ResourceLoader<SplashMessageScript>.GetResource($"Prefabs/UI/Slabs", "MilestoneSplashPrefab"), splashesParent);
            script.Initialize(title, text);
            AudioManager.PlayClipAtCamera(milestoneAudio);

            // Get times for the states
            float appearTime = GameConfig.Config.GetValue<float>("display.splash.appear-time");
            float disappearTime = GameConfig.Config.GetValue<float>("display.splash.disappear-time");
            float unlockStayTime = GameConfig.Config.GetValue<float>("display.splash.stay-time-unlock-specific");
            // The main milestone and each unlock have separate stay times, but they share the
            // appear and disappear times.
            float milestoneStayTime = GameConfig.Config.GetValue<float>("display.splash.stay-time-unlock-main");

            // Appear animation
            float origTime = appearTime;
            float time = origTime;
            while (time > 0)
            {
                // Decrement
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                {
                    time -= unscaledTime;
                }

                // Set the new alpha
                script.Alpha = 1f - time / origTime;

                // Wait a frame
                yield return null;
            }

            // Stay
            time = milestoneStayTime;
            while (time > 0)
            {
                // Decrement
                if (!SystemsManager.Instance.TimeManager.IsPaused)
                {
                    time -= unscaledTime;
                }

                // Wait a frame
                yield return null;
            }

            // Unlocks start only after the milestone's stay time; the milestone panel stays
            // visible, with no fade-out, until every unlock has been shown.
            if (modifiers != null && modifiers.Unlocks != null && modifiers.Unlocks.Unlocks != null)
            {
                // Loop through the unlocks and display them
                foreach (UnlockRequiringType unlock in modifiers.Unlocks.Unlocks)
                {
                    SplashMessageScript unlockScript = Utils.InstantiateChild<SplashMessageScript>(ResourceLoader<SplashMessageScript>.GetResource($"Prefabs/UI/Slabs", "UnlockSplashPrefab"), splashesParent);
                    unlockScript.Initialize(
                        TextUtils.GetText("unlocks.splash-title-format", unlock.UnlockTypeName, unlock.Name),
                        TextUtils.GetText("unlocks.splash-text-format", unlock.UnlockTypeName, unlock.Name));
                    AudioManager.PlayClipAtCamera(unlockAudio);

                    // For each section of animation do the counted down animation
                    for (int step = 0; step < 3; ++step)
                    {
                        // Appear, stay or disappear animation
                        origTime = step == 0 ? appearTime : step == 1 ? unlockStayTime : disappearTime;
                        time = origTime;
                        while (time > 0)
                        {
                            // Decrement
                            if (!SystemsManager.Instance.TimeManager.IsPaused)
                            {
                                time -= unscaledTime;
                            }

                            // Set the new alpha
                            if (step == 0 || step == 2)
                            {
                                float alpha = time / origTime;
                                if (step == 0)
                                {
                                    alpha = 1f - alpha;
                                }

                                unlockScript.Alpha = alpha;
                            }

                            // Wait a frame
                            yield return null;
                        }
                    }

                    // Destroy
                    Destroy(unlockScript.gameObject);
                }
            }

            // Destroy
            Destroy(script.gameObject);
        }

        #endregion


        #region Protected vars

        /// <summary>
        /// The queue of splash messages
        /// </summary>
        protected Queue<IEnumerator> queuedSplashes = new Queue<IEnumerator>();

        #endregion
    }
}
