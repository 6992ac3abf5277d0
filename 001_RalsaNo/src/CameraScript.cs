/*
 * Drives the game camera as an orbit around a ground point: the camera sits zoom units back along
 * its forward vector from groundPosition. Simulate is the per-frame entry point. It picks the
 * mech, free or third-person control mode and lets that mode move the view. It then eases the
 * current zoom toward the target zoom and steps any rotate-around or tween controller until it
 * finishes. Initialize with an InputManager must run before Simulate, since it builds the control
 * modes and the fog renderer. While the lock flag is set, zoom, rotation and ground-position
 * changes are ignored unless a call passes ignoreLock; strategic view uses this lock while it
 * tweens to a fixed top view.
 */
using System;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;

namespace RalsaNo
{
  public class CameraScript : MonoBehaviour
  {
    #region Constants
    /// <summary>
    /// Starting camera distance, applied with a jump in Initialize and clamped to the configured
    /// zoom range.
    /// </summary>
    float startZoom = 30;
    #endregion Constants

    #region Properties
    public RenderTexture VisionRenderTexture { get { return fogRender.VisionRenderTexture; } }
    public Vector3 GroundPosition { get { return groundPosition; } }
    public static CameraScript Instance;
    public float Zoom { get { return zoom; } }
    public bool RotatedThisFrame { get; set; }
    public bool ZoomedThisFrame { get; set; }
    public bool FreeCamera { get; set; }
    public bool RemoveFogOfWar { get; set; }
    /// <summary>
    /// Any number of owners can disable scroll zoom by adding a key to zoomDisabled; it stays
    /// disabled until every key is removed.
    /// </summary>
    public bool IsScrollZoomDisabled { get { return zoomDisabled.Count > 0; } }
    /// <summary>
    /// True only while a tween exists and has not finished; Simulate drops the tween once it
    /// finishes.
    /// </summary>
    public bool IsTweening { get { return (tweenMode?.IsFinished == false); } }
    public bool IsThird { get { return thirdControlMode?.IsActive ?? false; } }
    #endregion //Properties

    #region Fields
    [SerializeField] UnityEngine.UI.Text mousePosText = null;
    [SerializeField] PostProcessVolume ppVolume = null;
    public float zoomRate = 5;
    /// <summary>
    /// These are ratios between current and target zoom, not distances. Above fastZoomDistance the
    /// zoom eases at fastZoomSpeed, below slowZoomDistance at slowZoomSpeed, and in between the
    /// speed is blended.
    /// </summary>
    public float fastZoomDistance = 2.5f;
    public float slowZoomDistance = 1;
    public float fastZoomSpeed = 10;
    public float slowZoomSpeed = 2;
    public float rotateSpeed = 5;

    public float minDragDistance = 10;
    public float minRotateDistance = 0.15f;

    public HashSet<object> zoomDisabled = new HashSet<object>();
    CameraFogRender fogRender = null;

    Camera myCamera = null;
    InputManager inputManager = null;
    CameraControlMode mechControlMode = null;
    CameraControlMode freeControlMode = null;
    CameraControlThird thirdControlMode = null;
    CameraControllerRotateAround rotateAroundMode = null;
    CameraControllerTween tweenMode = null;
    CameraControlMode activeControlMode = null;
    float zoom = 0;
    float targetZoom = 0;
    Vector3 groundPosition = Vector3.zero;
    protected bool initialized = false;
    protected float minZoom = 0;
    protected float maxZoom = 0;
    protected float minAngle = 0;
    protected float maxAngle = 0;
    ShakeData shakingData = null;
    protected Vector3 lastEuler;
    protected float lastZoom;
    public bool isCameraLocked = false;
    public bool isStrategicView = false;
    #endregion //Fields

    void Awake()
    {
      myCamera = GetComponent<Camera>();
      CameraScript.Instance = this;
      FreeCamera = DebugSettings.Instance.freeCamera;
      RemoveFogOfWar = DebugSettings.Instance.removeFogOfWar;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
      // Until Initialize creates the fog renderer, no fog is blitted.
      if (fogRender != null)
        fogRender.DoBlit(source, destination);
    }

