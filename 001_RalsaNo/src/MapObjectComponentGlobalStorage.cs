/*
 * Adds global storage capacity, read from config as item amounts, and shows it in a selection
 * widget and in description texts. The widget gets its text through GetStatsText. That method
 * combines the capacity the modifiers manager reports for this entity with this building's own
 * configured amounts.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentGlobalStorage : MapObjectComponent, ISelectedWidget
    {
        protected ComponentConfigData configData;
        public IReadOnlyInventory GlobalStorage => configData.globalStorage;
        public float OrderValue => 1;
		
        private MapObjectComponentGlobalStorageState State => (MapObjectComponentGlobalStorageState)state;
		
        public MapObjectComponentGlobalStorage(MapObjectComponentGlobalStorageState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }
        
        public UiWidgetBase CreateWidget()
        {
            // GetStatsText is passed as a delegate, so the widget can rebuild the text by calling
            // it rather than receiving a fixed string.
            return UiWidgetStatsDisplay.Create(
                TextUtils.GetText("widgets.globalstorage.title"),
                TextUtils.GetText("widgets.globalstorage.hover"),
                GetStatsText,
                true);
        }

        protected string GetStatsText()
        {
            // When the manager reports no capacity, an empty inventory is used instead, so the
            // result then lists only this building's configured amounts.
            Inventory stats = ModifiersManager.Instance.GetGlobalCapacityForEntity(MapEntity)?.MakeCopy();
            if (stats == null)
            {
                stats = new Inventory();
            }
            stats.AddInventory(GlobalStorage);
            MyStringBuilder builder = new MyStringBuilder();
            
            foreach (ItemInstance itemInstance in stats)
            {
                builder.AddTextNextLine(TextUtils.GetText("widgets.globalstorage.format", itemInstance.ItemType.Name, itemInstance.Amount));
            }

            return builder.ToString();
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public IReadOnlyInventory globalStorage;
            
            public ComponentConfigData(ConfigEntity config)
            {
                // Storage is a config dictionary of integer amounts under the storage property,
                // turned into an inventory by GameUtils.ParseInventory.
                globalStorage = GameUtils.ParseInventory(ConfigUtils.ParseDictionary<int>(config, ConfigConstants.PropertyStorage));
            }
            
            public override string GetDescriptionText()
            {
                MyStringBuilder builder = new MyStringBuilder();
                builder.AddText("<b>" + TextConstants.GlobalStorage + "</b>");
                // Each line reads as item name, " +" and amount, for example "Stone +20", below a
                // bold global-storage heading.
                foreach (IReadOnlyItemInstance itemInstance in globalStorage)
                {
                    builder.AddTextNextLine(itemInstance.ItemType.Name + " +" + itemInstance.Amount);
                }
                
                return builder.ToString();
            }
            
            public override void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
            {
                displayData.AddSubtitle(TextConstants.GlobalStorage);
                MyStringBuilder builder = new MyStringBuilder();
                foreach (IReadOnlyItemInstance itemInstance in globalStorage)
                {
                    builder.AddTextNextLine(itemInstance.ItemType.Name + " +" + itemInstance.Amount);
                }
                
                displayData.AddText(builder.ToString());
            }
        }
    }
}
