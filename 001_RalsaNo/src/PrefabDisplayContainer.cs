/*
 * Provides display instances that PrefabDisplayManager reads to name, place and rotate a prefab
 * copy. PrefabDisplayContainer holds fixed values from construction. MovablePrefabDisplayContainer
 * replaces position and angles with getter functions evaluated on every read.
 * MovingPrefabDisplayContainer reads them from a provider that also raises change events. When the
 * dispatcher is not null, PrefabDisplayManager subscribes and re-reads position and angles on each
 * change.
 */
using System;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class MovablePrefabDisplayContainer : PrefabDisplayContainer
    {
        protected IPositionChangeDispatcher positionChangeDispatcher;
        protected Func<Vector3> positionGetter;
        protected Func<Vector3> eulerGetter;

        public override Vector3 PrefabPosition => positionGetter();

        public override Vector3 EulerAngles => eulerGetter();

        public override IPositionChangeDispatcher PositionChangeDispatcher => positionChangeDispatcher;

        public MovablePrefabDisplayContainer(string prefabName, Func<Vector3> positionGetter,
            Func<Vector3> eulerGetter, string objectName, IPositionChangeDispatcher positionChangeDispatcher) : base(
            prefabName, positionGetter(), eulerGetter(), objectName)
        {
            // The dispatcher can be any object, independent of the getters. The display manager
            // calls the getters again whenever it fires.
            this.positionChangeDispatcher = positionChangeDispatcher;
            this.positionGetter = positionGetter;
            this.eulerGetter = eulerGetter;
        }
    }

    public class MovingPrefabDisplayContainer : PrefabDisplayContainer
    {
        protected IPositionChangeAndProvider changeDispatcher;

        /// <summary>
        /// One object serves as both the event source and the value source, so values read after an
        /// event are that object's current ones.
        /// </summary>
        public override IPositionChangeDispatcher PositionChangeDispatcher => changeDispatcher;

        public override Vector3 PrefabPosition => changeDispatcher.PrefabPosition;

        public override Vector3 EulerAngles => changeDispatcher.EulerAngles;

        public MovingPrefabDisplayContainer(string prefabName, Vector3 prefabPosition, Vector3 eulerAngles,
            string objectName, IPositionChangeAndProvider changeDispatcher) : base(
            prefabName, prefabPosition, eulerAngles, objectName)
        {
            this.changeDispatcher = changeDispatcher;
        }
    }


    public class PrefabDisplayContainer : IDisplayInstance
    {
        protected Vector3 prefabPosition;

        /// <summary>
        /// Virtual so that subclasses can supply live values without changing how the display
        /// manager reads them.
        /// </summary>
        public virtual Vector3 PrefabPosition => prefabPosition;
        public virtual Vector3 EulerAngles { get; protected set; }


        /// <summary>
        /// Null means no change subscription, so the object is positioned only once when created.
        /// </summary>
        public virtual IPositionChangeDispatcher PositionChangeDispatcher => null;


        public string PrefabName { get; protected set; }
        public string ObjectName { get; protected set; }


        public PrefabDisplayContainer(string prefabName, Vector3 prefabPosition, Vector3 eulerAngles, string objectName)
        {
            PrefabName = prefabName;
            this.prefabPosition = prefabPosition;
            ObjectName = objectName;
            EulerAngles = eulerAngles;
        }
    }
}
