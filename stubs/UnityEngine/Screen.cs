// Stand-in of the Unity engine (not the engine): the screen, its resolutions, the mouse cursor and
// RectTransformUtility. There is no window: the screen is a 1920 x 1080 display at 60 Hz that keeps the mode it is
// given.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        Windowed = 3
    }

    /// <summary>A display mode: size in pixels and refresh rate in Hz.</summary>
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    public static class Screen
    {
        private static readonly Resolution[] displayModes =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1280, height = 800, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 }
        };

        private static Resolution desktop = displayModes[displayModes.Length - 1];

        /// <summary>Width of the game's window (or of the full screen) in pixels.</summary>
        public static int width { get; private set; } = desktop.width;

        /// <summary>Height of the game's window (or of the full screen) in pixels.</summary>
        public static int height { get; private set; } = desktop.height;

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        /// <summary>The display's mode: the one set in exclusive full screen, the desktop's otherwise.</summary>
        public static Resolution currentResolution { get; private set; } = desktop;

        /// <summary>The display modes the monitor supports, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get { return (Resolution[])displayModes.Clone(); }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            currentResolution = fullscreenMode == FullScreenMode.ExclusiveFullScreen
                ? new Resolution { width = width, height = height, refreshRate = preferredRefreshRate }
                : desktop;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1,
        Confined = 2
    }

    public enum CursorMode
    {
        Auto = 0,
    }

    /// <summary>The mouse cursor: whether it shows, how it is held, and its image.</summary>
    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

        /// <summary>Uses texture as the cursor image, hotspot being the pixel that points.</summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The point of rect's plane under screenPoint, in rect's local space. With no camera (a screen-space
        /// overlay canvas) the canvas is in screen pixels, so the screen point itself is taken into local space;
        /// with a camera, the camera's ray through the point is cut with the rect's plane. False when the ray
        /// misses the plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (cam == null)
            {
                localPoint = rect.InverseTransformPoint(screenPoint);
                return true;
            }
            Ray ray = cam.ScreenPointToRay(screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float distance;
            if (!plane.Raycast(ray, out distance))
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(ray.GetPoint(distance));
            return true;
        }
    }
}
