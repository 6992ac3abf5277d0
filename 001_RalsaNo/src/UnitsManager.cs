/*
 * Map entity manager for units: it builds Unit objects from saved unit state, mirrors cached units
 * in allUnits, and owns the UnitPositionManager that indexes them on a grid.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo {
  public class UnitsManager : MapEntityManager<Unit> {
    public IEnumerable<Unit> Units => Objects;
    public UnitPositionManager UnitPositionManager { get; protected set; }

    protected RalsaNo.State.UnitsManagerState State => (RalsaNo.State.UnitsManagerState)state;
    protected HashSet<Unit> allUnits = new HashSet<Unit>();

    public UnitsManager(RalsaNo.State.UnitsManagerState state, MapInstance map) : base(state, map) {
      // Passes 5 as the partition quad size; the position manager subscribes to this manager's add
      // and remove events.
      UnitPositionManager = new UnitPositionManager(map, this, 5);
    }

    // MapEntityManager Methods

    protected override Unit CreateNewEntity(GameEntityState objState) {
      return new Unit((RalsaNo.State.UnitState)objState, map);
    }

    protected override void CacheObjInternal(Unit obj) {
      base.CacheObjInternal(obj);
      allUnits.Add(obj);
    }

    protected override void UncacheObjInternal(Unit obj) {
      base.UncacheObjInternal(obj);

      allUnits.Remove(obj);
    }
  }
}
