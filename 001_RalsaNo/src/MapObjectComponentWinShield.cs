/*
 * Charges a win shield from 0 toward 1 over a configured number of cycles, and supplies the widget
 * that shows it.
 */
using Infrastructure;

namespace RalsaNo
{
    public class MapObjectComponentWinShield : MapObjectComponent, ISelectedWidget
    {
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public float chargeTime;

            public ComponentConfigData(ConfigEntity config)
            {
                // The charge-time value is counted in cycles, since AdvanceProgress multiplies it
                // by the cycle length.
                chargeTime = config.GetValue<float>("charge-time");
            }
        }

        protected ComponentConfigData configData;

        protected State.MapObjectComponentWinShieldState State => (State.MapObjectComponentWinShieldState)state;

        public float OrderValue => 1f;
        public float Progress => State.progress;

        public MapObjectComponentWinShield(State.MapObjectComponentWinShieldState state, MapObject obj) : base(state, obj) 
        {
            configData = new ComponentConfigData(ComponentConfig);
        }

        /// <summary>
        /// Adds deltaTime as a share of chargeTime cycles and caps the result at 1. For example,
        /// with chargeTime 2 and CycleTimeInSeconds 30, each second adds 1/60.
        /// </summary>
        public void AdvanceProgress(float deltaTime)
        {
            State.progress += deltaTime / (configData.chargeTime * GameConfig.CycleTimeInSeconds);
            if (State.progress > 1f)
                State.progress = 1f;
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetShieldWinScript.Create(this);
        }
    }
}
