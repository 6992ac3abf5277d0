/*
 * Wraps a construction-direction state and exposes the next grid position it stores through
 * NextGrid.
 */
using RalsaNo.State;
namespace RalsaNo
{
	using Infrastructure;
	using UnityEngine;
	public class MapObjectComponentConstructionDirection : MapObjectComponent, IRemoveAfterInit, IMapEntityComponent, IGameComponent
	{
		public GridPosition NextGrid => State.nextGrid;
		MapObjComponentConstructionDirectionState State => (MapObjComponentConstructionDirectionState)state;

		public MapObjectComponentConstructionDirection(MapObjComponentConstructionDirectionState state, MapObject obj) :
			base(state, obj)
		{
		}


		/// <summary>
		/// Explicit interface implementation that answers IMapEntityComponent.EntityId with the
		/// base component's EntityId.
		/// </summary>
		uint IMapEntityComponent.EntityId => base.EntityId;
	}
}
