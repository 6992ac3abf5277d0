/*
 * Runs a building input mode that places a construction type on one tile per click, or on a path
 * or rectangle of tiles per mouse drag. Moving the mouse without a drag slides one preview. A drag
 * rebuilds all previews and stores the target tiles in buildGrids, and ending the drag builds on
 * those tiles and goes back to a single preview. A build-availability overlay follows the cursor
 * and is refreshed every simulation step. Rotation keys turn the planned objects in quarter steps,
 * and subclasses can change the preview prefab or the building step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo
{
    public class MultiTileBuildInputBase : InputModeSystem
    {
        protected MapInstance map;
        protected MapScript mapDisplayScript;
        /// <summary>
        /// Maps each preview placeholder to its display: the keys are used to move previews, the
        /// values to remove them from the prefab display manager.
        /// </summary>
        protected Dictionary<MapObjectPlaceholder, IDisplayInstance> previewDisplayInstances = new Dictionary<MapObjectPlaceholder, IDisplayInstance>();

        protected ConstructionType constructionType;
        protected BuildManager buildManager;
        /// <summary>
        /// Tiles the current drag will build on. It is null when no drag has been previewed, and
        /// then BuildObjects builds on the cursor tile only.
        /// </summary>
        protected List<GridPosition> buildGrids;
        /// <summary>
        /// Count of quarter turns, kept in 0..3 by Rotate.
        /// </summary>
        protected int rotation = 0;

        protected bool fill = false;
        /// <summary>
        /// When set and fill is off, each drag preview faces the next tile of the path instead of
        /// using rotation.
        /// </summary>
        protected bool rotationAccordingToDragDirection = false;
        /// <summary>
        /// Passed by reference to the path calculation, which stores here which axis the L-shaped
        /// path runs along first, so the bend stays the same between drag updates.
        /// </summary>
        protected bool firstX = true;

        protected BuildAvailabilityDisplayer availabilityDisplay;

        public MultiTileBuildInputBase(InputManager inputManager, BuildManager buildManager, ConstructionType construction, MapInstance map, MapScript mapDisplayScript,
            ConstructionComponentBuildMode component) : base(inputManager)
        {
            this.buildManager = buildManager;
            this.constructionType = construction;
            this.map = map;
            this.mapDisplayScript = mapDisplayScript;

            availabilityDisplay = new BuildAvailabilityDisplayer(buildManager, construction, map);
            // Read from the build-mode component config and false by default; when true, drags
            // fill a rectangle instead of laying a path.
            fill = component.ComponentConfig.GetValueOrDefault<bool>("fill", false);
        }

        public override void ActivateMode(Action onModeDeactivated)
        {
            base.ActivateMode(onModeDeactivated);
            lastMousePosition = inputManager.GetMapMousePosition();
            // Any drag start left from an earlier activation is cleared before the preview is
            // drawn at the current cursor.
            dragStartWorldPosition = null;

            ShowSinglePreview();

            // Cleared so that a plain click after activation builds on the cursor tile only.
            buildGrids = null;
            UpdateAvailabilityIfNeeded(lastMousePosition);
        }

        public override void DeactivateMode()
        {
            base.DeactivateMode();
            DestroyPreviews();
            availabilityDisplay.RemoveDisplay();
        }

        public override void Simulate(float deltaTime, float unscaledTime)
        {
            base.Simulate(deltaTime, unscaledTime);
            // Runs every step at the last known cursor position, so the overlay picks up the
            // SetDirty from BuildObjects even while the mouse stays still.
            UpdateAvailabilityIfNeeded(lastMousePosition);
        }

        protected override void Register()
        {
            inputManager.RegisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.RegisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.UnregisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Unregister();
        }

        protected virtual string GetDisplayPrefab(MapObjectPlaceholder placeholder)
        {
            return placeholder.PrefabName;
        }

        protected override void DragMoved(WorldPosition newMousePosition)
        {
            base.DragMoved(newMousePosition);
            UpdateDragPreview(lastMousePosition, newMousePosition);
            UpdateAvailabilityIfNeeded(newMousePosition);
        }

        protected override void DragEnded()
        {
            // Builds before the base class ends the drag, using the tiles computed by the last
            // drag update.
            BuildObjects(lastMousePosition);
            base.DragEnded();

            // Building may have deactivated the mode, so the single preview is brought back only
            // while the mode is still active.
            if (IsActive)
                ShowSinglePreview();

            // Reset so the next click without a drag builds a single tile.
            buildGrids = null;
        }

        protected override void MouseMovedNoDrag(WorldPosition newMousePosition)
        {
            base.MouseMovedNoDrag(newMousePosition);
            UpdatePreviewPosition(newMousePosition);
            UpdateAvailabilityIfNeeded(newMousePosition);
        }

        protected virtual void ShowSinglePreview()
        {
            DestroyPreviews();
            ShowPreviewAtPosition(lastMousePosition, rotation);
        }

        protected virtual void ShowPreviewAtPosition(WorldPosition worldPosition, int rotation)
        {
            var previewObj = new MapObjectPlaceholder(constructionType.ConstructedObject, worldPosition, rotation, true);
            // The display reads its position and angles from the placeholder through delegates, so
            // later SetPosition calls on the placeholder move the display without recreating it.
            previewDisplayInstances[previewObj] = new MovablePrefabDisplayContainer(GetDisplayPrefab(previewObj), () => previewObj.GetPrefabPosition(map.FloorHeightManager), () => previewObj.EulerAngles, "BuildPreview", previewObj);
            mapDisplayScript.PrefabDisplayManager.AddDisplay(previewDisplayInstances[previewObj]);
        }

        protected virtual void DestroyPreviews()
        {
            foreach (var display in previewDisplayInstances.Values)
                mapDisplayScript.PrefabDisplayManager.RemoveDisplay(display);

            previewDisplayInstances.Clear();
        }

        protected virtual void UpdatePreviewPosition(WorldPosition pos)
        {
            // Moves only the first preview, which relies on ShowSinglePreview having left exactly
            // one entry; with the dictionary empty, First throws.
            previewDisplayInstances.Keys.First().SetPosition(pos, rotation);
        }

        protected virtual void UpdateDragPreview(WorldPosition lastPosition, WorldPosition currentPosition)
        {
            // Every drag update rebuilds all previews from scratch.
            DestroyPreviews();

            if (fill)
            {
                buildGrids = new List<GridPosition>();
                // Collects every cell of the rectangle spanned by the drag start tile and the
                // current tile.
                MapUtils.IterateSquareGrid(map, dragStartWorldPosition.ToGridPosition(), currentPosition.ToGridPosition(), (x, y) => { buildGrids.Add(new GridPosition(x, y)); });
            }
            else
            {
                // Otherwise takes an L-shaped path: from (0,0) to (2,1) with firstX true, it gives
                // (0,0), (1,0), (2,0), (2,1).
                buildGrids = RoadBuilder.GetRailPositionsToBuild(dragStartWorldPosition.ToGridPosition(), currentPosition.ToGridPosition(), ref firstX);
            }

            if (!fill && rotationAccordingToDragDirection)
            {
                int rot = 0;
                for (int i = 0; i < buildGrids.Count; i++)
                {
                    var posit = buildGrids[i];
                    // Each tile faces its successor. The last tile keeps the rotation of the tile
                    // before it, and a one-tile path keeps 0.
                    rot = (i < buildGrids.Count - 1) ? GetRotation(buildGrids[i], buildGrids[i + 1]) : rot;
                    ShowPreviewAtPosition(posit.ToWorldCenter(), rot);
                }
            }
            else
            {
                foreach (var posit in buildGrids)
                    ShowPreviewAtPosition(posit.ToWorldCenter(), rotation);
            }
        }

        protected virtual void RotateLeft()
        {
            Rotate(-1);
        }

        protected virtual void RotateRight()
        {
            Rotate(1);
        }

        protected virtual void Rotate(int direction)
        {
            // C# % keeps the sign, so 4 is added first: rotating left from 0 gives 3, not -1.
            rotation = (rotation + direction + 4) % 4;

            if (dragStartWorldPosition != null)
            {
                // During a drag the whole drag preview is redrawn at the last mouse position, so
                // every tile shows the new rotation.
                UpdateDragPreview(lastMousePosition, lastMousePosition);
            }
            else
            {
                UpdatePreviewPosition(inputManager.GetMapMousePosition());
            }
        }

        protected virtual int GetRotation(GridPosition start, GridPosition end)
        {
            // Maps the step between two tiles to a quarter turn: y up gives 0, x up 1, y down 2, x
            // down 3, and equal positions give 0. For example, (2,0) to (2,1) gives 0.
            if (end.y > start.y)
                return 0;
            else if (end.x > start.x)
                return 1;
            else if (end.y < start.y)
                return 2;
            else if (end.x < start.x)
                return 3;

            return 0;
        }

        protected virtual int BuildObjects(WorldPosition endPos)
        {
            // Only the first successful build asks the build manager to update neighbours; every
            // later call passes false.
            bool updateNeighbours = true;
            int built = 0;
            if (buildGrids == null)
                buildGrids = Utils.MakeList(endPos.ToGridPosition());

            foreach (var gridPos in buildGrids)
            {
                // A null result means the tile could not be built; it is skipped and not counted.
                if (buildManager.BuildObject(constructionType, map, gridPos.ToWorldCenter(), rotation, false, null, updateNeighbours) != null)
                {
                    built++;
                    updateNeighbours = false;
                }
            }

            // Marks the overlay stale so its next update recomputes availability after the map
            // changed.
            availabilityDisplay.SetDirty();
            return built;
        }

        protected void UpdateAvailabilityIfNeeded(WorldPosition worldPos, bool force = false)
        {
            // While the pointer is over blocking UI, the overlay is hidden instead of being shown
            // at the cursor.
            if (InputManager.IsPointerOverBlockingUi())
            {
                availabilityDisplay.RemoveDisplay();
                return;
            }

            availabilityDisplay.CreateOrUpdateDisplay(worldPos.ToGridPosition(), force);
        }
    }
}
