// Stand-in of the Unity engine (not the engine): the camera. Nothing is rendered; the camera's projection is real:
// a perspective (or orthographic) view from its transform, looking along transform.forward, with which the game
// turns screen points into rays and world points into screen points.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float? aspectOverride;

        /// <summary>
        /// The first enabled camera on an active object tagged "MainCamera", or null when there is none.
        /// </summary>
        public static Camera main
        {
            get
            {
                GameObject tagged = GameObject.FindGameObjectWithTag("MainCamera");
                if (tagged == null)
                {
                    return null;
                }
                foreach (Camera camera in tagged.GetComponents<Camera>())
                {
                    if (camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>Vertical field of view in degrees (perspective cameras).</summary>
        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        /// <summary>Half the height of the view in world units (orthographic cameras).</summary>
        public float orthographicSize { get; set; } = 5f;

        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>The texture the camera renders into; null for the screen.</summary>
        public RenderTexture targetTexture { get; set; }

        /// <summary>Width / height of the view: that of the target (texture or screen) unless set.</summary>
        public float aspect
        {
            get { return aspectOverride ?? (float)pixelWidth / pixelHeight; }
            set { aspectOverride = value; }
        }

        /// <summary>Width in pixels of what the camera renders into.</summary>
        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        /// <summary>Height in pixels of what the camera renders into.</summary>
        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        /// <summary>Renders the camera's view now; there is no renderer, so nothing is drawn.</summary>
        public void Render()
        {
        }

        /// <summary>
        /// The ray from the near plane through a screen point (pixels from the bottom left; z is ignored).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            float ndcX = pos.x / pixelWidth * 2f - 1f;
            float ndcY = pos.y / pixelHeight * 2f - 1f;
            if (orthographic)
            {
                Vector3 origin = t.position
                    + t.right * (ndcX * orthographicSize * aspect)
                    + t.up * (ndcY * orthographicSize)
                    + t.forward * nearClipPlane;
                return new Ray(origin, t.forward);
            }
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            // The point at distance 1 along forward that the screen point sees.
            Vector3 through = t.forward + t.right * (ndcX * tanHalf * aspect) + t.up * (ndcY * tanHalf);
            return new Ray(t.position + through * nearClipPlane, through);
        }

        /// <summary>
        /// The screen position of a world point: x, y in pixels from the bottom left, z the distance in front of
        /// the camera along forward (negative behind it).
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 offset = position - t.position;
            float x = Vector3.Dot(offset, t.right);
            float y = Vector3.Dot(offset, t.up);
            float depth = Vector3.Dot(offset, t.forward);
            float ndcX, ndcY;
            if (orthographic)
            {
                ndcX = x / (orthographicSize * aspect);
                ndcY = y / orthographicSize;
            }
            else
            {
                float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                ndcX = x / (depth * tanHalf * aspect);
                ndcY = y / (depth * tanHalf);
            }
            return new Vector3((ndcX + 1f) * 0.5f * pixelWidth, (ndcY + 1f) * 0.5f * pixelHeight, depth);
        }

        /// <summary>A viewport point (0..1 across and up) in screen pixels; z is kept.</summary>
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }
    }
}
