/*
 * Item-type component for armor that stores its config and builds a tooltip description from it.
 * The config is read through the health component's config parser, so the shown max health comes
 * from the same fields that component reads.
 */
using Infrastructure;


namespace RalsaNo {
    public class ItemComponentArmor : TypeComponent
	{
        public ItemType ItemType { 
            get { return (ItemType) TypeEntity.Type; } 
        }

        public ConfigEntity ArmorConfig { get; protected set; }

        public ItemComponentArmor(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig) {
            if(!(entity.Type is ItemType)) {
                UnityEngine.Debug.LogException(new LoggedException("ItemComponentArmor did not receive a ItemType but " + entity.Type.GetType().Name));
			}
            ArmorConfig = componentConfig;
            DescriptionText = GetDesctiprionText();
        }

        private string GetDesctiprionText()
        {
            var armor = new MapEntityComponentHealth.ComponentConfigData(ArmorConfig);
            var strb = new MyStringBuilder();
            // The "0" format rounds to a whole number, e.g. a maxHealth of 149.6 prints as 150.
            strb.AddTextNextLine(TextUtils.GetText("stats.maxhealth", armor.maxHealth.ToString("0")));
            return strb.ToString();
        }
    }
}