    public void Simulate(float deltaTime, float unscaledTime)
    {
      // Loads the zoom and angle limits from config.
      Initialize();
      // The mode is chosen again every frame, so flipping FreeCamera takes effect on the next
      // Simulate; third-person mode, when active, overrides both.
      activeControlMode = FreeCamera ? freeControlMode : mechControlMode;

      if (inputManager.IsKeyDown(KeyId.CameraControlMode, true))
        thirdControlMode.ToggleMode();

      if (thirdControlMode.IsActive) activeControlMode = thirdControlMode;

      if (inputManager.IsKeyDown(KeyId.StrategicView, true))
        ToggleStrategicMode();

      // Optional debug readout of the grid cell under the mouse.
      if (mousePosText != null)
        mousePosText.text = (string)WorldPosition.FromVector3(GetGroundPointFromScreen(Input.mousePosition)).ToGridPosition();

      activeControlMode.Simulate(deltaTime, unscaledTime);
      AnimateZoom(unscaledTime);

      // The rotate-around and tween controllers run after the active mode and the zoom animation,
      // and each is cleared once it reports finished.
      if (rotateAroundMode != null)
      {
        rotateAroundMode.Simulate(deltaTime, unscaledTime);
        if (rotateAroundMode.IsFinished)
          rotateAroundMode = null;
      }

      if (tweenMode != null)
      {
        tweenMode.Simulate(deltaTime, unscaledTime);
        if (tweenMode.IsFinished)
          tweenMode = null;
      }
    }

    public byte[] GetSeenTexture()
    {
      return fogRender.GetSeenTexture();
    }

    #region CameraController
    // Zoom is continually animated. The target zoom values are set in this
    public void AdjustTargetZoom(float rate)
    {
      // Multiplies the current target rather than the displayed zoom, so repeated calls compound;
      // e.g. a target of 30 with rate 1.1 gives 33, then 36.3. The clamping in SetZoom still
      // applies.
      SetZoom(targetZoom * rate);
    }

    public void SetZoom(float newTarget, bool jump = false, bool ignoreLock = false)
    {
      if (isCameraLocked && !ignoreLock)
        return;

      Initialize();

      // Without a SystemsManager, or in free camera, the upper limit becomes 10000, while the
      // configured minimum still applies.
      var unlimited = SystemsManager.Instance == null || FreeCamera;
      targetZoom = Mathf.Clamp(newTarget, minZoom, unlimited ? 10000 : maxZoom);

      // With jump the camera snaps at once; otherwise AnimateZoom moves zoom toward targetZoom
      // over later frames.
      if (jump)
        zoom = targetZoom;
    }

    public void Initialize(InputManager inputManager, PubsubManager pubsub = null)
    {
      this.inputManager = inputManager;
      fogRender = new CameraFogRender(myCamera, this);
      mechControlMode = new CameraControlMech(this);
      freeControlMode = new CameraControlFree(this, inputManager);
      thirdControlMode = new CameraControlThird(this);
      // SetZoom calls the parameterless Initialize, so the config limits are loaded before this
      // first clamp.
      SetZoom(startZoom, true);
      if (pubsub != null)
      {
        // Applies the map already on display, if any, before subscribing, so the fog and
        // post-processing match it without waiting for the next change event.
        if ((SystemsManager.Instance?.MapManager?.DisplayedMap) != null)
          DisplayMapChanged(SystemsManager.Instance.MapManager.DisplayedMap);
        pubsub.displayMapChanged += DisplayMapChanged;
      }
    }

    // whichever control mode handles the view, it needs to set the ground position for the visible area.
    public void PositionCamera(WorldPosition pos, bool ignoreLock = false)
    {
      PositionCamera(pos.ToVector3(), ignoreLock);
    }
    public void PositionCamera(Vector3 groundPosition, bool ignoreLock = false)
    {
      // While locked, the stored ground point is kept, but the camera is still placed from it, so
      // zoom and shake keep working.
      if (!isCameraLocked || ignoreLock)
        this.groundPosition = groundPosition;

      // E.g. ground (0,0,0), a camera facing straight down and zoom 30 put the camera at (0,30,0).
      transform.position = this.groundPosition - transform.forward * zoom;

      if (shakingData != null)
      {
        var shakeIntensityDiff = shakingData.endIntensity - shakingData.startIntensity;
        // Intensity moves linearly from start to end over duration and then holds; e.g. start 1,
        // end 0, duration 2 and passedTime 1 give 0.5, which becomes the radius of the random
        // offset for this placement.
        var shakeIntensity = (Mathf.Min(1, shakingData.passedTime / shakingData.duration) * shakeIntensityDiff) + shakingData.startIntensity;
        var shakePosDetal = UnityEngine.Random.insideUnitSphere * shakeIntensity;
        transform.position += shakePosDetal;
      }
    }

    public void ShakeCamera(float duration, float startInensity, float endIntensity)
    {
      shakingData = new ShakeData(duration, startInensity, endIntensity);
    }

