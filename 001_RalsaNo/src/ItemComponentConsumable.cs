/*
 * Item-type component for consumables: it reads the ability the item triggers and two usage flags
 * from its config, then builds a description from them.
 */
using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo {
    public class ItemComponentConsumable : TypeComponent
	{
        public ItemType ItemType
        {
            get { return (ItemType)TypeEntity.Type; }
        }

		public ActiveAbilityType Ability { get; protected set; }
        
		public bool IsQuickBar { get; protected set; }
		public bool IsRightClick { get; protected set; }

		public ItemComponentConsumable(GameComponentState state, TypeEntity entity, ConfigEntity componentConfig) : base(state, entity, componentConfig) {
            if(!(entity.Type is ItemType)) {
                UnityEngine.Debug.LogException(new LoggedException("ItemComponentWeapon did not receive a ItemType but " + entity.Type.GetType().Name));
			}
            // Read with GetValue and no fallback, unlike the two flags below.
            Ability = componentConfig.GetValue<ActiveAbilityType>("ability");
            // Both flags default to true when their keys are absent from the config.
            IsQuickBar = componentConfig.GetValueOrDefault("quick-bar", true);
            IsRightClick = componentConfig.GetValueOrDefault("right-click", true);
            // Runs after Ability is set because the description reads Ability.FullDescription.
            DescriptionText = GetDesctiprionText();
        }

		private string GetDesctiprionText()
		{
            var strb = new MyStringBuilder();
			// The generic consumable heading opens a paragraph, and the ability's full description
			// follows on the next line.
			strb.AddTextNextParagraph(TextUtils.GetText("items.consumable"));
			strb.AddTextNextLine(Ability.FullDescription);
            return strb.ToString();
		}
	}
}
