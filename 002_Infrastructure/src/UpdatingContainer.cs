using System;
using System.Collections.Generic;
using RalsaNo;

namespace Infrastructure
{
    /// <summary>
    /// A list container whose entries are refreshed by an update function (e.g. item counts set
    /// into the entries' texts) each time the contents are read.
    /// </summary>
    public class UpdatingContainer<T> : MyContainer<T> where T : IIdentifiable
    {
        private readonly Action<UpdatingContainer<T>> update;
        private bool updating;

        public UpdatingContainer(Action<UpdatingContainer<T>> update)
        {
            this.update = update;
        }

        public override IEnumerator<T> GetEnumerator()
        {
            // The update function reads the contents itself, so it is not run again from there.
            if (!updating)
            {
                updating = true;
                try
                {
                    update(this);
                }
                finally
                {
                    updating = false;
                }
            }
            return base.GetEnumerator();
        }
    }
}
