using System.Collections.Generic;

namespace Infrastructure
{
    /// <summary>
    /// Something marked with string tags from config, which filters test.
    /// </summary>
    public interface IHasTags
    {
        bool HasTag(string tag);

        /// <summary>
        /// Whether at least one of the given tags is present.
        /// </summary>
        bool HasAnyTag(HashSet<string> tags);
    }
}
