/*
 * Builds the shared storage Inventory once from its serializable state and exposes it through
 * SharedStorage.
 */
using RalsaNo.State;
using System;

namespace RalsaNo
{
	public class SharedStorageManager
	{
		[Serializable]
		public class State
		{
			public InventoryState sharedStorageState;

			public State()
			{
				sharedStorageState = new InventoryState();
			}
		}

		protected MapInstance map;
		protected State state;

		public Inventory SharedStorage { get; protected set; }

		public SharedStorageManager(State state, MapInstance map)
		{
			this.map = map;
			this.state = state;

			SharedStorage = new Inventory(state.sharedStorageState);
		}
	}
}
