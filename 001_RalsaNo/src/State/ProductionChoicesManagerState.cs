/*
 * Saved production selections, created as an empty nested dictionary.
 */
using System;
using System.Collections.Generic;

namespace RalsaNo.State
{
    [Serializable]
    public class ProductionChoicesManagerState
    {
        /// <summary>
        /// Keyed first by a uint id, then by a string, with each entry holding a component
        /// reference state.
        /// </summary>
        public Dictionary<uint, Dictionary<string, MapEntityComponentRefState>> selectedProductions;

        public ProductionChoicesManagerState()
        {
            selectedProductions = new Dictionary<uint, Dictionary<string, MapEntityComponentRefState>>();            
        }
    }
}
