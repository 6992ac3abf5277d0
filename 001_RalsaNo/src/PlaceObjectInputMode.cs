/*
 * Places a single map object of one type at each left click, with a movable preview that follows
 * the cursor and turns with the rotation keys. When no type is given, activation picks the first
 * registered MapObjectType, and CycleObj steps through all of them in a loop. Objects are added to
 * the map directly as object state, snapped to the grid when the type asks for it.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class PlaceObjectInputMode : InputModeSystem
    {
        MapInstance map;
        MapScript mapDisplayScript;
        MapObjectType objectType;
        /// <summary>
        /// Quarter turns in 0..3, shared by the preview and by the placed objects.
        /// </summary>
        int rotation;

        IDisplayInstance previewDisplayInstance;
        /// <summary>
        /// Placeholder from which the preview display reads its position and angles; null while the
        /// mode is inactive.
        /// </summary>
        MapObjectPlaceholder previewObj;

        public PlaceObjectInputMode(InputManager inputManager, MapObjectType objectType, MapInstance map, MapScript mapDisplayScript) : base(inputManager)
        {
            this.objectType = objectType;
            this.map = map;
            this.mapDisplayScript = mapDisplayScript;
        }

        public override void ActivateMode(Action onModeDeactivated)
        {
            base.ActivateMode(onModeDeactivated);
            lastMousePosition = inputManager.GetMapMousePosition();

            if (objectType == null)
            {
                // CycleObj ends by calling SetupPreview, so both branches create a preview.
                CycleObj();
            }
            else
            {
                SetupPreview();
            }
        }

        public override void DeactivateMode()
        {
            base.DeactivateMode();

            if (previewDisplayInstance != null)
                mapDisplayScript.PrefabDisplayManager.RemoveDisplay(previewDisplayInstance);

            // Both are cleared so a later activation starts without a stale display.
            previewObj = null;
            previewDisplayInstance = null;
        }

        public void CycleObj()
        {
            var types = new List<MapObjectType>(TypesManager.Instance.GetAllEntities<MapObjectType>());
            // FindIndex returns -1 for a type missing from the list, the same as having no type,
            // so the next index is 0.
            var prevIndex = objectType == null ? -1 : types.FindIndex(x => x == objectType);
            // Wraps around: with 3 types, index 2 becomes 0. At least one registered type is
            // needed, since the modulo by a zero count throws.
            prevIndex = ++prevIndex % types.Count;
            objectType = types[prevIndex];

            SetupPreview();
        }

        protected void SetupPreview()
        {
            // The old display is removed first, so cycling never leaves more than one preview.
            if (previewDisplayInstance != null)
                mapDisplayScript.PrefabDisplayManager.RemoveDisplay(previewDisplayInstance);

            // The type's PlaceSnap flag decides whether the placeholder snaps.
            previewObj = new MapObjectPlaceholder(objectType, lastMousePosition, rotation, objectType.PlaceSnap);
            previewDisplayInstance = new MovablePrefabDisplayContainer(previewObj.PrefabName, () => previewObj.GetPrefabPosition(map.FloorHeightManager), () => previewObj.EulerAngles, "BuildPreview", previewObj);
            mapDisplayScript.PrefabDisplayManager.AddDisplay(previewDisplayInstance);
        }

        protected override void Register()
        {
            inputManager.RegisterMouseClick(0, BuildObject);

            inputManager.RegisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.RegisterKeyPressed(KeyId.RotateRight, RotateRight);

            base.Register();
        }

        protected override void Unregister()
        {
            inputManager.UnregisterMouseClick(0, BuildObject);

            inputManager.UnregisterKeyPressed(KeyId.RotateLeft, RotateLeft);
            inputManager.UnregisterKeyPressed(KeyId.RotateRight, RotateRight);
            base.Unregister();
        }

        protected override void MouseMovedNoDrag(WorldPosition newMousePosition)
        {
            base.MouseMovedNoDrag(newMousePosition);
            UpdatePreviewPosition(newMousePosition);
        }

        protected virtual void BuildObject(IEnumerable<IClickableMapScript> clickableObjects, WorldPosition position)
        {
            if (objectType.PlaceSnap)
            {
                // Computes the snapped placement for the type's size and rotation; the object is
                // created at the resulting center.
                var tempPos = new MapObjectPositionCalc(position, objectType.Size, rotation, true);
                map.AddMapObject(objectType.CreateObjectState(tempPos.center, rotation));
            }
            else
            {
                map.AddMapObject(objectType.CreateObjectState(position, rotation));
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
            // Redraws the preview at the last mouse position with the new rotation.
            UpdatePreviewPosition(lastMousePosition);
        }

        protected virtual void UpdatePreviewPosition(WorldPosition pos)
        {
            // Needs previewObj to be set, which ActivateMode ensures.
            previewObj.SetPosition(pos, rotation);
        }
    }
}
