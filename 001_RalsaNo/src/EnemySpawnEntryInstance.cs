/*
 * Describes one spawn entry: a unit type and how many of it to spawn. The serializable State keeps
 * only the type id and the count, and the type is looked up from that id when an instance is
 * built.
 */
using System;
using Infrastructure;
using RalsaNo;
using UnityEngine;

namespace RalsaNo
{
	public class EnemySpawnEntryInstance
	{
		[System.Serializable]
		public class State
		{
			public int unitId;
			public int amount;
		}
		
		protected State state;
	
		public UnitType Enemy { get; protected set; }
		public int Amount => state.amount;

		public EnemySpawnEntryInstance(State state)
		{
			this.state = state;
			Enemy = TypesManager.Instance.GetById<UnitType>(state.unitId);
		}

		/// <summary>
		/// Builds a State from the type's Id and then goes through the State constructor, so both
		/// constructors resolve Enemy the same way.
		/// </summary>
		public EnemySpawnEntryInstance(UnitType enemy, int amount) : this(new State{unitId = enemy.Id, amount = amount}) {}

		public override string ToString()
		{
			return $"{Enemy.Key}: {Amount}";
		}
	}
}
