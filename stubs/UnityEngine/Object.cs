// Stand-in of the Unity engine (not the engine): UnityEngine.Object with Unity's null semantics, Destroy and Instantiate.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>Editor visibility and saving flags; kept, with no effect here.</summary>
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
    }

    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and converts to false,
    /// as in Unity (the ?. and ?? operators still see the C# reference, as in Unity).
    /// </summary>
    public class Object
    {
        private static int nextInstanceId = 1;

        private int instanceId;
        private string m_Name;

        /// <summary>Set once the object is destroyed; from then on it equals null.</summary>
        internal bool isDestroyed;

        public Object()
        {
            instanceId = nextInstanceId++;
        }

        /// <summary>Gives an id to an object made without running its constructor.</summary>
        internal void EnsureInstanceId()
        {
            if (instanceId == 0)
            {
                instanceId = nextInstanceId++;
            }
        }

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value;
        }

        public HideFlags hideFlags { get; set; }

        /// <summary>Destroys the object at the end of the current frame (after OnDisable/OnDestroy for scene objects).</summary>
        public static void Destroy(Object obj)
        {
            Engine.ScheduleDestroy(obj, 0f);
        }

        /// <summary>Keeps the object's root game object alive when another scene is loaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            Engine.MarkDontDestroyOnLoad(target);
        }

        public static T Instantiate<T>(T original) where T : Object =>
            (T)Engine.Clone(original, null, true, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Engine.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Engine.Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Engine.Clone(original, parent, true, position, rotation);

        /// <summary>A shallow copy of a non-scene asset (material, texture, scriptable object...).</summary>
        internal Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.isDestroyed = false;
            copy.instanceId = nextInstanceId++;
            return copy;
        }

        private static bool IsAlive(Object o) => !o.isDestroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null;
            bool yNull = (object)y == null;
            if (xNull && yNull)
            {
                return true;
            }
            if (yNull)
            {
                return !IsAlive(x);
            }
            if (xNull)
            {
                return !IsAlive(y);
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => (object)exists != null && IsAlive(exists);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";
    }
}
