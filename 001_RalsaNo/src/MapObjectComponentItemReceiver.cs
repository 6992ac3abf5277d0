/*
 * Holds the receiver tags of a building. They are read from the same config property that item
 * distributors use for their own receiver tags.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    /// <summary>
    /// Placeholder class, works together with item distributors
    /// </summary>
    public class MapObjectComponentItemReceiver : MapObjectComponent
    {
        protected ComponentConfigData configData;
        public HashSet<string> ReceiverTags => configData.receiverTags;
        private MapObjectComponentItemReceiverState State => (MapObjectComponentItemReceiverState)state;
		
        public MapObjectComponentItemReceiver(MapObjectComponentItemReceiverState state, MapObject obj) : base(state, obj)
        {
            // The config is parsed once here, so ReceiverTags returns that same parsed set on
            // every read.
            configData = new ComponentConfigData(ComponentConfig);
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public HashSet<string> receiverTags;
            
            public ComponentConfigData(ConfigEntity config)
            {
                receiverTags = ConfigUtils.ParseSet(config, ConfigConstants.PropertyReceiverTags);
            }
        }
    }
}
