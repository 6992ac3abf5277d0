using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
[Serializable]
public class MapEntityComponentDefendAiState : MapEntityComponentState {
	/// <summary>
	/// The attack task the AI gave, or null when it gave none.
	/// </summary>
	public MapEntityComponentRefState currentTask;

	public MapEntityComponentDefendAiState(InstanceComponentData data) : base(data.subComponents) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapEntity)) {
			Debug.LogException(new LoggedException("Creating MapEntityComponent without a map entity but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapEntityComponentDefendAi(this, (MapEntity)obj);
		}
	}
}
}
