/*
 * Lets the player place one construction type on the map. A placeholder follows the mouse as a
 * preview, the rotation keys turn it in quarter steps, and a left click asks the build manager to
 * build it at the click position with the current rotation. The preview, the optional range ring
 * and the tile availability overlay are shown on activation and refreshed on mouse moves and each
 * frame. They are hidden while the pointer is over blocking UI and removed on deactivation.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
    public class BuildInputMode : InputModeSystem {
	    protected MapInstance map;
	    protected MapScript mapDisplayScript;
	    protected ConstructionType constructionType;
	    protected BuildManager buildManager;
	    /// <summary>
	    /// Quarter-turn index, kept in 0..3 by Rotate; it is not reset between activations.
	    /// </summary>
	    protected int rotation = 0;
	    protected IDisplayInstance previewDisplayInstance;
	    protected MapObjectPlaceholder previewObj;
	    /// <summary>
	    /// Tracks whether previewDisplayInstance is currently added to the prefab display manager,
	    /// so it is never added or removed twice.
	    /// </summary>
	    protected bool displayed = false;
	    protected BuildAvailabilityDisplayer availabilityDisplay;
	    /// <summary>
	    /// Null when no component of the construction shows a range; every range call checks for
	    /// that.
	    /// </summary>
	    protected RangeDisplayManager.RangeDisplayMetadata rangeMetadata;
	    
	    protected override string ContextHintsText => TextUtils.GetText("contexthints.buildmode");

	    #region Initialize
	    public BuildInputMode(
		    InputManager inputManager,
		    BuildManager buildManager,
		    ConstructionType construction,
		    MapInstance map,
		    MapScript mapDisplayScript
	    ) : base(inputManager) {
		    this.buildManager = buildManager;
		    this.constructionType = construction;
		    this.mapDisplayScript = mapDisplayScript;
		    this.map = map;

		    availabilityDisplay = new BuildAvailabilityDisplayer(buildManager, construction, map);

		    //checking if this object has RangeDisplay
		    float rangeDisplay = -1;
		    // Takes the largest RangeDisplay among the components of every level, so components
		    // with 3 and 5 give 5. If no component implements IHasRangeDisplay, or all values are
		    // zero or less, rangeDisplay stays -1 and no metadata is made.
		    foreach(var levelComps in construction.ConstructedObject.componentsConfigs.Values) {
			    foreach(var comp in levelComps.Values) {
				    if(comp is IHasRangeDisplay rangeObj) {
					    rangeDisplay = Mathf.Max(rangeObj.RangeDisplay, rangeDisplay);
				    }
			    }
		    }
		    rangeMetadata = rangeDisplay > 0 ? new RangeDisplayManager.RangeDisplayMetadata(null, rangeDisplay, 0f) : null;
	    }
	    #endregion
	    
	    public override void ActivateMode(System.Action onModeDeactivated) {
		    base.ActivateMode(onModeDeactivated);
		    lastMousePosition = inputManager.GetMapMousePosition();

		    // The placeholder and its display are rebuilt on each activation, starting at the
		    // current mouse position with the rotation kept from earlier use.
		    previewObj = new MapObjectPlaceholder(constructionType.ConstructedObject, lastMousePosition, rotation, true);
		    // Position and angles are passed as callbacks that read previewObj rather than as
		    // fixed values, so whatever SetPosition changes on previewObj is what these callbacks
		    // return.
		    previewDisplayInstance = new MovablePrefabDisplayContainer(previewObj.PrefabName,
				    () => previewObj.GetPrefabPosition(map.FloorHeightManager),
				    () => previewObj.EulerAngles, "BuildPreview", previewObj);
		    UpdatePreviewAsNecessary(lastMousePosition);
		    UpdateAvailabilityIfNeeded(lastMousePosition);
	    }

	    public override void DeactivateMode() {
		    base.DeactivateMode();
		    availabilityDisplay.RemoveDisplay();
		    if(previewDisplayInstance != null) {
				mapDisplayScript.PrefabDisplayManager.RemoveDisplay(previewDisplayInstance);
		    }
		    if(rangeMetadata != null) {
				mapDisplayScript.RangeDisplayManager.HideRange(rangeMetadata);
		    }
		    rangeMetadata = null;
		    // Drops the preview references; ActivateMode builds new ones.
		    previewObj = null;
		    previewDisplayInstance = null;
	    }
	    
	    public override void Simulate(float deltaTime, float unscaledTime) {
		    //sometimes there is not full tile position yet, so need to simulate effectively
		    UpdateAvailabilityIfNeeded(lastMousePosition);
		    base.Simulate(deltaTime, unscaledTime);
	    }
	    
	    #region Mouse control
	    protected override void Register() {
		    inputManager.RegisterMouseClick(0, BuildObject);
		    inputManager.RegisterKeyPressed(KeyId.RotateLeft, RotateLeft, false);
		    inputManager.RegisterKeyPressed(KeyId.RotateRight, RotateRight, false);
		    
		    base.Register();
	    }

	    protected override void Unregister() {
		    inputManager.UnregisterMouseClick(0, BuildObject);
		    inputManager.UnregisterKeyPressed(KeyId.RotateLeft, RotateLeft, false);
		    inputManager.UnregisterKeyPressed(KeyId.RotateRight, RotateRight, false);
		    
		    base.Unregister();
	    }
	    #endregion

	    #region Preview control
	    protected override void MouseMovedNoDrag(WorldPosition newMousePosition) {
			base.MouseMovedNoDrag(newMousePosition);
		    
		    // The placeholder moves first, so the range centre read in UpdatePreviewAsNecessary
		    // comes from the new position.
		    UpdatePreviewPosition(newMousePosition);
		    UpdatePreviewAsNecessary(newMousePosition);
		    UpdateAvailabilityIfNeeded(newMousePosition);
		}

	    protected void UpdatePreviewAsNecessary(WorldPosition newMousePosition) {
		    // While the pointer is over blocking UI, the preview and range ring are hidden. Once
		    // the pointer leaves, the preview is added back, and the range ring is recentred on
		    // the placeholder on every call.
		    if (InputManager.IsPointerOverBlockingUi()) {
			    if (displayed) {
				    mapDisplayScript.PrefabDisplayManager.RemoveDisplay(previewDisplayInstance);
				    if (rangeMetadata != null) {
					    mapDisplayScript.RangeDisplayManager.HideRange(rangeMetadata);
				    }
				    displayed = false;
			    }
		    }
		    else {
			    if (!displayed) {
				    mapDisplayScript.PrefabDisplayManager.AddDisplay(previewDisplayInstance, null);
				    displayed = true;
			    }

			    if (rangeMetadata != null) {
				    rangeMetadata.center = previewObj.CenterPosition;
				    mapDisplayScript.RangeDisplayManager.DisplayRange(rangeMetadata);
			    }
		    }
	    }
	    #endregion

	    #region Commands
	    protected virtual void BuildObject(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position) {
		    buildManager.BuildObject(constructionType, map, position, rotation, true, null, true);
		    // Marks the availability overlay for recalculation, since the build may change which
		    // tiles are available; the next CreateOrUpdateDisplay call, at the latest in Simulate,
		    // uses this.
		    availabilityDisplay.SetDirty();
	    }
	    
	    protected virtual void RotateLeft() {
		    Rotate(-1);
	    }

	    protected virtual void RotateRight() {
		    Rotate(1);
	    }

	    protected virtual void Rotate(int direction) {
		    // C# % keeps the sign, so turning left from 0 gives -1, which the next line wraps to
		    // 3; turning right from 3 gives 4 % 4 = 0.
		    rotation = ((rotation + direction) % 4);
		    if(rotation < 0)
			    rotation += 4;
		    // Re-applies the position with the new rotation at the last known mouse spot.
		    UpdatePreviewPosition(lastMousePosition);
	    }
	    #endregion

	    #region Preview display
	    protected virtual void UpdatePreviewPosition(WorldPosition pos) {
		    previewObj.SetPosition(pos, rotation);
	    }

	    
	    /// <summary>
	    /// force is handed on to CreateOrUpdateDisplay; calls within this class leave it false.
	    /// </summary>
	    protected void UpdateAvailabilityIfNeeded(WorldPosition worldPos, bool force = false) {
		    if (InputManager.IsPointerOverBlockingUi()) {
			    availabilityDisplay.RemoveDisplay();
		    }
		    else {
			    availabilityDisplay.CreateOrUpdateDisplay(worldPos.ToGridPosition(), force);
		    }
	    }
	    #endregion
    }
}
