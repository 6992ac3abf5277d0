/*
 * Keeps a grid space partition of one map's units current, so range and cell queries can look
 * units up by area. The constructor seeds the partition from the units manager and then follows
 * its add and remove events. Each unit's onGridChanged hook tells the partition to move that unit
 * to its new cell.
 */
using System.Collections;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
  public class UnitPositionManager {
    protected GridSpacePartitionManager<Unit> partitionManager;

    public UnitPositionManager(MapInstance map, UnitsManager unitsManager, int quadSize) {
      partitionManager = new GridSpacePartitionManager<Unit>(map.Size, quadSize, unitsManager.Objects);
      foreach (Unit unit in unitsManager.Units) {
        RegisterUnit(unit);
      }

      unitsManager.onObjectAdded += UnitAdded;
      unitsManager.onObjectRemoved += UnitRemoved;
    }

    public List<Unit> GetUnitsInRange(WorldPosition source, float range, System.Func<Unit, bool> filter = null) {
      return partitionManager.GetObjectsInRange(source, range, filter);
    }

    public IEnumerable<Unit> GetUnitsInGrid(GridPosition gridPos) {
      return partitionManager.GetObjectsInPos(gridPos);
    }

    public IEnumerable<Unit> GetUnitsInGrids(HashSet<GridPosition> gridPositions) {
      return partitionManager.GetObjectsInPositions(gridPositions);
    }

    #region Events
    protected void UnitAdded(Unit unit) {
      partitionManager.AddObject(unit);
      RegisterUnit(unit);
    }
    protected void UnitRemoved(Unit unit) {
      partitionManager.RemoveObject(unit);
    }

    protected void RegisterUnit(Unit unit) {
      // The lambda captures this unit, so each registered unit reports only its own moves; it is
      // attached once per registration.
      unit.onGridChanged += () => {
        partitionManager.ObjectMoved(unit);
      };
    }
    #endregion

  }
}
