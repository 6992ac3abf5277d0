using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
/// <summary>
/// Health is kept as a fraction of the maximum, so a changed maximum scales current health.
/// </summary>
[Serializable]
public class MapEntityComponentHealthState : TypedMapEntityComponentState {
	public float healthPercent;

	public MapEntityComponentHealthState(InstanceComponentData data) : base(data) {
		// New entities start at full health.
		healthPercent = 1f;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapEntity)) {
			Debug.LogException(new LoggedException("Creating MapEntityComponent without a map entity but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapEntityComponentHealth(this, (MapEntity)obj);
		}
	}
}
}
