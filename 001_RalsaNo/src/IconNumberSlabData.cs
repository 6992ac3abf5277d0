/*
 * Icon-and-count slab data whose count changes only through AddCount or SetCount, each of which
 * raises onUpdated for listeners. CountText shows the count, or an empty string for zero when
 * HideZero is set.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class IconNumberSlabData : IIconTextSlabData {
        public event Action onUpdated;
        public Sprite Icon { get; protected set; }
        public string Key { get; protected set; }
        public string Hover { get; protected set; }

        public string CountText {
            get {
                // With HideZero true, a Count of 0 shows as an empty string and a Count of 3 as
                // "3"; changing HideZero itself raises no event.
                if (HideZero && Count == 0) return "";
                return Count.ToString(); }
        }
        public int Count { get; protected set; }
        public bool ShouldSum { get; protected set; }
        public bool HideZero { get; set; }

        public IconNumberSlabData() {
            // ShouldSum is true after either constructor, and only a subclass can change it.
            ShouldSum = true;
        }

        public IconNumberSlabData(Sprite icon, string key, int count, string hover) {
            Icon = icon;
            Key = key;
            Count = count;
            Hover = hover;
            ShouldSum = true;
        }

        public string GetDisplayText() {
            return CountText;
        }

        public void AddCount(int count) {
            Count += count;
            onUpdated?.Invoke();
        }

        public void SetCount(int count) {
            Count = count;
            onUpdated?.Invoke();
        }
    }
}
