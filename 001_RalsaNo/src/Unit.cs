/*
 * A moving map entity whose type is a UnitType. It tracks a facing direction that normally turns
 * toward its movement and exposes that direction as a yaw angle.
 */
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class Unit : TypedMapEntity, IHasType, IMoveable
    {
        public bool manuallyUpdateFacing;

        protected Vector3 euler;

        public override Vector3 EulerAngles => euler;
        public UnitType Type => (UnitType)MapEntityType;
        public float Speed => StatModifiersManager.Instance.ApplyModifiers(Type.Speed, this, "speed");
        public HashSet<string> BlockedByTags => Type.BlockedByTags;
        public override float VisionRange => Type.VisionRange;
        public bool IsPlayerUnit { get; protected set; }

        public WorldPosition FacingDirection { get; protected set; }

        protected State.UnitState State => (State.UnitState) state;

        public Unit(State.UnitState state, MapInstance map) : base(state, map)
        {
            FacingDirection = WorldPosition.Up;
            // Called with an unlimited delta so euler is set from the initial facing right away.
            SetFacing(WorldPosition.Up, float.MaxValue);
            IsPlayerUnit = Type.Key == "player-character";
        }

        public override void SetPosition(WorldPosition pos)
        {
            if (!manuallyUpdateFacing)
            {
                // Runs before base.SetPosition because it needs the old position to get the
                // movement vector.
                SetFacing(pos - State.worldPosition, float.MaxValue);
            }
            base.SetPosition(pos);
        }

        public void SetFacing(WorldPosition wantedFacing, float deltaTime = float.MaxValue)
        {
            var angle = Vector3.SignedAngle(wantedFacing.ToVector3(0), FacingDirection.ToVector3(0), Vector3.up);
            var maxChange = NumericConstants.TempUnitRotationRate * deltaTime;
            // This is the angle still left after turning at most maxChange, keeping the original
            // sign; the new facing is the wanted direction rotated back by this remainder.
            // Example: 90 degrees off with maxChange 30 leaves 60, so the unit turns 30. With
            // float.MaxValue the remainder clamps to 0 and the facing snaps.
            var minchange = Mathf.Clamp(Mathf.Abs(angle) - maxChange, 0f, 180f) * Mathf.Sign(angle);
            var rotater = Quaternion.AngleAxis(minchange, Vector3.up);
            var newDir = rotater * wantedFacing.ToVector3(0f);
            FacingDirection = WorldPosition.FromVector3(newDir);

            euler = new Vector3(0, Utils.AngleFromVector(FacingDirection.ToVector3(0f)), 0f);
        }

        protected override MapEntityType GetType(int typeId)
        {
            return TypesManager.Instance.GetById<UnitType>(typeId);
        }
    }
}