    // some actions need to animate the camera. The input control (mech, free etc) will call these to start a camera tween.
    public void StartMoveAction(CameraMoveData moveData)
    {
      // Any running tween is ended first so that only one tween is active at a time.
      if (tweenMode != null)
      {
        tweenMode.EndTween();
        tweenMode = null;
      }

      // Delta moves are turned into absolute targets by adding the offsets to the current ground
      // point, rotation and zoom.
      if (moveData.isDelta)
        moveData = new CameraMoveData(WorldPosition.FromVector3(groundPosition) + moveData.destPos, transform.eulerAngles + moveData.angles, zoom + moveData.zoom, moveData.transitionTime);

      // A non-positive transition time applies the move at once and bypasses the camera lock; a
      // null destination, NaN angles or a NaN zoom keep the current value.
      if (moveData.transitionTime <= 0)
      {
        PositionCamera((moveData.destPos == null) ? groundPosition : moveData.destPos.ToVector3(), true);
        SetRotation(moveData.angles.IsNan() ? transform.eulerAngles : moveData.angles, true, true);
        SetZoom(float.IsNaN(moveData.zoom) ? zoom : moveData.zoom, true, true);
      }
      else
      {
        var tweenData = new TweenData()
        {
          startGroundPos = groundPosition,
          endGroundPos = (moveData.destPos == null) ? groundPosition : moveData.destPos.ToVector3(),
          startRotation = transform.eulerAngles,
          endRotation = moveData.angles.IsNan() ? transform.eulerAngles : moveData.angles,
          startZoom = zoom,
          endZoom = float.IsNaN(moveData.zoom) ? zoom : moveData.zoom,
          tweenTime = moveData.transitionTime,
        };

        tweenMode = new CameraControllerTween(this, tweenData);
      }
    }

    public void StartRotateAroundAction(RotateAroundData rotateAroundData)
    {
      rotateAroundMode = new CameraControllerRotateAround(this, rotateAroundData);
    }

    public void ClearSeen()
    {
      fogRender.ClearSeen();
    }

    public Vector3 GetCenterGroundPosition()
    {
      return groundPosition;
    }

    public Vector3 GetGroundPointFromScreen(Vector2 screenPoint)
    {
      // Intersects the mouse ray with the flat plane y = 0 and ignores floor height, whereas
      // GetScreenPosFromGround lifts the point to the floor height of its grid cell.
      var ray = myCamera.ScreenPointToRay(screenPoint);
      var groundPlane = new Plane(Vector3.up, Vector3.zero);
      float amt;
      groundPlane.Raycast(ray, out amt);
      return ray.GetPoint(amt);
    }

    public Vector2 GetScreenPosFromGround(WorldPosition groundPos)
    {
      return myCamera.WorldToScreenPoint(groundPos.ToVector3(SystemsManager.Instance.MapManager.DisplayedMap.FloorHeightManager.GetHeight(groundPos.ToGridPosition())));
    }

    public void DoTween(Vector3 targetRotation, float targetZoom, float tweenTime)
    {
      var tweenData = new TweenData()
      {
        tweenPosition = false,
        startRotation = myCamera.transform.eulerAngles,
        startZoom = zoom,
        endRotation = targetRotation,
        endZoom = targetZoom,
        tweenTime = tweenTime,
        startGroundPos = groundPosition,
        endGroundPos = groundPosition
      };
      tweenMode = new CameraControllerTween(this, tweenData);
    }

    public void SetRotation(Vector3 newEuler, bool groundPosStays = true, bool ignoreLock = false)
    {
      if (isCameraLocked && !ignoreLock)
        return;

      // Repositioning after the rotation keeps the camera orbiting the same ground point instead
      // of turning in place.
      myCamera.transform.eulerAngles = newEuler;
      PositionCamera(groundPosition);
    }

    public void SetPositionAndZoomFromTransform()
    {
      // Derives the orbit from wherever the transform was placed: the ground point under the view
      // centre, and its distance as the target zoom. E.g. a camera at (0,20,-20) looking at the
      // origin gives about 28.3, which is reached through AnimateZoom rather than at once.
      groundPosition = GetGroundPositionFromTransform();
      SetZoom((groundPosition - myCamera.transform.position).magnitude);
      PositionCamera(groundPosition);
    }

    protected void Initialize()
    {
      // The config reads are skipped when initialized is already true.
      if (initialized)
        return;

      minZoom = GameConfig.Config.GetValue<float>("display.camera.min-zoom");
      maxZoom = GameConfig.Config.GetValue<float>("display.camera.max-zoom");
      minAngle = GameConfig.Config.GetValue<float>("display.camera.min-angle");
      maxAngle = GameConfig.Config.GetValue<float>("display.camera.max-angle");
    }

