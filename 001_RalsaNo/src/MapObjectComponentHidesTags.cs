/*
 * Marks the cells of a map object with a tag to hide. The tag is read from config without a
 * default, and the cells are the map object's positions taken at construction.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentHidesTags : MapObjectComponent
    {
        public IEnumerable<GridPosition> GridPositions { get; protected set; }

        protected ComponentConfigData configData;

        /// <summary>
        /// The config is parsed once per component instance, so Tag returns that parsed value on
        /// every read.
        /// </summary>
        public string Tag => configData.tag;

        private MapObjectComponentHidesTagsState State => (MapObjectComponentHidesTagsState)state;

        public MapObjectComponentHidesTags(MapObjectComponentHidesTagsState state, MapObject obj)
            : base(state, obj)
        {
            GridPositions = MapObject.Positions;
            configData = new ComponentConfigData(ComponentConfig);
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public string tag;
            
            public ComponentConfigData(ConfigEntity config)
            {
                tag = config.GetValue<string>(ConfigConstants.PropertyTag);
            }
        }
    }
}
