/*
 * Single-line text prompt. Initialize sets the title, message and placeholder, clears the field,
 * and wires both the done button and submitting the field to OkClicked. OkClicked passes the
 * current text to the callback and then closes the window. Open focuses the field so typing can
 * start at once.
 */
using System;
using Infrastructure;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// A panel which displays a title, a message on top and an editable textbox
    /// </summary>
    public class StringInputWindowScript : WindowPanelBaseScript
    {
        [SerializeField] TMP_InputField input;
        [SerializeField] TextMeshProUGUI text;
        [SerializeField] Button doneButton;

        protected Action<string> action;

        public void Initialize(string title, string text, string placeholderText, Action<string> action)
        {
            Initialize(title);
            this.action = action;

            this.text.text = text;
            doneButton.SetOnClick(OkClicked);


            input.text = "";
            input.placeholder.GetComponent<TextMeshProUGUI>().text = placeholderText;

            // Old listeners are removed first because the same window can be initialized again.
            // Otherwise each Initialize would add another submit handler and the callback would
            // run several times per submit.
            input.onSubmit.RemoveAllListeners();
            input.onSubmit.AddListener((x) =>
            {
                OkClicked();
            });

            input.onFocusSelectAll = true;
        }

        public override void Open()
        {
            base.Open();

            input.ActivateInputField();
        }

        public void SetInputText(string val)
        {
            // Sets the value without raising change events, and also writes the displayed text
            // component directly.
            input.SetTextWithoutNotify(val);
            input.textComponent.text = val;
        }

        protected void OkClicked()
        {
            action(input.text);
            Close();
        }
    }
}
