using System;
using Infrastructure;

namespace RalsaNo.State {
/// <summary>
/// Reference to a component of a map object or a unit: the object reference plus the kind of
/// entity, which tells MapInstance whether to look in the objects or the units manager. A
/// componentId of 0 refers to the entity itself (MapEntity.GetObjectRef).
/// </summary>
[Serializable]
public class MapEntityComponentRefState : MapObjectComponentRefState {
	public MapEntityClassEnum entityType;

	public MapEntityComponentRefState(uint componentId, uint objectId, MapEntityClassEnum entityType) : base(componentId, objectId) {
		this.entityType = entityType;
	}
}
}
