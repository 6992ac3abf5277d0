using UnityEngine;
using UnityEngine.UI;

using UnityEngine.EventSystems;

namespace RalsaNo
{
    /// <summary>
    /// Plays the click on pointer down rather than on click, and stays silent while the button is
    /// not interactable.
    /// </summary>
    public class ClickOnMouseDown : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private Button relatedButton;
        [SerializeField]
        private string overrideClickSound;

        private void Awake()
        {
            if(relatedButton == null)
            {
                // Without a serialized reference this falls back to a Button on the same object,
                // which then must exist.
                relatedButton = GetComponent<Button>();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if(!relatedButton.interactable)
            {
                return;
            }
            if(!string.IsNullOrEmpty(overrideClickSound))
            {
                AudioManager.PlayClipAtCamera(overrideClickSound);
            }
            else
            {
                AudioManager.ClickSound();
            }
        }
    }
}
