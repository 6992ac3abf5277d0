using System;

namespace Infrastructure
{
    /// <summary>
    /// Something shown in the UI that tells its display when its values change.
    /// </summary>
    public interface IUpdating
    {
        event Action onUpdated;
    }
}
