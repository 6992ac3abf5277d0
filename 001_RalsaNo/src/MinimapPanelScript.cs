using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static RalsaNo.InputManager;

namespace RalsaNo
{
    /// <summary>
    /// The minimap panel script
    /// </summary>
    public class MinimapPanelScript :
        MonoBehaviour,
        IPointerDownHandler,
        IDragHandler
    {
        [SerializeField]
        private RectTransform minimapContainer = default;
        [SerializeField]
        private RawImage minimapImage = default;
        [SerializeField]
        private Camera minimapCamera = default;

        /// <summary>
        /// Minimap rect transform
        /// </summary>
        private RectTransform minimapImageRectTransform;

        /// <summary>
        /// A reference to the city map
        /// </summary>
        private MapInstance map;

        /// <summary>
        /// A save to the pubsub manager
        /// </summary>
        private PubsubManager pubsub;

        /// <summary>
        /// A reference to the main camera
        /// </summary>
        private CameraScript mainCamera;


        #region Instance

        /// <summary>
        /// The instance of this script
        /// </summary>
        public static MinimapPanelScript Instance
        {
            get;
            protected set;
        }

        #endregion


        #region MonoBehaviour methods

        /// <summary>
        /// Awake
        /// </summary>
        private void Awake()
        {
            // Awake runs before Initialize, so the minimap camera is found by tag and always
            // replaces the serialized value; a scene with no object tagged "MinimapCam" throws
            // here.
            minimapCamera = GameObject.FindGameObjectWithTag("MinimapCam").GetComponent<Camera>();
        }

        /// <summary>
        /// On Destroy - remove signal listeners
        /// </summary>
        private void OnDestroy()
        {
            // remove signal listeners
            if (pubsub != null)
            {
                // Unsubscribing keeps the pubsub from holding a destroyed panel and calling
                // CityMapSet on it after the scene is torn down.
                pubsub.cityMapSet -= CityMapSet;
            }
        }

        #endregion


        #region IPointerDownHandler implementation

        /// <summary>
        /// Move the camera or build the currently selected tool to the clicked point on the minimap
        /// </summary>
        /// <param name="eventData">The event data</param>
        public void OnPointerDown(PointerEventData eventData)
        {
            // The world position is worked out before the button check, so a middle click still
            // does the conversion but has no effect.
            WorldPosition worldPos = GetClickedWorldPosition(eventData);
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // The left button only pans the camera.
                mainCamera.PositionCamera(worldPos);
            }
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // The right button is passed to the input manager as if it were a right click on
                // the world at that point.
                SystemsManager.Instance.InputManager.HandleMinimapMouseClick(RightMouseButton, worldPos);
            }
        }


        #endregion

        #region IDragHandler implementation

        /// <summary>
        /// Move the camera
        /// </summary>
        /// <param name="eventData">The event data</param>
        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // Only a left-button drag pans, which matches OnPointerDown, so a right drag does
                // not repeat the input manager call.
                WorldPosition worldPos = GetClickedWorldPosition(eventData);
                mainCamera.PositionCamera(worldPos);
            }
        }

        #endregion

        /// <summary>
        /// Rotate the map
        /// </summary>
        public void Update()
        {
            // Update can run before Initialize has set the camera; returning early also avoids
            // touching minimapImageRectTransform, which is set in that same call.
            if (mainCamera == null)
            {
                return;
            }

            // Rotate minimap parent to keep facing towards the top of this control
            Vector3 forward = mainCamera.transform.forward;
            // Flattening to the ground plane keeps a tilted camera from shrinking the heading; a
            // camera looking straight down gives a zero vector and an angle of 0.
            forward.y = 0f;
            // The angle is measured around the up axis, in degrees in the range -180 to 180, so
            // the image turns with the camera heading.
            float angle = Vector3.SignedAngle(Vector3.forward, forward, Vector3.up);
            minimapImageRectTransform.localEulerAngles = new Vector3(0f, 0f, angle);
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="mapManager">An instance of the map manager</param>
        /// <param name="pubsub">An instance of the pubsub manager</param>
        /// <param name="mainCamera">The main camera script</param>
        public void Initialize(MapManager mapManager, PubsubManager pubsub, CameraScript mainCamera)
        {
            // Grab the main camera
            this.mainCamera = mainCamera;

            // Grab the pubsub (for event listeners)
            this.pubsub = pubsub;

            // Grab the rect transform of the minimap
            minimapImageRectTransform = minimapImage.GetComponent<RectTransform>();

            // If the city map has already been loaded, do the initialization
            if (mapManager?.CityMap != null)
            {
                // If the map was loaded before this panel, the event has already fired, so the
                // setup is run by hand here.
                CityMapSet(mapManager.CityMap);
            }

            // Listen for the city map being set, to do the initialization there too
            pubsub.cityMapSet += CityMapSet;

            // Instance is set only when Initialize is called, not in Awake, so it is null until
            // then.
            Instance = this;
        }

        /// <summary>
        /// Do the minimap initialization when the map loads
        /// </summary>
        /// <param name="map">An instance of the city map</param>
        public void CityMapSet(MapInstance map)
        {
            this.map = map;

            // The camera is moved to the map's top-right corner at its current height, then pulled
            // back by half of that corner, which puts it over the map centre.
            minimapCamera.transform.position = map.Size.ToWorldTopRight().ToVector3(minimapCamera.transform.position.y);
            minimapCamera.transform.position -= map.Size.ToWorldTopRight().ToVector3(0) / 2.0f;
            // The orthographic size is half the visible height, so it is set to the larger of half
            // the map depth and half the map width over the texture ratio, so the whole map is seen.
            float imgAspectRatio = (float)minimapImage.mainTexture.width / (float)minimapImage.mainTexture.height;
            minimapCamera.orthographicSize = Mathf.Max(minimapCamera.transform.position.z, minimapCamera.transform.position.x / imgAspectRatio);
            ResizeMinimap();
        }

        /// <summary>
        /// Adding an object to the minimap
        /// </summary>
        /// <param name="objToAdd">The RectTransform of the object to add</param>
        /// <param name="worldPosition">The position in world space of the object</param>
        /// <param name="minDistanceFromCorner">The minimum distance from the corner of the minimap to show the object</param>
        public void ThisDoesntWorkWhenRotating_AddObjectToMinimap(RectTransform objToAdd, WorldPosition worldPosition, float minDistanceFromCorner = 0.05f)
        {
            // The clamp keeps the marker at least minDistanceFromCorner from each edge, for
            // example 0.05 keeps it inside 0.05 to 0.95.
            Vector2 minimapPos = WorldToMinimapPointNormalized(worldPosition);
            minimapPos = new Vector2(
                Mathf.Clamp(minimapPos.x, minDistanceFromCorner, 1.0f - minDistanceFromCorner),
                Mathf.Clamp(minimapPos.y, minDistanceFromCorner, 1.0f - minDistanceFromCorner));

            // Add the RectTransform to the minimap container and place it at the minimap position
            objToAdd.SetParent(minimapContainer);
            // Setting both anchors to the same normalized point with a zero offset pins the
            // object's pivot to that spot in the container.
            objToAdd.anchorMin = objToAdd.anchorMax = minimapPos;
            objToAdd.anchoredPosition = Vector3.zero;
        }


        #region Private Methods

        /// <summary>
        /// Get the world position based on the clicked point
        /// </summary>
        /// <param name="eventData"></param>
        /// <returns>The clicked world position</returns>
        protected WorldPosition GetClickedWorldPosition(PointerEventData eventData)
        {
            Vector2 localPos;
            // The local point is measured from the image's pivot, so the half offsets below assume
            // a pivot in the centre.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(minimapImageRectTransform, eventData.position, eventData.pressEventCamera, out localPos);

            // Figure out normalized point clicked
            Vector2 fromImgCorner = new Vector2(
                localPos.x / minimapImageRectTransform.rect.width + 0.5f,
                localPos.y / minimapImageRectTransform.rect.height + 0.5f);

            // Convert that point to world position
            WorldPosition size = map.Size.ToWorldTopRight();
            // The normalized point is scaled by the map size; clicks outside the image give values
            // below 0 or above the map size, and this does not undo the image rotation.
            return new WorldPosition(
                fromImgCorner.x * size.x,
                fromImgCorner.y * size.y);
        }


        /// <summary>
        /// Maximizes the minimap picture to fit the size of the MinimapPanel
        /// </summary>
        private void ResizeMinimap()
        {
            // Both ratios are width over height; the texture is cropped along U by the map ratio,
            // or along V when the map is relatively wider than the texture.
            float imgAspectRatio = (float)minimapImage.mainTexture.width / (float)minimapImage.mainTexture.height;
            float mapAspectRatio = (float)map.Size.x / (float)map.Size.y;
            float aspectRatio = mapAspectRatio / imgAspectRatio;

            // Everything that is over the ratio we want is cut off
            float overflow = (1.0f - aspectRatio) / 2.0f;
            if (aspectRatio > 1.0f)
            {
                // The map fills the texture width, so the top and bottom are cut off instead
                float overflowV = (1.0f - 1.0f / aspectRatio) / 2.0f;
                minimapImage.uvRect = new Rect(0f, overflowV, 1f, 1.0f / aspectRatio);
            }
            else
            {
                minimapImage.uvRect = new Rect(overflow, 0f, aspectRatio, 1f);
            }

            // Grab the width of the container
            float width = minimapContainer.rect.width;

            // To keep the proper aspect ratio, subtract what is over the aspect ratio of the map
            if (map.Size.x >= map.Size.y)
            {
                // For a wide map, width/mapAspectRatio is the wanted height, and half the
                // difference goes on each of the top and bottom; for a width of 300 and a ratio of
                // 2 the offsets are 75 and -75.
                minimapImageRectTransform.offsetMin = new Vector2(0, (width - width / mapAspectRatio) / 2.0f);
                minimapImageRectTransform.offsetMax = new Vector2(0, (width / mapAspectRatio - width) / 2.0f);
            }
            else
            {
                // For a tall map the width is reduced the same way, keeping the height set by the
                // container.
                minimapImageRectTransform.offsetMin = new Vector2((width - width * mapAspectRatio) / 2.0f, 0);
                minimapImageRectTransform.offsetMax = new Vector2((width * mapAspectRatio - width) / 2.0f, 0);
            }
        }

        /// <summary>
        /// Get the world to minimap normalized coordinates for a given world position
        /// </summary>
        /// <param name="worldPos">The position in world space</param>
        /// <returns>The position as a 2D vector normalized where 0 is the minimap's left bottom corner, 1 is the minimap's right top corner</returns>
        private Vector2 WorldToMinimapPointNormalized(WorldPosition worldPos)
        {
            // Move the pos to be 0 to 1 based on the map coordinates
            WorldPosition size = map.Size.ToWorldTopRight();
            // This divides by the map size, so a map with a zero size gives infinities.
            Vector2 mapNormalized = new Vector2(
                worldPos.x / size.x,
                worldPos.y / size.y);

            // Move the map space to be -1 to 1
            Vector3 mapCentered = new Vector3(mapNormalized.x - 0.5f, 0f, mapNormalized.y - 0.5f) * 2.0f;

            // Rotate the point to compensate for the minimap's rotation
            Vector3 mapRotated = Quaternion.Euler(0, -minimapImageRectTransform.localEulerAngles.z, 0) * mapCentered;

            // Move it to be 0 to 1 from the minimap pov
            return new Vector2(
                mapRotated.x / 2.0f + 0.5f,
                mapRotated.z / 2.0f + 0.5f);
        }

        #endregion
    }
}
