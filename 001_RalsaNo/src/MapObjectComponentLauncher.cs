/*
 * Configures a launch building. Fuel cost and base carry weight are read once from config, a
 * selection widget is created for it, and the config data adds a hover section listing both
 * values.
 */
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;

namespace RalsaNo
{
    public class MapObjectComponentLauncher : MapObjectComponentWithWindow, ISelectedWidget
    {
        protected ComponentConfigData configData;
        public float OrderValue => 5;
        /// <summary>
        /// The configured carry weight is exposed as it is and is not adjusted here.
        /// </summary>
        public float CarryWeightBase => configData.carryWeight;
		
        private MapObjectComponentLauncherState State => (MapObjectComponentLauncherState)state;
		
        public int TakeoffCosts => configData.costs;
		
        public MapObjectComponentLauncher(MapObjectComponentLauncherState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);
        }
        
        public UiWidgetBase CreateWidget()
        {
            return UiWidgetLaunchCityScript.Create(this);
        }

        public class ComponentConfigData : ComponentConfigDataBase
        {
            public int costs;
            public float carryWeight;
            
            public ComponentConfigData(ConfigEntity config)
            {
                costs = config.GetValue<int>("fuel-costs");
                carryWeight = config.GetValue<float>("carry-weight");
            }
            
            /// <summary>
            /// Adds a subtitle and one text block of two lines, weight first and fuel cost second,
            /// each formatted through its localized text key.
            /// </summary>
            public override void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData)
            {
                displayData.AddSubtitle(TextUtils.GetText("widgets.launch.hover-title"));
                MyStringBuilder builder = new MyStringBuilder();
                builder.AddTextNextLine(TextUtils.GetText("widgets.launch.weight", carryWeight));
                builder.AddTextNextLine(TextUtils.GetText("widgets.launch.fuel-cost", costs));
                displayData.AddText(builder.ToString());
            }
        }
    }
}
