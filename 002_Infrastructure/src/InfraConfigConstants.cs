namespace Infrastructure
{
    /// <summary>
    /// Config property names the infrastructure itself reads.
    /// </summary>
    public static class InfraConfigConstants
    {
        /// <summary>
        /// Names the class to instantiate for a component, display, action and the like.
        /// </summary>
        public static readonly string PropertyClass = "class";

        /// <summary>
        /// The child of a type entry that lists its components.
        /// </summary>
        public static readonly string PropertyComponents = "components";

        /// <summary>
        /// A set of tags on a type entry.
        /// </summary>
        public static readonly string PropertyTags = "tags";
    }
}
