using TMPro;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// The loading screen: shown with a tip while a game or map loads. The game does not simulate
    /// while IsLoading. Deactivating with pressAnyKey ends loading at once but keeps the screen up,
    /// with its prompt, until a key is pressed.
    /// </summary>
    public class LoadingScreenScript : MonoBehaviour
    {
        /// <summary>
        /// Tips are the texts "loading.tips.0", "loading.tips.1", ... up to the first missing one.
        /// </summary>
        protected const string TipKeyPrefix = "loading.tips.";

        /// <summary>
        /// Static so the chosen tip carries over the scene change between the screen that starts
        /// loading and the one that finishes it.
        /// </summary>
        protected static string tipKey;

        [SerializeField]
        protected TextMeshProUGUI tipText = default;
        [SerializeField]
        protected GameObject pressAnyKeyPrompt = default;

        protected bool waitingForKey;

        public bool IsLoading { get; protected set; }

        /// <summary>
        /// Picks a new random tip for the next time a loading screen is shown.
        /// </summary>
        public static void RandomizeKey()
        {
            int count = 0;
            while (TextUtils.HasKey(TipKeyPrefix + count))
            {
                count++;
            }
            tipKey = count > 0 ? TipKeyPrefix + UnityEngine.Random.Range(0, count) : null;
        }

        /// <summary>
        /// Shows the screen and marks loading; newTip picks another tip first.
        /// </summary>
        public void Activate(bool newTip)
        {
            if (newTip)
            {
                RandomizeKey();
            }
            IsLoading = true;
            waitingForKey = false;
            gameObject.SetActive(true);
            if (pressAnyKeyPrompt != null)
            {
                pressAnyKeyPrompt.SetActive(false);
            }
            if (tipText != null)
            {
                tipText.text = tipKey != null ? TextUtils.GetText(tipKey) : "";
            }
        }

        /// <summary>
        /// Ends loading; the screen goes away now, or on the next key press with pressAnyKey.
        /// </summary>
        public void Deactivate(bool pressAnyKey)
        {
            IsLoading = false;
            if (pressAnyKey)
            {
                waitingForKey = true;
                if (pressAnyKeyPrompt != null)
                {
                    pressAnyKeyPrompt.SetActive(true);
                }
                return;
            }
            gameObject.SetActive(false);
        }

        protected void Update()
        {
            if (waitingForKey && Input.anyKeyDown)
            {
                waitingForKey = false;
                gameObject.SetActive(false);
            }
        }
    }
}
