/*
 * Holds the modifiers of a single stat, keyed by specifier and then by identifier.
 */
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo
{
	public class StatModifiersSpecificStat
	{
		public int SpecifiersCount { get { return specifierToModifiers.Count; } }
		protected Dictionary<string, Dictionary<string, StatModifierInstance>> specifierToModifiers = new Dictionary<string, Dictionary<string, StatModifierInstance>>();

		public StatModifiersSpecificStat()
		{
		}
		
		public void SetModifier(StatModifierInstance instance)
		{
			var specList = specifierToModifiers.GetOrAddNew(instance.specifier);
			// Setting an instance with an existing specifier and identifier replaces the earlier
			// one, so each identifier counts once per specifier.
			specList[instance.identifier] = instance;
		}

		public StatModifierInstance RemoveModifier(string specifier, string identifier)
		{
			var specList = specifierToModifiers.GetOrDefault(specifier);
			if(specList == null)
				return null;
			var inst = specList.GetOrDefault(identifier);
			// Returns the removed instance or null. Empty specifier maps are dropped, so
			// SpecifiersCount counts only specifiers that still have modifiers.
			specList.Remove(identifier);
			if(specList.Count == 0)
				specifierToModifiers.Remove(specifier);
			return inst;
		}

		public IEnumerable<StatModifierInstance> GetModifiers(string specifier)
		{
			// Returns the inner dictionary's live Values collection, or null if the specifier is
			// absent.
			return specifierToModifiers.GetOrDefault(specifier)?.Values;
		}
	}
}
