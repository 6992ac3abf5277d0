using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
/// <summary>
/// A piece of the city edge: which neighbours it connects to, the shape chosen for them and the
/// prefab size in tiles.
/// </summary>
[Serializable]
public class MapObjectComponentEdgeDisplayState : MapObjectComponentState {
	public ConnectionDirections directions;
	public int shapeIndex;
	public int prefabSize;
	/// <summary>
	/// 0 until the component picks a prefab variant; then the chosen variant, kept so the edge
	/// looks the same after a load.
	/// </summary>
	public byte prefabVariantNum;

	public MapObjectComponentEdgeDisplayState(ConnectionDirections directions, int shapeIndex, int prefabSize) : base(new InstanceComponentData()) {
		this.directions = directions;
		this.shapeIndex = shapeIndex;
		this.prefabSize = prefabSize;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentEdgeDisplay(this, (MapObject)obj);
		}
	}
}
}
