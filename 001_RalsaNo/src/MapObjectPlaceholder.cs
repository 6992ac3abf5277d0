/*
 * Tracks the preview of a map object being placed. Each SetPosition rebuilds the footprint
 * calculator from the cursor position, rotation and snap flag, and raises onPositionChanged.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MapObjectPlaceholder : IPositionChangeDispatcher
    {
        protected MapObjectType type;
        protected GridPosition size;
        protected MapObjectPositionCalc posCalc;
        protected int rotation;
        protected bool snap;

        public Vector3 EulerAngles => MapUtils.RotationToEuler(this.rotation);
        public string PrefabName => type.PrefabName;

        public WorldPosition CenterPosition => this.posCalc.center;

        public MapObjectPlaceholder(MapObjectType type, WorldPosition mousePosition, int rotation, bool snap = true)
        {
            this.type = type;
            this.snap = snap;
            SetPosition(mousePosition, rotation);
        }

        public void SetPosition(WorldPosition mousePosition, int rotation)
        {
            this.rotation = rotation;
            this.size = type.Size;
            posCalc = new MapObjectPositionCalc(mousePosition, this.size, this.rotation, snap);
            // The calculator is built from the type's original size. Only the stored size is
            // swapped for odd rotations, so a 2x3 type at rotation 1 or 3 keeps size 3x2.
            if (rotation % 2 == 1)
            {
                size = new GridPosition(size.y, size.x);
            }
            this.onPositionChanged?.Invoke();
        }

        public UnityEngine.Vector3 GetPrefabPosition(FloorHeightManager heightManager)
        {
            // The prefab sits 0.01 above the floor height of the center tile, plus the type's own
            // prefab offset.
            return this.posCalc.center.ToVector3(0.01f + heightManager.GetHeight(this.posCalc.center.ToGridPosition())) + type.PrefabPosition;
        }
        public event Action onPositionChanged;
    }
}
