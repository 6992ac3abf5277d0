using TMPro;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Put next to a TextMeshPro text in a prefab: on start the text shows the localized text of
    /// the key set in the inspector. SetText replaces it with text chosen in code.
    /// </summary>
    public class TextFromKey : MonoBehaviour
    {
        [SerializeField] protected string key = null;

        private bool textSetInCode;

        protected void Start()
        {
            // A text set in code before Start wins over the inspector key.
            if (!textSetInCode && !string.IsNullOrEmpty(key))
            {
                GetComponent<TMP_Text>().text = TextUtils.GetText(key);
            }
        }

        public void SetText(string text)
        {
            textSetInCode = true;
            GetComponent<TMP_Text>().text = text;
        }
    }
}
