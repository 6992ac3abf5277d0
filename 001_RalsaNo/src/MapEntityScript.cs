using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    /// <summary>
    /// Script on the displayed object of a map entity: links the object to its entity and display
    /// instance. Subclasses subscribe to what they show in Register; Unregister runs when the
    /// object is destroyed.
    /// </summary>
    public class MapEntityScript : MonoBehaviour, IMapEntityScript, IClickableMapScript
    {
        protected IDisplayedEntity entity;
        protected IDisplayInstance displayInstance;

        /// <summary>
        /// The entity as a map entity; null for displayed entities that are not map entities.
        /// </summary>
        public virtual IMapEntity MapEntity => entity as IMapEntity;

        public MonoBehaviour MonoBehaviour => this;

        public virtual void Initialize(IDisplayInstance displayInstance, IDisplayedEntity entity)
        {
            this.displayInstance = displayInstance;
            this.entity = entity;
            Register();
        }

        protected virtual void Register()
        {
        }

        protected virtual void Unregister()
        {
        }

        protected void OnDestroy()
        {
            Unregister();
        }
    }
}
