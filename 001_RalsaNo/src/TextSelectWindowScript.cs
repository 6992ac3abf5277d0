/*
 * Shows string options as buttons and reports which one was picked. Initialize wraps each option
 * together with its position in a private content class. Each button's click goes through
 * PerformAction, which calls the callback with that position and text and then closes the window.
 * A null or empty title falls back to a localized default.
 */
using Infrastructure;
using System;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// A widget where you can select a test from a list
    /// </summary>
    public class TextSelectWindowScript : WindowPanelBaseScript
    {        
        [SerializeField] private TextButtonAutoListScript autoList;
        /// <summary>
        /// If set, all slabs are created from this prefab instead of the default
        /// </summary>
        [SerializeField] private TextButtonSlabScript slabPrefab;

        protected Action<int, string> action;

        /// <summary>
        /// hovers is read in parallel with options, so when given it must be at least as long, or
        /// hovers[i] throws; null means no hover texts.
        /// </summary>
        public void Initialize(string title, string[] options, string[] hovers, Action<int, string> action)
        {
            if (string.IsNullOrEmpty(title))
            {
                title = TextUtils.GetText("general.select-option-title");
            }

            Initialize(title);
            this.action = action;

            var list = new MyContainer<TextSelectSlabContent>();
            for (int i = 0; i < options.Length; i++)
            {
                list.Add(new TextSelectSlabContent()
                {
                    Index = i,
                    TextSlabText = options[i],
                    TextSlabHover = hovers == null ? null : hovers[i],
                });
            }

            if (slabPrefab != null)
            {
                // When slabPrefab is unset, the list keeps its own prefab choice.
                autoList.getPrefabForItem = (item) => slabPrefab;
            }

            autoList.getActions = (item) => GetActions(item);
            autoList.Initialize(list);
            autoList.ResetDisplay();
        }

        private UnityActions GetActions(ITextSlabContent item)
        {
            return new UnityActions()
            {
                onClick = () => PerformAction(item),
            };
        }

        private void PerformAction(ITextSlabContent item)
        {
            // The cast relies on every item coming from the list built in Initialize, all of which
            // are TextSelectSlabContent.
            var answer = item as TextSelectSlabContent;
            action(answer.Index, answer.TextSlabText);

            Close();
        }


        private class TextSelectSlabContent : ITextSlabContent, IIdentifiable
        {
            public string TextSlabText { get; set; }
            public string TextSlabHover { get; set; }
            public int Index { get; set; }

            /// <summary>
            /// The key is the option's index as a string, so duplicate option texts still get
            /// distinct keys: options {"A","A"} give keys "0" and "1".
            /// </summary>
            public string Key => Index.ToString();
        }
    }    
}
