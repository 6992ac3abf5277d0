/*
 * Describes a map spawn from "map-spawns" config: a main object, an optional sub-spawn object with
 * a count range, a display item and an icon.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapSpawnType : TypeBase
    {
        public MapObjectType MainSpawn { get; protected set; }
        public MapObjectType SubSpawnObj { get; protected set; }
        public RangeValue SubSpawnAmount { get; protected set; }
        public ItemType ResourceDisplayItem { get; protected set; }
        public Sprite Icon { get; protected set; }

        public MapSpawnType() : base() { }

        protected override string TypeConfigKey => "map-spawns";

        public override void LoadFromConfig()
        {
            base.LoadFromConfig();

            MainSpawn = configEntity.GetValueOrDefault<MapObjectType>("object");
            SubSpawnObj = configEntity.GetValueOrDefault<MapObjectType>("sub-spawn");
            SubSpawnAmount = configEntity.GetValueOrDefault<RangeValue>("sub-spawn-count", null);
            ResourceDisplayItem = configEntity.GetValueOrDefault<ItemType>("display-item", null);
            // The sprite name defaults to "mapspawn_" plus the key. If no sprite is found, the
            // display item's icon is used, and without a display item Icon stays null.
            Icon =  Utils.GetSprite("Sprites/Items", configEntity.GetValueOrDefault(ConfigConstants.PropertySprite, "mapspawn_" + Key), true);
            if(Icon == null)
                Icon = ResourceDisplayItem?.Icon;
        }
    }
}
