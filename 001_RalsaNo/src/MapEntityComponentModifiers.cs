/*
 * Holds a fixed set of stat modifiers and status effect types parsed from the component config,
 * and exposes them to other systems. It also builds display text for the info panel: the modifier
 * description comes first, followed by one line for each status effect.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class MapEntityComponentModifiers : TypedMapEntityComponent
	{
		protected ComponentConfigData config;

		protected State.MapEntityComponentModifiersState State => (State.MapEntityComponentModifiersState)state;

		public ModifierSet Modifiers => config.modifiers;

		public HashSet<StatusEffectType> StatusEffects => config.statusEffects;


		public MapEntityComponentModifiers(State.MapEntityComponentModifiersState state, MapEntity entity) : base(state, entity) {
			config = new ComponentConfigData(ComponentConfig);
		}

		public class ComponentConfigData : ComponentConfigDataBase
		{
			public ModifierSet modifiers { get; protected set; }
			public HashSet<StatusEffectType> statusEffects { get; protected set; }

			public ComponentConfigData(ConfigEntity config) {
				// The modifier set is built from this component's own config node, using its
				// config path.
				modifiers = ModifierSet.CreateFromParentConfig(config, config.ConfigPath);
				statusEffects = ConfigUtils.ParseSetType<StatusEffectType>(config, "status-effects");
			}

			public override void AddDisplayBuilderData(List<DisplayBuilderWidgetData> displayData) {
				MyStringBuilder sb = new MyStringBuilder();
				// The modifier description is skipped when no modifier set was built. Status
				// effect lines are still added after it.
				if (modifiers != null)
					sb.AddTextNextParagraph(modifiers.Desc);
				foreach (var effectType in statusEffects) {
					sb.AddTextNextLine(effectType.FullDescription);
				}
				// All of the text is added as a single entry.
				displayData.AddText(sb.ToString());
			}
		}
	}
}
