/*
 * Shows one hint text picked from a set of registered texts, each with a priority, choosing the
 * highest. Initialize adds a text and RemoveText drops one, and both redraw. The window closes
 * once no text remains.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using TMPro;

namespace RalsaNo
{
    public class ContextHintsWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        protected TextMeshProUGUI textBody;
        /// <summary>
        /// Input-mode hints outrank mech-interaction hints.
        /// </summary>
        public const int PriorityInputMode = 100;
        public const int PriorityMechInteraction = 1;

        protected Dictionary<string, int> textsToPriorities = new Dictionary<string, int>();

        public void Initialize(string text, int priority)
        {
            this.showOpenAnimation = false;

            // A text that is already present keeps its original priority.
            if(this.textsToPriorities.ContainsKey(text))
            {
                return;
            }

            base.Initialize("");
            this.textsToPriorities[text] = priority;
            this.RefreshText();
        }

        public void RemoveText(string text)
        {
            this.textsToPriorities.Remove(text);
            if(textsToPriorities.Count == 0)
            {
                this.Close();
                return;
            }
            this.RefreshText();
        }

        protected void RefreshText()
        {
            string value = null;
            var priority = int.MinValue;
            foreach (var element in this.textsToPriorities)
            {
                // The comparison is strict, so on a tie the entry the enumeration reaches first
                // stays shown.
                if (element.Value > priority)
                {
                    value = element.Key;
                    priority = element.Value;
                }
            }
            this.textBody.text = value;
        }
    }
}
