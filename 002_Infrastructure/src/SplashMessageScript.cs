using TMPro;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// One splash message (title and text); SplashMessageSystem fades it in and out through Alpha.
    /// </summary>
    public class SplashMessageScript : MonoBehaviour
    {
        [SerializeField]
        protected TextMeshProUGUI titleText = default;
        [SerializeField]
        protected TextMeshProUGUI bodyText = default;
        [SerializeField]
        protected CanvasGroup canvasGroup = default;

        public float Alpha
        {
            get { return canvasGroup.alpha; }
            set { canvasGroup.alpha = value; }
        }

        public void Initialize(string title, string text)
        {
            titleText.text = title;
            bodyText.text = text;
        }
    }
}
