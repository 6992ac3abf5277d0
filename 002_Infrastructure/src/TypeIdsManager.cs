using System.Collections.Generic;
using RalsaNo.State;

namespace Infrastructure
{
    /// <summary>
    /// Hands out the numeric ids of types and remembers them in its saved state, so an id stored
    /// in a save always names the same section and key. New keys get the next free id, starting
    /// at 1.
    /// </summary>
    public class TypeIdsManager
    {
        private readonly TypeIdsManagerState state;

        public TypeIdsManager(TypeIdsManagerState state)
        {
            this.state = state;
        }

        /// <summary>
        /// The id of the key in the section, given out now if the key is new.
        /// </summary>
        public int GetId(string section, string key)
        {
            if (!state.idsPerSection.TryGetValue(section, out Dictionary<string, int> ids))
            {
                ids = new Dictionary<string, int>();
                state.idsPerSection[section] = ids;
            }
            if (!ids.TryGetValue(key, out int id))
            {
                id = ++state.lastId;
                ids[key] = id;
            }
            return id;
        }

        /// <summary>
        /// The key that was given the id in the section, even if the data no longer has that
        /// key; null when the id was never given out there.
        /// </summary>
        public string GetKey(string section, int id)
        {
            if (state.idsPerSection.TryGetValue(section, out Dictionary<string, int> ids))
            {
                foreach (var pair in ids)
                {
                    if (pair.Value == id)
                    {
                        return pair.Key;
                    }
                }
            }
            return null;
        }
    }
}
