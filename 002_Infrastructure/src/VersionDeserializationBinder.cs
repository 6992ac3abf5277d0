using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Infrastructure
{
    /// <summary>
    /// Binder for the save files (BinaryFormatter): a saved type that belongs to the game's
    /// assembly is looked up in the current game assembly whatever assembly version (or game
    /// build) wrote it, so saves stay loadable after an update. This also holds for the game
    /// types inside generic type names, e.g. List&lt;GridPosition&gt;. Other types are bound only
    /// when they are what a save holds besides the game's types: primitives, strings, enums and
    /// the core collections of them; any other type is refused, so a file cannot make the
    /// formatter build it.
    /// </summary>
    public class VersionDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Names the game's assembly has had: its current name and Unity's name for game scripts.
        /// </summary>
        private static readonly string[] gameAssemblyNames = { typeof(VersionDeserializationBinder).Assembly.GetName().Name, "Assembly-CSharp" };

        private static readonly Regex gameAssemblyInTypeName = new Regex(
            @"(?<=, )(" + string.Join("|", Array.ConvertAll(gameAssemblyNames, Regex.Escape)) + @")(, (Version|Culture|PublicKeyToken)=[^,\]]*)*");

        private static readonly Type[] allowedCoreTypes = { typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid) };

        /// <summary>
        /// Core generic types a save holds: the collections, and the comparers a dictionary or
        /// set stores with itself.
        /// </summary>
        private static readonly Type[] allowedCoreGenerics =
        {
            typeof(List<>), typeof(Dictionary<,>), typeof(HashSet<>), typeof(Queue<>), typeof(Stack<>), typeof(KeyValuePair<,>), typeof(Nullable<>),
            EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition(),
            EqualityComparer<object>.Default.GetType().GetGenericTypeDefinition(),
            EqualityComparer<DayOfWeek>.Default.GetType().GetGenericTypeDefinition()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            string currentAssembly = typeof(VersionDeserializationBinder).Assembly.FullName;
            string fixedTypeName = gameAssemblyInTypeName.Replace(typeName, currentAssembly);

            if (Array.IndexOf(gameAssemblyNames, new AssemblyName(assemblyName).Name) >= 0)
            {
                return Allowed(Type.GetType(fixedTypeName + ", " + currentAssembly), typeName);
            }
            return Allowed(Type.GetType(fixedTypeName + ", " + assemblyName), typeName);
        }

        private static Type Allowed(Type type, string typeName)
        {
            if (type == null || !IsAllowed(type))
            {
                throw new SerializationException("Type not allowed in a save: " + typeName);
            }
            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.HasElementType)
            {
                return IsAllowed(type.GetElementType());
            }
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                return (definition.Assembly == typeof(VersionDeserializationBinder).Assembly || Array.IndexOf(allowedCoreGenerics, definition) >= 0)
                    && Array.TrueForAll(type.GetGenericArguments(), IsAllowed);
            }
            return type.Assembly == typeof(VersionDeserializationBinder).Assembly || type.IsPrimitive || type.IsEnum
                || Array.IndexOf(allowedCoreTypes, type) >= 0;
        }
    }
}
