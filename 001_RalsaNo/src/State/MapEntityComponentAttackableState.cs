/*
 * Holds the saved data of a MapEntityComponentAttackable and rebuilds that component from it for
 * the entity the state belongs to.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
[Serializable]
public class MapEntityComponentAttackableState : TypedMapEntityComponentState {
	public MapEntityComponentAttackableState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		// Entities of any other kind get no component: the mismatch is logged and null is
		// returned.
		if (!(obj is MapEntity)) {
			Debug.LogException(new LoggedException("Creating MapEntityComponent without a map entity but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapEntityComponentAttackable(this, (MapEntity)obj);
		}
	}
}
}
