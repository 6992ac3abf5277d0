namespace Infrastructure
{
    /// <summary>
    /// Holds the type-level components of a type (TypeComponent subclasses such as weapon or
    /// build-mode settings): one set shared by every object of the type. The components keep
    /// nothing in saves.
    /// </summary>
    public class TypeEntity : GameEntity
    {
        public TypeBase Type { get; }

        public TypeEntity(TypeBase type) : base(new GameEntityState(0, null))
        {
            Type = type;
        }
    }
}
