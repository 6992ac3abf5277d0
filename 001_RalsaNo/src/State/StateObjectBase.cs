/*
 * Base class for state objects with a lazily assigned string key: reading Key calls SetId whenever
 * the stored id is null or empty.
 */
using System;
using Infrastructure;

namespace RalsaNo.State
{
    [Serializable]
    public abstract class StateObjectBase : IIdentifiable
    {
        private string id;

        public virtual string Key
        {
            get
            {                
                if(String.IsNullOrEmpty(id))
                {
                    SetId();
                }
                return id; 
            }
            protected set
            {
                id = value; 
            }
        }

        /// <summary>
        /// Implementations must assign Key here; if they don't, every read calls SetId again and
        /// returns the empty id.
        /// </summary>
        protected abstract void SetId();
    }
}
