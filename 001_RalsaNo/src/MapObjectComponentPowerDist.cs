/*
 * Serves a map object's power-distribution settings: the range and start-point flag are read from
 * its config entry once, at construction, along with an electric position from the same entry. The
 * nested config class also exposes the range to range-display code through IHasRangeDisplay.
 * Nothing here changes these values after construction, though subclasses may set
 * ElectricPosition.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;
using Random = Infrastructure.Random;
using static Constants;
using static RalsaNo.GameUtils;
using static SystemUtils;

namespace RalsaNo
{
    public class MapObjectComponentPowerDist : MapObjectComponent
    {
        public class ComponentConfigData : ComponentConfigDataBase, IHasRangeDisplay
        {
            #region IHasRangeDisplay

            public float RangeDisplay => range;

            #endregion

            public float range;
            public bool isStartPoint;

            public ComponentConfigData(ConfigEntity config)
            {
                range = config.GetValue<float>(ConfigConstants.PropertyRange);
                // isStartPoint falls back to false when the key is absent, while range and the
                // electric position are read with no default.
                isStartPoint = config.GetValueOrDefault<bool>(ConfigConstants.PropertyIsStartPoint, false);
            }
        }

        protected ComponentConfigData config;

        public float Range => config.range;

        public bool IsStartPoint => config.isStartPoint;

        public Vector3 ElectricPosition { get; protected set; }

        RalsaNo.State.MapObjectComponentPowerDistState State => (RalsaNo.State.MapObjectComponentPowerDistState)state;

        public MapObjectComponentPowerDist(RalsaNo.State.MapObjectComponentPowerDistState state, MapObject obj) : base(state, obj)
        {
            config = new ComponentConfigData(ComponentConfig);
            ElectricPosition = ComponentConfig.GetValue<Vector3>("electric-position");
        }
    }
}
