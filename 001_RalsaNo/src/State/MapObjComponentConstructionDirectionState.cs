/*
 * Keeps the tile that the built rail leads to and turns it back into a
 * MapObjectComponentConstructionDirection for its map object.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
[Serializable]
public class MapObjComponentConstructionDirectionState : MapObjectComponentState {
	/// <summary>
	/// The tile the built rail leads to.
	/// </summary>
	public GridPosition nextGrid;

	/// <summary>
	/// The state is made from a grid position alone, so it starts from new instance data rather
	/// than data passed in.
	/// </summary>
	public MapObjComponentConstructionDirectionState(GridPosition nextGrid) : base(new InstanceComponentData()) {
		this.nextGrid = nextGrid;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		// Only map objects qualify; for any other entity the type name is logged and null is
		// returned.
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentConstructionDirection(this, (MapObject)obj);
		}
	}
}
}
