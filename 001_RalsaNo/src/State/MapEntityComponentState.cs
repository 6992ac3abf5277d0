using System;
using System.Collections.Generic;
using Infrastructure;

namespace RalsaNo.State {
/// <summary>
/// Base for the states of components of map entities (MapEntityComponent). Subclasses rebuild
/// their component in CreateComponent.
/// </summary>
[Serializable]
public abstract class MapEntityComponentState : GameComponentState {
	protected MapEntityComponentState(List<GameComponentState> subComponents) : base(subComponents) {}
}
}
