using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Put on an entity prefab to name the renderer whose material gets the entity's texture
    /// (IEntityRandomTextureDisplay); the prefab's shared material is the template.
    /// </summary>
    public class MapEntityRendererRefs : MonoBehaviour
    {
        [SerializeField]
        protected Renderer mainRenderer = default;

        public Renderer Renderer => mainRenderer;
    }
}
