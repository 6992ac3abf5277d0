using RalsaNo.State;

namespace Infrastructure
{
    /// <summary>
    /// Hands out unique ids for map objects (or units): 1, 2, 3, ... Ids are never reused, and
    /// the counter lives in the saved state, so a loaded game goes on after the last id it gave.
    /// 0 is never handed out, so it can stand for "no id".
    /// </summary>
    public class ObjectIdsManager
    {
        private readonly ObjectIdsManagerState state;

        public ObjectIdsManager(ObjectIdsManagerState state)
        {
            this.state = state;
        }

        public uint GetNextId()
        {
            state.lastId++;
            return state.lastId;
        }
    }
}
