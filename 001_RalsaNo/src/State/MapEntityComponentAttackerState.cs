using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
[Serializable]
public class MapEntityComponentAttackerState : TypedMapEntityComponentState {
	/// <summary>
	/// Game time from which the next attack may start; 0 lets a new attacker fire at once.
	/// </summary>
	public float nextAttack;

	public MapEntityComponentAttackerState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapEntity)) {
			Debug.LogException(new LoggedException("Creating MapEntityComponent without a map entity but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapEntityComponentAttacker(this, (MapEntity)obj);
		}
	}
}
}
