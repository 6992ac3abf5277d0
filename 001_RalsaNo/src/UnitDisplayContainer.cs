/*
 * Display instance for units that reads the position from a getter on every access and reads the
 * angles from the unit. The unit also serves as the change dispatcher, so PrefabDisplayManager
 * repositions the unit's object whenever the unit reports a move.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class UnitDisplayContainer : PrefabDisplayContainer, IUnitDisplayInstance
    {

        protected Func<Vector3> positionGetter;

        public override Vector3 PrefabPosition => positionGetter();

        public override Vector3 EulerAngles => MapEntity.EulerAngles;

        public override IPositionChangeDispatcher PositionChangeDispatcher => MapEntity;

        public bool IsOnFloor { get; protected set; }

        public WorldPosition WorldPosition => WorldPosition.FromVector3(positionGetter());

        public MapEntity MapEntity { get; protected set; }

        public UnitDisplayContainer(string prefabName, Func<Vector3> positionGetter, bool isOnFloor, string objectName,
            Unit unit) : base(prefabName, positionGetter(), Vector3.zero, objectName)
        {
            this.positionGetter = positionGetter;
            IsOnFloor = isOnFloor;
            this.MapEntity = unit;
        }
    }
}
