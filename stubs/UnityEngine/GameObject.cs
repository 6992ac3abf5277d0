// Stand-in of the Unity engine (not the engine): GameObject, its components, active state, tag and layer.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// An object of the scene (or of a prefab, when it is not in the scene): a Transform plus components.
    /// Messages (Awake, OnEnable, ...) reach its MonoBehaviours only while it is in the scene and active in the hierarchy.
    /// </summary>
    public sealed class GameObject : Object
    {
        private Transform m_Transform;
        private bool m_ActiveSelf = true;
        private string m_Tag = "Untagged";
        private int m_Layer;

        /// <summary>All components, the Transform first.</summary>
        internal readonly List<Component> components = new List<Component>();

        /// <summary>False for prefabs and placeholder assets, which never get messages.</summary>
        internal bool inScene;

        /// <summary>Kept when another scene loads (set on roots by DontDestroyOnLoad).</summary>
        internal bool dontDestroyOnLoad;

        /// <summary>Destroy was called; it takes effect at the end of the frame.</summary>
        internal bool pendingDestroy;

        public GameObject(string name) : this(name, false, !Engine.CreatingPrefab)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool rectTransform, bool inScene)
        {
            base.name = name;
            this.inScene = inScene;
            m_Transform = (Transform)Engine.NewComponent(rectTransform ? typeof(RectTransform) : typeof(Transform), this);
            components.Add(m_Transform);
            if (inScene)
            {
                Engine.RegisterGameObject(this);
            }
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf)
                {
                    return false;
                }
                Transform parent = m_Transform.parent;
                return (object)parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public string tag
        {
            get => m_Tag;
            set => m_Tag = value;
        }

        public int layer
        {
            get => m_Layer;
            set => m_Layer = value;
        }

        /// <summary>Activates or deactivates the object; OnEnable/OnDisable (and a first Awake) run on what changes state.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            Engine.ActiveInHierarchyChanged(this, wasActive);
        }

        /// <summary>Sets activeSelf without sending messages (used while the stand-in builds objects).</summary>
        internal void SetActiveSelfSilently(bool value)
        {
            m_ActiveSelf = value;
        }

        internal void ReplaceTransform(Transform newTransform)
        {
            components[components.IndexOf(m_Transform)] = newTransform;
            m_Transform = newTransform;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component; on an active scene object its Awake, then OnEnable, run at once.</summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    Engine.SwapToRectTransform(this);
                    return m_Transform;
                }
                Debug.LogWarning($"Can't add component '{componentType.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            Component component = Engine.NewComponent(componentType, this);
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        /// <summary>First T on this object or its descendants, depth first; inactive objects only when asked.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return default;
            }
            T own = GetComponent<T>();
            if (own != null)
            {
                return own;
            }
            foreach (Transform child in m_Transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            CollectInChildren(result, includeInactive);
            return result.ToArray();
        }

        private void CollectInChildren<T>(List<T> result, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            result.AddRange(GetComponents<T>());
            foreach (Transform child in m_Transform.children)
            {
                child.gameObject.CollectInChildren(result, includeInactive);
            }
        }

        /// <summary>First T on this object or its ancestors.</summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = m_Transform; (object)t != null; t = t.parent)
            {
                GameObject go = t.gameObject;
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                T found = go.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>The first active scene object with the tag, or null.</summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Engine.SceneGameObjects)
            {
                if (go.m_Tag == tag && go.activeInHierarchy)
                {
                    return go;
                }
            }
            return null;
        }
    }
}
