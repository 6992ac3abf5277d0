using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo.State {
[Serializable]
public class MapObjectComponentEnemySpawnerState : MapObjectComponentState {
	/// <summary>
	/// Generated on the first InitAfterCaching and kept, so a load reuses the same raids.
	/// </summary>
	public MapRaidPlan.State raidPlan;
	public float spawnerTime;

	public MapObjectComponentEnemySpawnerState(InstanceComponentData data) : base(data) {}

	public override GameComponent CreateComponent(GameEntity obj) {
		if (!(obj is MapObject)) {
			Debug.LogException(new LoggedException("Creating MapObjectComponent without a map object but a {0}", obj.GetType().Name));
			return null;
		} else {
			return new MapObjectComponentEnemySpawner(this, (MapObject)obj);
		}
	}
}
}
