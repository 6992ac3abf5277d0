/*
 * Builds a row of tab buttons from TabData entries and keeps one of them marked as selected. Each
 * button's click marks its own index and then runs that tab's onSelect. Initialize destroys the
 * previous buttons and resets the selection, so it can be called again with a new set. Each
 * button's index is fixed when it is created.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class TabsManagerScript : MonoBehaviour
    {
        [SerializeField] protected Transform tabsList;
        [SerializeField] protected TabButtonSlabScript tabPrefab;

        protected List<TabButtonSlabScript> tabButtons;
        protected Action selectedTabAction;
        /// <summary>
        /// -1 means no tab is selected, and MarkTabSelected then skips deselecting the old one.
        /// </summary>
        protected int selectedTab = -1;

        public void Initialize(TabData[] tabDatas, int startTab)
        {
            tabsList.DestroyChildren();

            selectedTab = -1;
            tabButtons = new List<TabButtonSlabScript>();
            foreach (TabData tabData in tabDatas)
            {
                CreateTab(tabData.title, tabData.onSelect);
            }

            // A negative startTab leaves every tab unselected. A non-negative one only marks the
            // tab and does not run its onSelect. An index past the end throws from the list
            // indexer.
            if (startTab >= 0)
            {
                MarkTabSelected(startTab);
            }
        }

        protected void CreateTab(string text, Action action)
        {
            var tab = Utils.InstantiateChild(tabPrefab, tabsList);
            // The index equals the count before Add, so the first tab gets 0 and the second 1; it
            // also serves as the slab's key string.
            var index = tabButtons.Count;

            tab.Initialize(new TextSlabContent(text, key: index.ToString()),
                GetTabActions(index, action));
            tabButtons.Add(tab);
        }

        protected UnityActions GetTabActions(int index, Action action)
        {
            return new UnityActions()
            {
                onClick = () => ActivateTabAction(index, action)
            };
        }

        protected void ActivateTabAction(int index, Action action)
        {
            // The selection is updated before the tab's action runs, so the action already sees
            // the new tab marked.
            MarkTabSelected(index);
            action();
        }

        protected void MarkTabSelected(int index)
        {
            if (selectedTab >= 0)
            {
                tabButtons[selectedTab].SetSelected(false);
            }
            tabButtons[index].SetSelected(true);
            selectedTab = index;
        }

        public class TabData
        {
            public string title;
            public Action onSelect;
        }
    }
}
