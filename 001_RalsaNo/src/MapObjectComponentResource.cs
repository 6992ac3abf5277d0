/*
 * Represents a resource deposit on the map. Its remaining count and starting amount live in
 * persisted state and are rolled once, when the deposit is new; ReduceCount lowers the count one
 * unit at a time. It also lists build options from the gathering construction category that pass
 * build-limit checks at this object's position and rotation. An interaction counts as available
 * when any of those options is currently constructible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using Random = Infrastructure.Random;

namespace RalsaNo
{
    public class MapObjectComponentResource : MapObjectComponentWithWindow, ISelectedWidget
    {
        public class ComponentConfigData : ComponentConfigDataBase
        {
            public ItemType resourceType;
            public int minAmount;
            public int maxAmount;

            public MapObjectType gatherableType;
            public RangeValue gatherableAmount;

            public ComponentConfigData(ConfigEntity config)
            {
                resourceType = config.GetValue<ItemType>(ConfigConstants.PropertyMapResource);
                minAmount = config.GetValue<int>(ConfigConstants.PropertyMinimum);
                maxAmount = config.GetValue<int>(ConfigConstants.PropertyMaximum);
                gatherableType = config.GetValueOrDefault<MapObjectType>("gatherable", null);
                gatherableAmount = config.GetValueOrDefault<RangeValue>("gatherableamount", new RangeValue(1.0f));
            }
        }

        protected ComponentConfigData configData;

        public ItemType Resource => configData.resourceType;
        public MapObjectType Gatherable => configData.gatherableType;
        public int Remaining => State.count;
        public int Max => State.startAmount;
        public float OrderValue => 3.0f;

        RalsaNo.State.MapObjectComponentResourceState State => (RalsaNo.State.MapObjectComponentResourceState)state;

        public MapObjectComponentResource(RalsaNo.State.MapObjectComponentResourceState state, MapObject obj) : base(state, obj)
        {
            configData = new ComponentConfigData(ComponentConfig);

            // A negative count marks a fresh deposit. The int overload of UnityEngine.Random.Range
            // excludes its upper bound, so adding 1 makes maxAmount reachable; for example, min 5
            // and max 8 give 5 to 8.
            if (this.State.count < 0)
            {
                this.State.count = UnityEngine.Random.Range(configData.minAmount, configData.maxAmount + 1);
            }

            // startAmount is set from the first count and then kept, so Max stays the original
            // size while Remaining shrinks.
            if (this.State.startAmount <= 0)
            {
                this.State.startAmount = this.State.count;
            }
        }

        public void ReduceCount()
        {
            // The count stops at zero; calling this on an empty deposit does nothing.
            if (this.State.count > 0)
            {
                State.count--;
            }
        }

        public UiWidgetBase CreateWidget()
        {
            return UiWidgetResourceScript.Create(this);
        }

        public IEnumerable<ConstructionType> GetBuildOptions()
        {
            // The build-limit reason is discarded; only pass or fail filters the options.
            return TypesManager.GetByKeyWithNull<ConstructionCategoryType>("gathering").GetAllOptions()
                .Where(x => SystemsManager.Instance.BuildManager.IsMatchBuildLimits(x, MapObject.MapInstance,
                    MapObject.CenterPosition, MapObject.Rotation, out string reason));
        }

        public override bool HasInteractionAvailable()
        {
            return !GetBuildOptions()
                .Where(x => SystemsManager.Instance.BuildManager.IsConstructionAvailable(x))
                .IsEmpty();
        }
    }
}
