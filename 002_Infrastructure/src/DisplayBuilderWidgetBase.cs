using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Infrastructure
{
    /// <summary>
    /// A widget created by DisplayBuilderScript. This base shows the simple payloads: a string, a
    /// text getter read every frame, a text with an icon, a button, or nothing (a separator).
    /// Widgets with other data (item lists, production lines) override Initialize.
    /// </summary>
    public class DisplayBuilderWidgetBase : MonoBehaviour
    {
        public class IconTextInitData
        {
            public string text;
            public Sprite icon;
        }

        public class ButtonInitData
        {
            public string text;
            public UnityAction onClick;
        }

        [SerializeField]
        protected TextMeshProUGUI text = default;
        [SerializeField]
        protected Image icon = default;
        [SerializeField]
        protected Button button = default;

        protected Func<string> textGetter;

        public virtual void Initialize(object initData)
        {
            textGetter = null;
            switch (initData)
            {
                case string plainText:
                    text.text = plainText;
                    break;
                case Func<string> getter:
                    textGetter = getter;
                    text.text = getter();
                    break;
                case IconTextInitData iconText:
                    text.text = iconText.text;
                    icon.sprite = iconText.icon;
                    icon.gameObject.SetActive(iconText.icon != null);
                    break;
                case ButtonInitData buttonData:
                    text.text = buttonData.text;
                    button.SetOnClick(buttonData.onClick);
                    break;
            }
        }

        protected void Update()
        {
            if (textGetter != null)
            {
                text.text = textGetter();
            }
        }
    }
}
