using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
/// <summary>
/// An order to attack: the attacker component and the attacked component are kept as references
/// and resolved after load.
/// </summary>
[Serializable]
public class MapEntityComponentAttackTaskState : TypedMapEntityComponentState {
	public MapEntityComponentRefState attackerRef;
	public MapEntityComponentRefState targetRef;
	/// <summary>
	/// Whether the attacker should follow its target. The AI systems pass false and do their own
	/// chasing; nothing reads it yet.
	/// </summary>
	public bool followTarget;

	public MapEntityComponentAttackTaskState(MapEntityComponentRefState attackerRef, MapEntityComponentRefState targetRef, bool followTarget = false) : base(new InstanceComponentData()) {
		this.attackerRef = attackerRef;
		this.targetRef = targetRef;
		this.followTarget = followTarget;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapEntity)) {
			Debug.LogException(new LoggedException("Creating MapEntityComponent without a map entity but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapEntityComponentAttackTask(this, (MapEntity)obj);
		}
	}
}
}
