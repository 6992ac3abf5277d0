// Stand-in of the Unity engine (not the engine): Component, Behaviour and MonoBehaviour (coroutines, message state).
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        private GameObject m_GameObject;

        public Component()
        {
            m_GameObject = Engine.ConstructingOwner;
        }

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        internal void AttachTo(GameObject owner)
        {
            m_GameObject = owner;
        }

        /// <summary>The game object's name, as in Unity.</summary>
        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if (m_GameObject != null)
                {
                    m_GameObject.name = value;
                }
                else
                {
                    base.name = value;
                }
            }
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component
    {
        private bool m_Enabled = true;

        /// <summary>Enabling or disabling an active scene MonoBehaviour runs OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                Engine.EnabledChanged(this);
            }
        }

        internal void SetEnabledSilently(bool value)
        {
            m_Enabled = value;
        }
    }

    /// <summary>
    /// Base of the game's scripts. The engine calls their Awake, OnEnable, Start, Update, LateUpdate, OnDisable and
    /// OnDestroy methods (found by name, any visibility) and runs their coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Awake has run.</summary>
        internal bool awoken;

        /// <summary>OnEnable has run and OnDisable not since: the script is live.</summary>
        internal bool enabledNotified;

        /// <summary>Start has run (or was started).</summary>
        internal bool started;

        /// <summary>
        /// Runs the routine up to its first yield now; it continues in later frames.
        /// Null (with an error logged) when the game object is inactive, as in Unity.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: routine is null");
                return null;
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }
    }
}
