/*
 * Dispatches input each frame through a single instance made by CreateInstance and dropped by
 * ClearInstance. Each Simulate call routes mouse presses and then key presses to handlers
 * registered per mouse button, per KeyId or for any key. While any owner object holds click
 * interception, mouse dispatch stops. While any owner holds key interception, only handlers
 * registered with overrideInterception run. The class also turns the pointer into points on the
 * map floor and finds clickable map objects under a ray or inside a screen-space drag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine.EventSystems;
using RalsaNo;
using UnityEngine.UI;

namespace RalsaNo {
    public class InputManager {
        public static int LeftMouseButton = 0;
        public static int RightMouseButton = 1;
        public static int MiddleMouseButton = 2;
        /// <summary>
        /// Built once at type initialisation from the three fields' values at that time (0, 1, 2);
        /// later assignments to those public fields do not change it.
        /// </summary>
        private static int[] MouseButtons = new[] { LeftMouseButton, RightMouseButton, MiddleMouseButton };
        /// <summary>
        /// Interception is counted by owner object, not by calls: adding the same owner twice still
        /// needs only one release, and input stays intercepted while any owner remains.
        /// </summary>
        private HashSet<object> clicksIntercepted = new HashSet<object>();
        private HashSet<object> keysIntercepted = new HashSet<object>();
        private Dictionary<KeyId, HashSet<Action>> onKeyPressed = new Dictionary<KeyId, HashSet<Action>>();
        private Dictionary<KeyId, HashSet<Action>> onKeyPressedOverrided = new Dictionary<KeyId, HashSet<Action>>();
        private HashSet<Action<KeyId>> onAnyKeyPressed = new HashSet<Action<KeyId>>();
        private HashSet<Action<KeyId>> onAnyKeyPressedOverrided = new HashSet<Action<KeyId>>();
        private Dictionary<int, HashSet<MouseClickHandlerDelegate>> onMouseClicked = new Dictionary<int, HashSet<MouseClickHandlerDelegate>>();
        public Text mousePos;
        public static InputManager Instance { get; protected set; }
        public bool KeysIntercepted => keysIntercepted.Count > 0;
        public bool ClicksIntercepted => clicksIntercepted.Count > 0;

        protected InputManager() { }
        public void Simulate() {
            HandleMouseInput();
            // Key handlers are skipped while a UI InputField has focus, so typing into a text box
            // triggers no shortcuts, not even the interception-overriding ones.
            if (UnityEngine.Input.anyKeyDown) {
                bool inputFieldFocused = false;
                UnityEngine.GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
                if (selected != null) {
                    InputField inputField = selected.GetComponent<InputField>();
                    if (inputField != null && inputField.isFocused) {
                        inputFieldFocused = true;
                    }
                }
                if (!inputFieldFocused) {
                    // Overriding handlers run first and regardless of interception, so one that
                    // calls InterceptKeys here stops the normal handlers below in the same frame.
                    DispatchKeyPressed(onKeyPressedOverrided);
                    DispatchAnyKeyPressed(onAnyKeyPressedOverrided);

                    if (!KeysIntercepted) {
                        DispatchKeyPressed(onKeyPressed);
                        DispatchAnyKeyPressed(onAnyKeyPressed);
                    }
                }
            }
            if (mousePos != null) {
                mousePos.text = "Mouse Position: " + UnityEngine.Input.mousePosition;
            }
        }
        public void InterceptClicks(object obj) {
            clicksIntercepted.Add(obj);
        }
        public void ReleaseClicks(object obj) {
            clicksIntercepted.Remove(obj);
        }
        public void InterceptKeys(object obj) {
            keysIntercepted.Add(obj);
        }
        public void ReleaseKeys(object obj) {
            keysIntercepted.Remove(obj);
        }
        public void RegisterKeyPressed(KeyId key, Action action, bool overrideInterception = false) {
            var collection = overrideInterception ? onKeyPressedOverrided : onKeyPressed;
            if (!collection.ContainsKey(key)) {
                collection[key] = new HashSet<Action>();
            }
            collection[key].Add(action);
        }
        /// <summary>
        /// The overrideInterception flag must match the one used at registration, since each value
        /// selects a separate table; an emptied set is removed so DispatchKeyPressed no longer
        /// scans that key.
        /// </summary>
        public void UnregisterKeyPressed(KeyId key, Action action, bool overrideInterception = false) {
            var collection = overrideInterception ? onKeyPressedOverrided : onKeyPressed;
            if (collection.ContainsKey(key)) {
                collection[key].Remove(action);
                if (collection[key].Count == 0) {
                    collection.Remove(key);
                }
            }
        }
        public void RegisterKeyPressed(Action<KeyId> action, bool overrideInterception = false) {
            var collection = overrideInterception ? onAnyKeyPressedOverrided : onAnyKeyPressed;
            collection.Add(action);
        }
        public void UnregisterKeyPressed(Action<KeyId> action, bool overrideInterception = false) {
            var collection = overrideInterception ? onAnyKeyPressedOverrided : onAnyKeyPressed;
            collection.Remove(action);
        }
        /// <summary>
        /// With falseWhenIntercepted left true, these four queries report false while any owner
        /// holds key interception; passing false reads the raw Unity state.
        /// </summary>
        public bool IsKeyHeld(KeyId key, bool falseWhenIntercepted = true) {
            return UnityEngine.Input.GetKey(KeyBindingUtils.GetKeycode(key)) && (!falseWhenIntercepted || !KeysIntercepted);
        }
        public bool IsKeyDown(KeyId key, bool falseWhenIntercepted = true) {
            return UnityEngine.Input.GetKeyDown(KeyBindingUtils.GetKeycode(key)) && (!falseWhenIntercepted || !KeysIntercepted);
        }
        public bool IsUnityKeyDown(UnityEngine.KeyCode key, bool falseWhenIntercepted = true) {
            return UnityEngine.Input.GetKeyDown(key) && (!falseWhenIntercepted || !KeysIntercepted);
        }
        public bool IsUnityKeyHeld(UnityEngine.KeyCode key, bool falseWhenIntercepted = true) {
            return UnityEngine.Input.GetKey(key) && (!falseWhenIntercepted || !KeysIntercepted);
        }
        public void RegisterMouseClick(int mouseButton, MouseClickHandlerDelegate action) {
            if (!onMouseClicked.ContainsKey(mouseButton)) {
                onMouseClicked[mouseButton] = new HashSet<MouseClickHandlerDelegate>();
            }
            onMouseClicked[mouseButton].Add(action);
        }
        public void UnregisterMouseClick(int mouseButton, MouseClickHandlerDelegate action) {
            onMouseClicked.GetOrDefault(mouseButton)?.Remove(action);
        }
        public bool IsMouseHeld(int mouseButton) {
            return UnityEngine.Input.GetMouseButton(mouseButton);
        }
        /// <summary>
        /// True only on the frame the button goes down, when no owner intercepts clicks and the
        /// pointer is not over click-blocking UI.
        /// </summary>
        public bool IsMouseDownStart(int mouseButton) {
            return UnityEngine.Input.GetMouseButtonDown(mouseButton)
                && !ClicksIntercepted
                && (EventSystem.current == null || !IsPointerOverBlockingUi());
        }
        /// <summary>
        /// Raycasts every UI element under the mouse. A hit with no OverrideClickBlocking on itself
        /// or a parent, or whose nearest one has shouldBlock true, makes the result true; hits
        /// whose nearest one has shouldBlock false are skipped. Example: a label marked shouldBlock
        /// false lying over an ordinary panel still yields true because of the panel.
        /// </summary>
        public static bool IsPointerOverBlockingUi() {
            if (EventSystem.current == null) {
                return false;
            }
            PointerEventData eventData = new PointerEventData(EventSystem.current) {
                position = UnityEngine.Input.mousePosition
            };

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, results);
            foreach (RaycastResult hit in results) {
                var overrideClickBlocking = hit.gameObject.GetComponentInParent<OverrideClickBlocking>();
                if (overrideClickBlocking != null) {
                    if (!overrideClickBlocking.shouldBlock) continue;
                }
                return true;
            }
            return false;
        }
        public static InputManager CreateInstance() {
            if (Instance != null) {
                Utils.LogException("Creating input manager instance when one already exists");
                return Instance;
            }
            Instance = new InputManager();
            return Instance;
        }
        public static void ClearInstance() {
            Instance = null;
        }
        public delegate void MouseClickHandlerDelegate(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position);
        public void HandleMinimapMouseClick(int button, WorldPosition worldPos) {
            if (!ClicksIntercepted) {
                // A ray cast straight down from 1000 units above the picked point sends a minimap
                // click through the same HandleClick path as a screen click, hitting whatever
                // stands at that map spot.
                UnityEngine.Ray ray = new UnityEngine.Ray(worldPos.ToVector3(1000), UnityEngine.Vector3.down);
                HandleClick(button, ray, worldPos);
            }
        }
        private void HandleMouseInput() {
            // UI blocking is checked before interception and before any button, so clicks on
            // blocking UI reach no map handler.
            if (IsPointerOverBlockingUi()) {
                return;
            }
            if (!ClicksIntercepted) {
                foreach (int button in MouseButtons) {
                    if (UnityEngine.Input.GetMouseButtonDown(button)) {
                        UnityEngine.Ray ray = UnityEngine.Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
                        WorldPosition worldPos = GetMapMousePosition();
                        HandleClick(button, ray, worldPos);
                    }
                }
            }
        }
        private void HandleClick(int button, UnityEngine.Ray ray, WorldPosition worldPos) {
            if (onMouseClicked.ContainsKey(button)) {
                // The handler set is copied so a handler may register or unregister click handlers
                // while being called. The raycast is repeated for each handler, so each gets its
                // own fresh list.
                foreach (var function in new List<MouseClickHandlerDelegate>(onMouseClicked[button])) {
                    function(GetObjectsOfTypeForRay<IClickableMapScript>(ray), worldPos);
                }
            }
        }
        /// <summary>
        /// Finds the floor point in two passes: first against the plane at height offset, then, if
        /// the floor at that grid cell is raised, against the plane at that floor height plus
        /// offset. Example: with offset 0 and a first hit on a cell of height 2, the result is the
        /// hit on the plane y = 2. Only one refinement is made, so the second point may fall on a
        /// cell of another height.
        /// </summary>
        public WorldPosition GetMapMousePositionWithOffset(float offset) {
            WorldPosition worldPos = GetMapMousePosition(offset);
            // With no plane hit, (0, 0) is returned instead of null. A missing manager, map or
            // height table anywhere in the chain counts as height 0.
            if (worldPos == null) return new WorldPosition(0, 0);
            float height = SystemsManager.Instance?.MapManager?.DisplayedMap?.FloorHeightManager?.GetHeight(worldPos.ToGridPosition()) ?? 0;
            if (height > 0) return GetMapMousePosition(height + offset);
            return worldPos;
        }
        public WorldPosition GetMapMousePosition() {
            return GetMapMousePositionWithOffset(0);
        }
        public WorldPosition GetMapMousePosition(float floorHeight) {
            CameraScript camera = CameraScript.Instance;
            UnityEngine.Vector2 mousePosition = UnityEngine.Input.mousePosition;
            // In third-person view the cursor is ignored and a fixed viewport point, half across
            // and 70% up, is used instead.
            if (camera.IsThird) {
                mousePosition = UnityEngine.Camera.main.ViewportToScreenPoint(new UnityEngine.Vector2(.5f, .7f));
            }
            var plane = new UnityEngine.Plane(UnityEngine.Vector3.up, UnityEngine.Vector3.up * floorHeight);
            UnityEngine.Ray ray = UnityEngine.Camera.main.ScreenPointToRay(mousePosition);

            // Plane.Raycast returns false when the ray is parallel to the floor or points away
            // from it; the failure is logged and null is returned.
            if (!plane.Raycast(ray, out float distance)) {
                UnityEngine.Debug.LogException(new LoggedException("Ray doesn't intersect with floor play???"));
                return null;
            }

            return WorldPosition.FromVector3(ray.GetPoint(distance));
        }
        public List<IClickableMapScript> GetClicableObjectsInDrag(UnityEngine.Vector2 screenStart, UnityEngine.Vector2 screenEnd) {
            List<IClickableMapScript> list = new List<IClickableMapScript>();
            foreach (UnityEngine.Collider collider in GetCollidersInDrag(screenStart, screenEnd)) {
                foreach (IClickableMapScript clickable in collider.GetComponents<IClickableMapScript>()) {
                    list.Add(clickable);
                }
            }
            return list;
        }
        /// <summary>
        /// Uses two filters. A world box covering the ground points under the four drag corners,
        /// spanning y 0 to 4, gathers candidate colliders. Then only colliders whose bounds centre
        /// projects inside the dragged screen rectangle, between depth 0 and the far clip plane,
        /// are kept. The world box alone is too wide, because under perspective the dragged area
        /// maps to a non-rectangular patch of ground.
        /// </summary>
        private IEnumerable<UnityEngine.Collider> GetCollidersInDrag(UnityEngine.Vector2 screenStart, UnityEngine.Vector2 screenEnd) {
            UnityEngine.Vector3 min = UnityEngine.Vector3.Min(screenStart, screenEnd);
            min.z = 0;
            UnityEngine.Vector3 max = UnityEngine.Vector3.Max(screenStart, screenEnd);
            max.z = UnityEngine.Camera.main.farClipPlane;
            UnityEngine.Vector3[] worldCorners = GetWorldCornersFromScreen(screenStart, screenEnd);
            UnityEngine.Vector3 minBox = new UnityEngine.Vector3(float.MaxValue, 0, float.MaxValue);
            UnityEngine.Vector3 maxBox = new UnityEngine.Vector3(float.MinValue, 4, float.MinValue);
            foreach (var corner in worldCorners) {
                minBox.x = UnityEngine.Mathf.Min(minBox.x, corner.x);
                minBox.z = UnityEngine.Mathf.Min(minBox.z, corner.z);
                maxBox.x = UnityEngine.Mathf.Max(maxBox.x, corner.x);
                maxBox.z = UnityEngine.Mathf.Max(maxBox.z, corner.z);
            }
            UnityEngine.Vector3 halfExtents = (maxBox - minBox) / 2;
            UnityEngine.Vector3 center = maxBox - halfExtents;
            // Bounds takes the full size as its second argument.
            UnityEngine.Vector3 sizeScreen = (max - min);
            UnityEngine.Vector3 halfExtentsScreen = sizeScreen / 2;
            UnityEngine.Vector3 centerWorldScreen = max - halfExtentsScreen;
            var screenBounds = new UnityEngine.Bounds(centerWorldScreen, sizeScreen);
            // OverlapBox takes half extents, unlike the Bounds constructor above.
            return UnityEngine.Physics.OverlapBox(center, halfExtents).Where(x => IsColliderInScreenBounds(x, screenBounds));
        }
        private bool IsColliderInScreenBounds(UnityEngine.Collider collider, UnityEngine.Bounds screenBounds) {
            return screenBounds.Contains(UnityEngine.Camera.main.WorldToScreenPoint(collider.bounds.center));
        }
        private UnityEngine.Vector3[] GetWorldCornersFromScreen(UnityEngine.Vector2 screenStart, UnityEngine.Vector2 screenEnd) {
            CameraScript camera = CameraScript.Instance;
            // All four corners are projected, not just the two given, because the extreme ground x
            // and z of a perspective-mapped rectangle can come from any corner.
            return new[] {
                new UnityEngine.Vector2(screenStart.x, screenStart.y),
                new UnityEngine.Vector2 (screenStart.x, screenEnd.y),
                new UnityEngine.Vector2(screenEnd.x, screenStart.y),
                new UnityEngine.Vector2(screenEnd.x, screenEnd.y)
            }.Select(camera.GetGroundPointFromScreen).ToArray();
        }
        /// <summary>
        /// Collects every MonoBehaviour of type T on every collider the ray hits; an object with
        /// several hit colliders or several such components appears more than once.
        /// </summary>
        private IEnumerable<T> GetObjectsOfTypeForRay<T>(UnityEngine.Ray ray) where T : class {
            List<T> list = new List<T>();

            foreach (var collider in GetCollidersForRay(ray)) {
                foreach (var component in collider.GetComponents<UnityEngine.MonoBehaviour>()) {
                    if (component is T) {
                        list.Add(component as T);
                    }
                }
            }
            return list;
        }
        private IEnumerable<UnityEngine.Collider> GetCollidersForRay(UnityEngine.Ray ray) {
            return UnityEngine.Physics.RaycastAll(ray).Select(hit => hit.collider);
        }
        private void DispatchKeyPressed(Dictionary<KeyId, HashSet<Action>> dict) {
            // Keys are snapshotted and then re-checked because an earlier action may unregister a
            // key, which removes its entry once its set is empty; action sets are copied for the
            // same reason.
            foreach (var key in new List<KeyId>(dict.Keys)) {
                if (dict.ContainsKey(key)) {
                    if (UnityEngine.Input.GetKeyDown(KeyBindingUtils.GetKeycode(key))) {
                        foreach (var action in new List<Action>(dict[key])) {
                            action();
                        }
                    }
                }
            }
        }
        private void DispatchAnyKeyPressed(HashSet<Action<KeyId>> actions) {
            // This query is deferred, so it is re-evaluated for each action. Each action receives
            // every KeyId whose bound KeyCode went down this frame. KeyIds that share a code are
            // all delivered, such as TransferAll and AddToQueue, which both default to LeftShift.
            var keyArray = ((KeyId[])Enum.GetValues(typeof(KeyId))).Where(x => UnityEngine.Input.GetKeyDown(KeyBindingUtils.GetKeycode(x)));
            foreach (var action in new List<Action<KeyId>>(actions)) {
                foreach (var key in keyArray) {
                    action(key);
                }
            }
        }
    }
}
