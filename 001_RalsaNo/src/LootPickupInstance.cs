/*
 * Wraps a serializable loot state, holding a position and one item stack, with a live
 * ItemInstance, a cached grid cell and a pickup timeout. The grid position is computed once in the
 * constructor from the world position. GetState returns the same state object the loot system uses
 * as the key when removing saved pickups.
 */
using System;
using System.Diagnostics;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace RalsaNo
{
    public class LootPickupInstance : IHasGridPosition, IHasWorldPosition
    {
        [Serializable]
        public class State
        {
            public WorldPosition pos;
            public ItemInstanceState items;
        }
        
        protected State state;
        
        public WorldPosition WorldPosition => state.pos;
        public GridPosition GridPosition { get; protected set; }

        public ItemInstance Items { get; protected set; }
        /// <summary>
        /// The loot system compares this with unscaled time and allows pickup once it is no longer
        /// greater than the current time.
        /// </summary>
        public float Timeout { get; set; }
        
        public LootPickupInstance(State state, float timeOut)
        {
            this.state = state;
            Items = new ItemInstance(state.items);
            GridPosition = state.pos.ToGridPosition();
            Timeout = timeOut;
        }

        public State GetState()
        {
            return state;
        }
    }
}