    protected void DisplayMapChanged(MapInstance map)
    {
      if (ppVolume != null)
      {
        // The post-processing profile changes only when the new map's biome names one; otherwise
        // the previous profile stays.
        if (!string.IsNullOrEmpty(map.GenParams?.biome?.PostProcessingName))
        {
          ppVolume.profile = ResourceLoader<PostProcessProfile>.GetResource("PostProcessing", map.GenParams.biome.PostProcessingName);
        }
      }
      // The fog renderer is told of every map change, whether or not a new profile was set.
      fogRender.DisplayMapChanged(map);
    }

    void AnimateZoom(float unscaledTime)
    {
      // diff is the ratio of the larger to the smaller of zoom and target, so it is at least 1,
      // and zooming in and out follow the same speed curve.
      var diff = (zoom / targetZoom);
      if (diff < 1) diff = 1 / diff;
      float rate = 0;
      if (diff > fastZoomDistance)
      {
        rate = fastZoomSpeed;
      }
      else if (diff < slowZoomDistance)
      {
        rate = slowZoomSpeed;
      }
      else
      {
        // E.g. zoom 30 with target 60: diff is 2, t = (2 - 1) / (2.5 / 1) = 0.4, and rate = 2 + 8
        // × 0.4 = 5.2.
        rate = Mathf.Lerp(slowZoomSpeed, fastZoomSpeed, (diff - slowZoomDistance) / (fastZoomDistance / slowZoomDistance));
      }
      // rate to zoom per second mapped to the current frame rate
      rate = 1 + (rate - 1) * unscaledTime;

      // Continuing the example with unscaledTime 0.02, rate becomes 1.084 and zoom steps from 30
      // to 32.52. Multiplying or dividing makes each step proportional to the current zoom, and
      // the target caps the result so it never overshoots.
      var newVal = zoom;
      if (targetZoom > zoom)
      {
        newVal = zoom * rate;
        if (newVal > targetZoom)
          newVal = targetZoom;
      }
      else
      {
        newVal = zoom / rate;
        if (newVal < targetZoom)
          newVal = targetZoom;
      }
      // The camera is repositioned only when the zoom actually changed.
      if (newVal != zoom)
      {
        zoom = newVal;
        PositionCamera(groundPosition);
      }
    }

    protected Vector3 GetGroundPositionFromTransform()
    {
      Ray r = new Ray(myCamera.transform.position, myCamera.transform.forward);
      var plane = new Plane(Vector3.up, Vector3.zero);
      float amt;
      // Falls back to the origin when the view ray never reaches the ground plane, such as when
      // looking level or upward.
      if (plane.Raycast(r, out amt))
      {
        return r.GetPoint(amt);
      }

      return Vector3.zero;
    }

    public void ToggleStrategicMode()
    {
      // Besides the camera move, entering or leaving strategic view creates or removes the
      // strategic display on the displayed map.
      if (isStrategicView)
      {
        ExitStrategicMode();
        MapScript.DisplayedMapInstance.StrategicModeDisplayManager.RemoveDisplay();
      }
      else
      {
        SetStrategicMode();
        MapScript.DisplayedMapInstance.StrategicModeDisplayManager.CreateDisplay();
      }
    }

    public void SetStrategicMode()
    {
      // Saved so ExitStrategicMode can tween back to the previous view.
      lastEuler = myCamera.transform.eulerAngles;
      lastZoom = zoom;

      // Snaps yaw to the nearest right angle; e.g. 130° gives 130 / 90 ≈ 1.44, which rounds to 1,
      // so 90°.
      float targetZ = Mathf.RoundToInt(myCamera.transform.eulerAngles.y / 90) * 90;
      float time = GameConfig.Config.GetValue<float>("display.camera.tween-time");

      // Locking first keeps later zoom and rotation calls without ignoreLock from disturbing the
      // top-down view, which tilts to the maximum angle at maximum zoom.
      isCameraLocked = true;
      DoTween(new Vector3(maxAngle, targetZ, 0), maxZoom, time);
      isStrategicView = true;
    }

    public void ExitStrategicMode()
    {
      // Returns early when strategic view is not active, so the camera is not tweened back to
      // values saved on an earlier visit.
      if (!isStrategicView)
        return;

      isStrategicView = false;
      float time = GameConfig.Config.GetValue<float>("display.camera.tween-time");

      // Unlocked before tweening back so the restored view can be changed again.
      isCameraLocked = false;
      DoTween(lastEuler, lastZoom, time);
    }
    #endregion //CameraController
  }
}
