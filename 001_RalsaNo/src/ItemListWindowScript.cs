/*
 * Window built from an ordered sequence of Element descriptors: titles, item lists and integer
 * sliders. Initialize destroys the holder's children except objectsToKeep, then creates one widget
 * per element in the given order and skips unrecognized subtypes. Item lists are kept so
 * RefreshDisplay can reset them. Sliders write their value back into the caller's SliderElement,
 * so the caller reads the choice from the object it passed in.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RalsaNo {
    public class ItemListWindowScript : WindowPanelBaseScript {
        [SerializeField]
        private Transform holder;
        [SerializeField]
        private Transform[] objectsToKeep;
        [SerializeField]
        private IconTextAutoListScript itemsElementPrefab;
        [SerializeField]
        private WidgetIntSliderScript sliderPrefab;
        [SerializeField]
        private TextMeshProUGUI titleElementPrefab;
        [SerializeField]
        private Button outsideButtonToClose;

        List<IconTextAutoListScript> autoLists;

        /// <summary>
        /// Passed to every item list so each slab gets its click actions from the caller.
        /// </summary>
        Func<IIconTextSlabData, UnityActions> actionGetter;

        public void Initialize(string title, IEnumerable<Element> elements, Func<IIconTextSlabData, UnityActions> actionGetter) {
            Initialize(title);
            this.actionGetter = actionGetter;

            //destroy old children
            HashSet<Transform> objectsToKeepSet = new HashSet<Transform>(objectsToKeep);
            // Destroy takes effect at the end of the frame, so childCount stays fixed while the
            // loop runs; children listed in objectsToKeep stay in place.
            for(int i = holder.childCount-1; i >= 0; i--) {
                var child = holder.GetChild(i);
                if(!objectsToKeepSet.Contains(child)) {
                    Destroy(child.gameObject);
                }
            }

            //add new children
            autoLists = new List<IconTextAutoListScript>();
            foreach(var element in elements) {
                if(element is TitleElement titleElement) {
                    CreateTitleElement(titleElement);
                } else if(element is ItemsElement itemsElement) {
                    CreateItemsElement(itemsElement);
                } else if(element is SliderElement sliderElement) {
                    CreateSliderElement(sliderElement);
                }
            }

            //set button to close
            outsideButtonToClose?.SetOnClick(Close);
        }

        protected override void RefreshDisplay() {
            base.RefreshDisplay();
            autoLists.ForEach(x => x.ResetDisplay());
        }

        protected void CreateTitleElement(TitleElement element) {
            var titleObj = Utils.InstantiateChild(titleElementPrefab, holder);
            titleObj.text = element.text;

            // A title gets a hover only when hover text is given, and that hover has an empty
            // header.
            if(element.hover != null) {
                titleObj.gameObject.SetHover("", element.hover);
            }
        }

        protected void CreateItemsElement(ItemsElement items) {
            var list = Utils.InstantiateChild(itemsElementPrefab, holder);
            list.getActions = actionGetter;
            list.Initialize(items.contents);

            if(items.highlighted != null) {
                // When the list calls this after building a slab, the slab is highlighted if its
                // key is in the highlighted set.
                list.slabInitialized = (slab, slabInfo, index) => {
                    if(items.highlighted.Contains(slabInfo.Key)) {
                        slab.gameObject.SetItemSlabHighlight(true);
                    }
                };
            }

            autoLists.Add(list);
        }

        protected void CreateSliderElement(SliderElement element) {
            var obj = Utils.InstantiateChild(sliderPrefab, holder);
            // The callback stores each change in element.selectedAmount, starting from the value
            // the caller supplied.
            obj.Initialize(element.min, element.max, element.selectedAmount, x=> element.selectedAmount = x);
        }


        /// <summary>
        /// Empty base used only to tell the element kinds apart in Initialize.
        /// </summary>
        public class Element { }

        public class TitleElement : Element {
            public string text;
            public string hover;
        }

        public class ItemsElement : Element {
            public IContainer<IIconTextSlabData> contents;
            public HashSet<string> highlighted;
        }

        public class SliderElement : Element {
            public int min;
            public int max;
            public int selectedAmount;
        }
    }
}
