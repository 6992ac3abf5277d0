using Infrastructure;
using System;
using TMPro;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// A window with yes/no buttons, asking user to choose between them.
    /// </summary>
    public class YesNoWindowScript : WindowPanelBaseScript
    {
        [SerializeField] TextMeshProUGUI text;
        [SerializeField] UnityEngine.UI.Button yesButton;
        [SerializeField] UnityEngine.UI.Button noButton;
        [SerializeField] WidgetToggleScript dontShowAgain;


        protected Action<bool> action;
        protected string dontShowAgainKey;

        protected override void Awake ()
        {
            base.Awake ();
        }

        /// <summary>
        /// Sets title, with window which will display a message and react for "yes/no" button presses
        /// </summary>
        /// <param name="title"></param>
        /// <param name="text"></param>
        /// <param name="action">Gets called when clicking any of the buttons. Parameter shows if yes button was pressed</param>
        public void Initialize(string title, string text, string dontShowAgainKey, Action<bool> action)
        {
            Initialize(title); // Makes it a window
            this.action = action;
            this.dontShowAgainKey = dontShowAgainKey;
            this.text.text = text;
            // The toggle is re-initialized on every use.
            dontShowAgain.Initialize();
            // The toggle is shown only when a key is given.
            dontShowAgain.gameObject.SetActive(!String.IsNullOrEmpty(dontShowAgainKey));

            yesButton.SetOnClick(()=>ButtonClicked(true));
            noButton.SetOnClick(() => ButtonClicked(false));
        }

        public override void Open()
        {
            base.Open();

            // A stored choice answers yes straight away and closes the window, so the user never
            // has to decide.
            if (!String.IsNullOrEmpty(dontShowAgainKey) && PlayerPrefs.GetInt($"~DontShowAgain_{dontShowAgainKey}") > 0)
            {
                action(true);
                Close();
            }
        }

        protected void ButtonClicked(bool val)
        {
            // The preference is saved only for yes, so a no is asked again next time.
            if(val && dontShowAgain.IsOn)
            {
                PlayerPrefs.SetInt($"~DontShowAgain_{dontShowAgainKey}", 1);
            }
            // The callback runs before Close.
            action(val);
            Close();
        }
    }
}
