/*
 * Icon-and-text slab data holding free-form text instead of a number. Its setters change the icon,
 * text, hover and level icon in place and raise no event, unlike IconNumberSlabData.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class IconTextSlabData : IIconTextSlabData, IHasLevelIcon {
        public Sprite Icon { get; protected set; }
        public string Key { get; protected set; }
        public string Hover { get; protected set; }
        public string CountText { get; protected set; }
        /// <summary>
        /// LevelIcon is set only through SetLevelIcon and stays null until then.
        /// </summary>
        public Sprite LevelIcon { get; protected set; }

        public IconTextSlabData() {
        }

        public IconTextSlabData(Sprite icon, string key, string countText, string hover) {
            Icon = icon;
            Key = key;
            CountText = countText;
            Hover = hover;
        }

        public string GetDisplayText() {
            return CountText;
        }

        public void SetIcon(Sprite icon) {
            Icon = icon;
        }

        public void SetText(string text) {
            CountText = text;
        }

        public void SetHover(string text) {
            Hover = text;
        }

        public void SetLevelIcon(Sprite levelIcon) {
            LevelIcon = levelIcon;
        }
    }
}
