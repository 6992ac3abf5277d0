/*
 * Stores one holder's stat modifiers, grouped by stat type and then, inside
 * StatModifiersSpecificStat, by specifier and identifier.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class StatModifiersEntity
	{
		public int StatCount { get { return statModifiers.Count; } }
		protected Dictionary<StatModifierType, StatModifiersSpecificStat> statModifiers = new Dictionary<StatModifierType, StatModifiersSpecificStat>();

		public StatModifiersEntity()
		{
			
		}
		
		public void SetModifier(StatModifierInstance instance)
		{
			var statInst = statModifiers.GetOrAddNew(instance.stat);
			statInst.SetModifier(instance);
		}

		public void RemoveModifier(StatModifierType stat, string specifier, string identifier)
		{
			var specificStats = statModifiers.GetOrDefault(stat);
			if(specificStats == null)
				return;
			specificStats.RemoveModifier(specifier, identifier);
			// A stat entry is dropped once no specifiers remain, so StatCount counts only stats
			// that still have modifiers; StatModifiersManager uses that count to discard empty
			// entities.
			if(specificStats.SpecifiersCount == 0)
				statModifiers.Remove(stat);
		}

		public IEnumerable<StatModifierInstance> GetModifiers(StatModifierType stat, string specifier)
		{
			// Returns null rather than an empty sequence when the stat or the specifier has no
			// modifiers.
			return statModifiers.GetOrDefault(stat)?.GetModifiers(specifier);
		}
	}
}
