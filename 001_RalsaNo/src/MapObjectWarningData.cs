/*
 * Describes one warning shown on a map object: a key, an icon, and a hover message that a callback
 * produces on every read of Hover. The string constructor loads the icon by name from the
 * Sprites/UI resources and then chains to the sprite constructor. The display text is always
 * empty.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectWarningData : IIdentifiable, IIconTextSlabData, IHasIcon
    {
        public Func<string> hoverMsgGetter;
        
        public string Key { get; set; }
        public Sprite Icon { get; set; }

        public string Hover => hoverMsgGetter.Invoke();

        public string GetDisplayText()
        {
            return "";
        }
        
        public MapObjectWarningData(string key, string iconName, Func<string> hoverMsgGetter)
            : this(key, ResourceLoader<Sprite>.GetResource("Sprites/UI", iconName), hoverMsgGetter)
        {
            
        }
        
        public MapObjectWarningData(string key, Sprite icon, Func<string> hoverMsgGetter)
        {
            Key = key;
            Icon = icon;
            this.hoverMsgGetter = hoverMsgGetter;
        }
    }
}
