/*
 * Item-type component for effects granted while an item is equipped: stat modifiers and a set of
 * status effects, both parsed from the component config. Modifiers are created under the name
 * "item-" plus the item key, and GetModifiersWithAddedPrefix passes them through
 * ModifierSet.CopyWithAddedPrefix with an extra prefix. The description lists the modifiers' text
 * followed by each status effect's description.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
    public class ItemComponentEquipEffect : TypeComponent
	{
        public ItemType ItemType
        {
            get { return (ItemType)TypeEntity.Type; }
        }

		public ModifierSet Modifiers { get; protected set;}
		public HashSet<StatusEffectType> StatusEffects { get; protected set; }

		public ItemComponentEquipEffect(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig) {
            if(!(entity.Type is ItemType)) {
                UnityEngine.Debug.LogException(new LoggedException("ItemComponentEquipEffect did not receive a ItemType but " + entity.Type.GetType().Name));
			}
            Modifiers = ModifierSet.CreateFromParentConfig(componentConfig, "item-" + ItemType.Key);
            StatusEffects = ConfigUtils.ParseSetType<StatusEffectType>(componentConfig, "status-effects");
            // Set last, after both Modifiers and StatusEffects are assigned, since the description
            // reads both.
            DescriptionText = GetDesctiprionText();
        }

        public ModifierSet GetModifiersWithAddedPrefix(string prefix) {
            return ModifierSet.CopyWithAddedPrefix(Modifiers, prefix);
        }

		private string GetDesctiprionText()
		{
            var strb = new MyStringBuilder();
			// Modifiers is checked for null and its paragraph skipped then, while the loop below
			// needs ParseSetType to have returned a set.
			if (Modifiers != null) {
                strb.AddTextNextParagraph(Modifiers.Desc);
			}
			foreach (var effect in StatusEffects) {
                strb.AddTextNextLine(effect.FullDescription);
			}
            return strb.ToString();
		}
	}
}
