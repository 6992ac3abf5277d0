/*
 * Saved state of a MapObjectComponentConstructionYard, built from instance data and turned back
 * into that component for its map object by CreateComponent.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
[Serializable]
public class MapObjectComponentConstructionYardState : MapObjectComponentState {
	public MapObjectComponentConstructionYardState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		// Other entity kinds are logged and get null instead of a component.
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentConstructionYard(this, (MapObject)obj);
		}
	}
}
}
