/*
 * Describes one raid for the whole time it is active. The serializable State keeps the spawn cell,
 * references to the raid's units and a total value, and is what gets saved. An ActiveRaid is
 * rebuilt from a State and a map by resolving each reference to a live Unit. From then on the live
 * Units set and the state's reference set are kept in step through RemoveUnit.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
	public class ActiveRaid
	{
		[System.Serializable]
		public class State
		{
			public GridPosition spawnPos;
			public HashSet<MapEntityComponentRefState> units;
			public float value;
		}

		/// <summary>
		/// Shared by reference with whoever holds the State, so edits made here show up there too,
		/// including in any set that RemoveStateFromSet later searches.
		/// </summary>
		protected State state;

		public static State CreateState(GridPosition spawnPos, HashSet<Unit> Units)
		{
			var state = new State();
			state.spawnPos = spawnPos;
			state.units = new HashSet<MapEntityComponentRefState>(Units.Select(x => x.GetObjectRef()));
			// The total is summed once, here. Removing units later does not lower it: with three
			// units of Type.Value 2, Value stays 6 after one is removed.
			state.value = Units.Sum(x => x.Type.Value);
			return state;
		}
		
		public GridPosition SpawnPos => state.spawnPos;
		public HashSet<Unit> Units { get; protected set; }
		public float Value => state.value;

		public ActiveRaid(State state, MapInstance map)
		{
			this.state = state;
			Units = new HashSet<Unit>();
			foreach (var unitRef in state.units)
				Units.Add(map.GetObjectFromRef<Unit>(unitRef));
		}

		public void RemoveUnit(Unit unit)
		{
			// The state entry is removed only if the unit was in the live set. It is matched by
			// objectId against the unit's EntityId.
			if (Units.Remove(unit))
				state.units.RemoveWhere(x => x.objectId == unit.EntityId);
		}

		public void RemoveStateFromSet(HashSet<State> statesSet)
		{
			// The set is searched for this exact State object, so the caller's set must hold the
			// same instance this raid was built from.
			statesSet.Remove(state);
		}
	}
}
