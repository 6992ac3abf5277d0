/*
 * Saved transport system state: the cart set, time since the last tick and the next cart id, which
 * starts at 1.
 */
using System.Collections.Generic;
using System;

namespace RalsaNo.State
{
    [Serializable]
    public class TransportSystemState
    {
        public HashSet<TransportSystemCartState> carts;        
        public float timeSinceTick;
        public uint nextCartId;

        public TransportSystemState()
        {
            carts = new HashSet<TransportSystemCartState>();
            timeSinceTick = 0f;
            nextCartId = 1;
        }
    }
}
