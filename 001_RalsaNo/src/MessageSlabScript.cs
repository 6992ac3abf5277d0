/*
 * Displays a single message line with the text and color passed to Initialize.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MessageSlabScript : MonoBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI msgText = default;

        public void Initialize(string text, Color color)
        {
            msgText.text = text;
            msgText.color = color;
        }

    }
}
