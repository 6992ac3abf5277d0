/*
 * Central store for stat modifiers, published as the static Instance when it is constructed.
 * Modifiers are kept per map entity or in one global set, and global modifiers always go to the
 * global set whatever entity is passed. ApplyModifiers combines global and entity modifiers under
 * the empty specifier and under each given specifier, then applies the total as an additive offset
 * or a multiplier factor. SetModifiers and RemoveModifiers raise onModifierChanged once per
 * affected stat after all changes are applied.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
	public class StatModifiersManager
	{
		public event Action<StatModifierType, MapEntity> onModifierChanged;
		public static StatModifiersManager Instance { get; protected set; }

		protected Dictionary<MapEntity, StatModifiersEntity> entityModifiers = new Dictionary<MapEntity, StatModifiersEntity>();
		/// <summary>
		/// Holds modifiers that apply to every entity; a null entity in lookups refers to this set.
		/// </summary>
		protected StatModifiersEntity globalModifiers;

		protected bool debugModifiers;

		protected CahcedModifiableValuesManager cachingManager;

		public StatModifiersManager()
		{
			globalModifiers = new StatModifiersEntity();
			cachingManager = new CahcedModifiableValuesManager(this);
			Instance = this;

			debugModifiers = GameConfig.Config.GetValueOrDefault("config.debugmodifiers", false);
		}
		
		public void SetModifiers(MapEntity entity, IEnumerable<StatModifierInstance> modifiers, bool handleGlobal = true, bool handleNonGlobal = true)
		{
			// Collecting stats in a set means a stat touched by several modifiers fires only one
			// event.
			var changedModifiers = new HashSet<StatModifierType>();
			foreach(var modifier in modifiers)
				if((handleGlobal && modifier.IsGlobal) || (handleNonGlobal && !modifier.IsGlobal))
				{
					SetModifier(entity, modifier);
					changedModifiers.Add(modifier.stat);
				}
			
			foreach(var modif in changedModifiers)
				onModifierChanged?.Invoke(modif, entity);
		}
		
		public void RemoveModifiers(MapEntity entity, IEnumerable<StatModifierInstance> modifiers, bool handleGlobal = true, bool handleNonGlobal = true)
		{
			var changedModifiers = new HashSet<StatModifierType>();
			foreach(var modifier in modifiers)
				if((handleGlobal && modifier.IsGlobal) || (handleNonGlobal && !modifier.IsGlobal))
				{
					RemoveModifier(entity, modifier);
					changedModifiers.Add(modifier.stat);
				}
			
			foreach(var modif in changedModifiers)
				onModifierChanged?.Invoke(modif, entity);
		}

		public IEnumerable<StatModifierInstance> GetModifiers(MapEntity entity, StatModifierType stat, string specifier)
		{
			var statMod = entity == null ? globalModifiers : entityModifiers.GetOrDefault(entity);
			return statMod?.GetModifiers(stat, specifier);
		}

		/// <summary>
		/// Moves the whole modifier set from src to dst and overwrites any set dst already had;
		/// nothing happens if src has none.
		/// </summary>
		public void ReplaceEntity(MapEntity src, MapEntity dst)
		{
			if(!entityModifiers.ContainsKey(src))
				return;
			entityModifiers[dst] = entityModifiers[src];
			entityModifiers.Remove(src);
		}

		public float ApplyModifiers(float orig, MapEntity entity, string stat, IEnumerable<string> specifiers = null)
		{
			return ApplyModifiers(orig, entity, TypesManager.GetByKeyWithNull<StatModifierType>(stat), specifiers);
		}

		public float ApplyModifiers(float orig, MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
		{
			// Multiplier stats sum their modifiers and scale by 1 plus that sum, clamped at 0:
			// modifiers 0.5 and -0.2 give orig*1.3, while a sum of -1.5 gives 0. Additive stats
			// add the sum directly, and any other formula type throws.
			if(stat.FormulaType == StatFormulaType.Multiplier)
				return orig * Mathf.Max(0, 1+GetModifiersMultiplierAdditive(entity, stat, specifiers));
			if(stat.FormulaType == StatFormulaType.Additive)
				return orig + GetModifiersMultiplierAdditive(entity, stat, specifiers);
			throw new LoggedException("Unknown stat modifier formula type: " + stat.FormulaType);
		}
		
		protected float GetModifiersSum(MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
		{
			return GetModifiersAggregate(entity, stat, 0, (x, y) => x + y, specifiers);
		}

		protected float GetModifiersMultiplierAdditive(MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
		{
			return GetModifiersAggregate(entity, stat, 0, (x, y) => x + y, specifiers);
		}

		protected float GetModifiersMultiplierExponential(MapEntity entity, StatModifierType stat, IEnumerable<string> specifiers = null)
		{
			// Compounds factors instead of summing them: 0.5 and -0.2 give 1*1.5*0.8 = 1.2, and
			// the result is clamped at 0.
			return Mathf.Max(GetModifiersAggregate(entity, stat, 1, (x, y) => x * (1+y), specifiers), 0);
		}


		/// <summary>
		/// Aggregates in a fixed order: global then entity modifiers under the empty specifier,
		/// then global then entity modifiers for each specifier that is not a none value. With a
		/// null entity only global modifiers are read.
		/// </summary>
		protected float GetModifiersAggregate(MapEntity entity, StatModifierType stat, float startVal, Func<float, float, float> aggFunc, IEnumerable<string> specifiers = null)
		{
			float val = startVal;
			DoAggregate(ref val, GetModifiers(null, stat, ""), aggFunc);
			if(entity != null)
				DoAggregate(ref val, GetModifiers(entity, stat, ""), aggFunc);
			
			if(specifiers != null)
				foreach(var spec in specifiers)
					if(!StatModifierInstance.IsNone(spec))
					{
						DoAggregate(ref val, GetModifiers(null, stat, spec), aggFunc);
						if(entity != null)
							DoAggregate(ref val, GetModifiers(entity, stat, spec), aggFunc);
					}

			return val;
		}
		
		protected void SetModifier(MapEntity entity, StatModifierInstance instance)
		{
			// Global modifiers are sent to the global set even when an entity is given.
			entity = instance.IsGlobal ? null : entity;
			var statsInst = entity == null ? globalModifiers : entityModifiers.GetOrAddNew(entity);
			statsInst.SetModifier(instance);
			
			if(debugModifiers)
			{
				Debug.Log("Added modifier " + instance.identifier + " " + instance.value + " to " + entity?.DebugName);
				// The logged value also includes the modifiers stored under the empty specifier.
				Debug.Log("Current value: " + GetModifiersSum(entity, instance.stat, new List<string> {instance.specifier}));
			}
		}

		protected void RemoveModifier(MapEntity entity, StatModifierInstance instance)
		{
			entity = instance.IsGlobal ? null : entity;
			var statsInst = entity == null ? globalModifiers : entityModifiers.GetOrDefault(entity);
			if(statsInst == null)
				return;
			statsInst.RemoveModifier(instance.stat, instance.specifier, instance.identifier);
			// An entity's modifier set is dropped once it holds no stats; the global set is always
			// kept.
			if(entity != null && statsInst.StatCount == 0)
				entityModifiers.Remove(entity);
			
			if(debugModifiers)
			{
				Debug.Log("Removed modifier " + instance.identifier + " from " + entity?.DebugName);
				Debug.Log("Current value: " + GetModifiersSum(entity, instance.stat, new List<string> {instance.specifier}));
			}
		}
		
		protected void DoAggregate(ref float val, IEnumerable<StatModifierInstance> instances, Func<float, float, float> aggFunc)
		{
			// Lookups yield null for a missing stat or specifier, which leaves the value
			// unchanged.
			if(instances == null)
				return;
			foreach(var inst in instances)
				val = aggFunc(val, inst.value);
		}
	}
}
