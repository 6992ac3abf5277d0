using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Something whose icon carries a level badge (for example item tiers); LevelIcon is that
    /// badge and may be null.
    /// </summary>
    public interface IHasLevelIcon
    {
        Sprite LevelIcon { get; }
    }
}
