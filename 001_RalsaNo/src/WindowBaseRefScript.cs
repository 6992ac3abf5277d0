using Infrastructure;
using TMPro;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// We used to have different windows with different layots/names/topbars etc, but then decided to use the same
    /// This is easier way to keep the reference to all styling parts of a window
    /// </summary>
    public class WindowBaseRefScript : UnityEngine.MonoBehaviour
    {
        public Button closeButton;
        public MyText titleText;
        public TextMeshProUGUI tmTitle;
    }
}
