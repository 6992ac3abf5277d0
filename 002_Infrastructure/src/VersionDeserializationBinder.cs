using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace Infrastructure
{
    /// <summary>
    /// Binder for the save files (BinaryFormatter): a saved type that belongs to the game's
    /// assembly is looked up in the current game assembly whatever assembly version (or game
    /// build) wrote it, so saves stay loadable after an update. This also holds for the game
    /// types inside generic type names, e.g. List&lt;GridPosition&gt;. Other types are left to the
    /// formatter's own lookup.
    /// </summary>
    public class VersionDeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Names the game's assembly has had: its current name and Unity's name for game scripts.
        /// </summary>
        private static readonly string[] gameAssemblyNames = { typeof(VersionDeserializationBinder).Assembly.GetName().Name, "Assembly-CSharp" };

        private static readonly Regex gameAssemblyInTypeName = new Regex(
            @"(?<=, )(" + string.Join("|", Array.ConvertAll(gameAssemblyNames, Regex.Escape)) + @")(, (Version|Culture|PublicKeyToken)=[^,\]]*)*");

        public override Type BindToType(string assemblyName, string typeName)
        {
            string currentAssembly = typeof(VersionDeserializationBinder).Assembly.FullName;
            string fixedTypeName = gameAssemblyInTypeName.Replace(typeName, currentAssembly);

            if (Array.IndexOf(gameAssemblyNames, new AssemblyName(assemblyName).Name) >= 0)
            {
                return Type.GetType(fixedTypeName + ", " + currentAssembly);
            }
            if (fixedTypeName != typeName)
            {
                return Type.GetType(fixedTypeName + ", " + assemblyName);
            }
            return null;
        }
    }
}
