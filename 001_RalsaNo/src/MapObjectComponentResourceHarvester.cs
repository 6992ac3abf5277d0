/*
 * Extends production so that costs in one configured resource are drawn from map deposits within a
 * set distance rather than from input. The list of nearby deposits is cached. Any map-wide
 * resource add or remove drops that cache and flags a recount; the first recount subscribes to
 * those events, and ComponentRemoved unsubscribes. DestroyIfNeeded removes the harvester and its
 * deposits once output is empty and no deposit in range has units left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;
using static RalsaNo.GameUtils;
using Random = Infrastructure.Random;
using static RalsaNo.Constants;
using static SystemUtils;

namespace RalsaNo
{
    public class MapObjectComponentResourceHarvester : MapObjectComponentProduction
    {
        public class ComponentConfigData : MapObjectComponentProduction.ComponentConfigData
        {
            public ItemType resource;
            public float distance;

            public ComponentConfigData(ConfigEntity config) : base(config)
            {
                resource = config.GetValue<ItemType>(ConfigConstants.PropertyMapResource);
                distance = config.GetValueOrDefault<float>(ConfigConstants.PropertyDistance, 0);
            }
        }

        protected List<MapObjectComponentResource> nearbyResources;
        public int NearbyResourceCount
        {
            get
            {
                // Reading the count first refreshes it when flagged, which may raise
                // onResourceCountChanged.
                CheckResources();
                return _nearbyResourceCount;
            }
        }

        public ItemType Resource => MyConfig.resource;

        protected RalsaNo.State.MapObjectComponentResourceHarvesterState State =>
            (RalsaNo.State.MapObjectComponentResourceHarvesterState)state;

        protected ComponentConfigData MyConfig => (ComponentConfigData)configData;

        /// <summary>
        /// needRecheckResources marks the cached total as stale. _nearbyResourceCount stays -1
        /// until the first recount, which is how CheckResources knows the event handlers are not
        /// yet attached.
        /// </summary>
        protected bool needRecheckResources = true;
        protected int _nearbyResourceCount = -1;

        public event Action<int> onResourceCountChanged;

        public MapObjectComponentResourceHarvester(RalsaNo.State.MapObjectComponentResourceHarvesterState state,
            MapObject obj) : base(state, obj)
        {
            // Replaces the config object built by the base constructor with the derived type that
            // MyConfig casts to; it reads the same entry, so the production types match.
            configData = new ComponentConfigData(ComponentConfig);
        }

        public override void ComponentRemoved()
        {
            Map.ResourcesSystem.onResourceAdded -= MapResourcesChanged;
            Map.ResourcesSystem.onResourceRemoved -= MapResourcesChanged;
            
            base.ComponentRemoved();
        }

        public override bool RemoveCosts(ItemType item, int amount)
        {
            CheckResources();

            // Costs in the harvested item come from deposits one unit at a time. If deposits run
            // out partway, units already taken stay spent, the upkeep component is disabled and
            // false is returned. The debug infinite-resources setting skips the deduction but
            // still succeeds. All other items go through the base input inventory.
            if (item == MyConfig.resource)
            {
                if (!DebugSettings.Instance.infiniteResources)
                {
                    for (int i = 0; i < amount; i++)
                    {
                        if (!ReduceResource())
                        {
                            MapObject.GetComponentOfType<MapObjectComponentUpkeep>()?.SetPlayerDisabled(true);
                            return false;
                        }
                    }
                }

                return true;
            }
            else
            {
                return base.RemoveCosts(item, amount);
            }
        }

        public void SetImporter(MapObjectComponentImporter importer)
        {
            State.importerRef = importer.GetObjectRef();
        }

        public bool DestroyIfNeeded()
        {
            // nearbyResources is null before the first check or after a map change, and
            // CheckResources rebuilds it only while a recheck is flagged.
            if (nearbyResources == null)
            {
                CheckResources();
            }

            if (OutputInventory.IsEmpty && nearbyResources != null && nearbyResources.Count == 0)
            {
                // The list is fetched again with empty deposits allowed, since the cached list
                // only ever held deposits that still had units.
                foreach (var res in GetNearbyResources(true))
                {
                    // destroy this resource
                    Map.RemoveMapEntityDelayed(res.MapObject);
                }

                Map.RemoveMapEntityDelayed(MapObject);
                return true;
            }

            return false;
        }

        protected void CheckResources()
        {
            if (!needRecheckResources) return;

            // Subscribes only on the first recount, because _nearbyResourceCount is -1 only before
            // that and never returns to it.
            if (_nearbyResourceCount < 0)
            {
                Map.ResourcesSystem.onResourceAdded += MapResourcesChanged;
                Map.ResourcesSystem.onResourceRemoved += MapResourcesChanged;
            }

            if (nearbyResources == null)
            {
                nearbyResources = GetNearbyResources(false);
            }

            _nearbyResourceCount = 0;
            foreach (var res in nearbyResources)
            {
                _nearbyResourceCount += res.Remaining;
            }

            onResourceCountChanged?.Invoke(_nearbyResourceCount);
            needRecheckResources = false;
        }

        protected void MapResourcesChanged(MapObjectComponentResource res)
        {
            // Any resource change anywhere on the map drops the cached list, since the changed
            // deposit may lie within range.
            needRecheckResources = true;
            nearbyResources = null;
        }

        protected bool ReduceResource()
        {
            if (nearbyResources == null || nearbyResources.Count == 0)
            {
                return false;
            }

            MapObjectComponentResource res;
            // Drops exhausted deposits from the head of the list until one with units is found or
            // the list runs out.
            do
            {
                res = nearbyResources.First();
                if (res.Remaining <= 0)
                {
                    nearbyResources.RemoveAt(0);
                }
            } while (res.Remaining <= 0 && nearbyResources.Count > 0);

            if (res.Remaining <= 0)
            {
                needRecheckResources = true;
                return false;
            }

            res.ReduceCount();
            if (res.Remaining <= 0)
            {
                nearbyResources.Remove(res);
            }

            needRecheckResources = true;
            return true;
        }

        protected List<MapObjectComponentResource> GetNearbyResources(bool allowEmpty)
        {
            List<MapObjectComponentResource> list = new List<MapObjectComponentResource>();

            // Compares squared distances to avoid a square root. With the default distance of 0,
            // only objects at zero distance qualify.
            float distSq = MyConfig.distance * MyConfig.distance;
            foreach (var obj in MapObject.MapInstance.ObjectsManager.GetObjectsWithResource(MyConfig.resource))
            {
                if (obj.GetDistanceSquared(MapObject) > distSq)
                {
                    continue;
                }

                list.AddRange(obj.GetComponentsOfType<MapObjectComponentResource>().Where(x =>
                    x.Resource == MyConfig.resource && (allowEmpty || x.Remaining > 0)));
            }

            return list;
        }
    }
}
