/*
 * Represents a map entity occupying a rectangle of tiles. Its footprint, corners, closest points
 * and distances all come from one MapObjectPositionCalc, built from the state's world position,
 * the type's size and the rotation. That calculator is cached until SetPosition discards it. The
 * entity type is resolved by id as a MapObjectType through TypesManager.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class MapObject : TypedMapEntity, IHasType, IHasRect
    {
        protected MapObjectPositionCalc _posCalc;

        /// <summary>
        /// Uses the display's placeholder prefab name when there is a display and that name is not
        /// null. Otherwise it falls back to the prefab name of the object's type.
        /// </summary>
        public override string PrefabName => Display?.PlaceholderPrefabName ?? this.MapEntityType.PrefabName;
        public List<GridPosition> Positions => PosCalc.gridPositions;
        public int Rotation => this.State.rotation;
        public override Vector3 EulerAngles => MapUtils.RotationToEuler(this.State.rotation);

        public MapObjectType Type => (MapObjectType)this.MapEntityType;
        public override float VisionRange => Type.VisionRange;
        public MapObjectPositionCalc PositionCalculator => this.PosCalc;
        public GridPosition BotLeft => PosCalc.botLeft;
        public GridPosition TopRight => PosCalc.topRight;
        public bool IsPlayerObject => true;

        protected MapObjectState State => (MapObjectState)this.state;
        /// <summary>
        /// The position calculator is built lazily without snapping and then cached until
        /// position or rotation is changed through SetPosition.
        /// </summary>
        protected MapObjectPositionCalc PosCalc => _posCalc ?? (_posCalc = new MapObjectPositionCalc(this.State.worldPosition, this.Type.Size, this.State.rotation, false));

        public MapObject(MapObjectState state, MapInstance map) : base(state, map)
        {
        }

        public GridPosition GetClosestPosition(GridPosition other)
        {
            return this.PosCalc.GetClosestPosition(other);
        }

        /// <summary>
        /// Distance is found in two steps. First comes the other footprint's tile nearest to this
        /// object's center, then this footprint's tile nearest to that tile.
        /// MapUtils.GetDistanceMultiplied then measures between those two tiles.
        /// </summary>
        public int GetDistanceMultiplied(MapObjectPositionCalc other)
        {
            var otherClosestGrid = other.GetClosestPosition(this.PosCalc.center.ToGridPosition());
            var thisClosestGrid = this.GetClosestPosition(otherClosestGrid);
            return MapUtils.GetDistanceMultiplied(otherClosestGrid, thisClosestGrid);
        }

        public int GetDistanceMultiplied(MapObject other)
        {
            return this.GetDistanceMultiplied(other.PosCalc);
        }

        /// <summary>
        /// First finds the other footprint's world point nearest to this object's center. The
        /// overload below then measures from that point to this object's own nearest world point.
        /// </summary>
        public float GetDistanceSquared(MapObjectPositionCalc other)
        {
            var otherClosestWorld = other.GetClosestWorldPosition(this.PosCalc.center);
            return this.GetDistanceSquared(otherClosestWorld);
        }

        public override float GetDistanceSquared(WorldPosition pos)
        {
            var thisClosestWorld = this.PosCalc.GetClosestWorldPosition(pos);
            return pos.GetDistanceSquared(thisClosestWorld);
        }

        public override WorldPosition GetClosestWorldPoint(WorldPosition pos)
        {
            return this.PosCalc.GetClosestWorldPosition(pos);
        }

        /// <summary>
        /// A negative rotation, which is the default, keeps the current rotation. The cached
        /// calculator is cleared before the base call, so the next read of Positions, BotLeft,
        /// TopRight or any distance rebuilds it from the new position and rotation.
        /// </summary>
        public virtual void SetPosition(WorldPosition pos, int rotation = -1)
        {
            if (rotation >= 0)
            {
                this.State.rotation = rotation;
            }
            _posCalc = null;
            base.SetPosition(pos);
        }

        public MapObjectState _GetState()
        {
            return this.State;
        }

        /// <summary>
        /// The weight is supplied by the map's TakeoffManager for this object.
        /// </summary>
        public float GetWeight()
        {
            return this.map.TakeoffManager.GetObjWeight(this);
        }

        public override IEnumerable<GridPosition> GetPositions()
        {
            return this.Positions;
        }

        protected override MapEntityType GetType(int typeId)
        {
            return TypesManager.Instance.GetById<MapObjectType>(typeId);
        }
    }
}
