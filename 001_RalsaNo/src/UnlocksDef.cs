/*
 * Turns the unlocks child of a modifiers config into a set of unlock targets, plus a description
 * made from their unlock texts, one per line.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class UnlocksDef
	{
		public HashSet<UnlockRequiringType> Unlocks {get; protected set;}
		public string Desc {get; protected set;}

		public static UnlocksDef CreateFromModifiersConfig(ConfigEntity modifiersConfig)
		{
			// A config without an unlocks child yields null rather than an empty definition.
			if(!modifiersConfig.HasChild("unlocks"))
				return null;
			return new UnlocksDef(modifiersConfig.GetChild("unlocks"));
		}

		protected UnlocksDef(ConfigEntity config)
		{
			Unlocks = new HashSet<UnlockRequiringType>();
			foreach(var cat in config.ChildNames)
			{
				var catConstant = cat;
				foreach(var name in ConfigUtils.ParseSet(config, cat))
				{
					// Each child name of the config is used as the class under which the listed
					// keys are looked up.
					var unlock = TypesManager.GetByClassAndKey<UnlockRequiringType>(catConstant, name);
					Unlocks.Add(unlock);
				}
			}

			Desc = GetDesc();
		}

		protected string GetDesc()
		{
			var strBuilder = new MyStringBuilder();
			foreach(var unlock in Unlocks)
				strBuilder.AddTextNextLine(unlock.UnlockText);
			return strBuilder.ToString();
		}
	}
}
