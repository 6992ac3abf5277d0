using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo.State {
/// <summary>
/// Carries the state of a component for the finished building while it is under construction
/// (a sub-component of the under-construction component); on completion the carried state is
/// added to the new building.
/// </summary>
[Serializable]
public class ConstructionInfoComponentState : GameComponentState {
	public MapObjectComponentState infoComponentState;

	public ConstructionInfoComponentState(MapObjectComponentState infoComponentState) : base(new List<GameComponentState>()) {
		this.infoComponentState = infoComponentState;
	}

	public override GameComponent CreateComponent(GameEntity obj) {
		return new ConstructionInfoComponent(this, obj);
	}
}
}
