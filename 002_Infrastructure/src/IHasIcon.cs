using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Something shown with an icon sprite in the UI.
    /// </summary>
    public interface IHasIcon
    {
        Sprite Icon { get; }
    }
}
