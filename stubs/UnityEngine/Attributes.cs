// Stand-in of the Unity engine (not the engine): the attributes the game's scripts carry, plus Serialization and Assertions.
using System;

namespace UnityEngine
{
    /// <summary>Serializes a non-public field (Instantiate copies it; the stand-in fills it when it builds objects).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Base of the attributes that change how the editor shows a field.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }

    /// <summary>In the editor, the script also runs outside play mode; nothing changes in the stand-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute
    {
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4,
    }

    /// <summary>
    /// Marks a static method to call at startup; StandIn.Engine.RunInitializeOnLoadMethods calls them
    /// (AfterSceneLoad ones once the first scene is loaded).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute()
        {
            loadType = RuntimeInitializeLoadType.AfterSceneLoad;
        }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        public RuntimeInitializeLoadType loadType { get; }
    }

    /// <summary>Layer names and their indexes: Unity's built-in ones plus the ones the game's code names.</summary>
    public struct LayerMask
    {
        private static readonly string[] LayerNames = CreateLayerNames();

        /// <summary>Layer index of a name, -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(LayerNames, layerName);

        private static string[] CreateLayerNames()
        {
            var names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            // The project's own layers that the code asks for by name (their editor numbering is not known).
            names[8] = "Terrain";
            names[9] = "Minimap";
            names[10] = "Overlay";
            return names;
        }
    }
}

namespace UnityEngine.Serialization
{
    /// <summary>Unity's attribute for a field saved under an older name (the namespace is imported by the code, the attribute not used).</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Unity's assertion helpers (imported by the code, none called).</summary>
    public static class Assert
    {
    }
}
