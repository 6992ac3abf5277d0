using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Shows the power links between distributors as arcs, one object per giver-receiver link,
    /// spanning from the giver's electric point to the receiver's: placed at the middle, facing
    /// the receiver and stretched along z to the link's length. Links follow the power system's
    /// connection events.
    /// </summary>
    public class TeslaElectricityDisplayManager : MonoBehaviour
    {
        protected MapInstance map;
        protected PowerSystem powerSystem;
        protected Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, GameObject>> arcs =
            new Dictionary<MapObjectComponentPowerDist, Dictionary<MapObjectComponentPowerDist, GameObject>>();

        public static TeslaElectricityDisplayManager Create(Transform parent, MapInstance map, PowerSystem powerSystem)
        {
            var manager = new GameObject("TeslaElectricityDisplayManager").AddComponent<TeslaElectricityDisplayManager>();
            manager.transform.SetParent(parent);
            manager.map = map;
            manager.powerSystem = powerSystem;
            // The power flow maps each receiver to its giver.
            foreach (var link in powerSystem.PowerFlow)
            {
                manager.ConnectionAdded(link.Value, link.Key);
            }
            powerSystem.onDistributorConnectionAdded += manager.ConnectionAdded;
            powerSystem.onDistributorConnectionRemoved += manager.ConnectionRemoved;
            return manager;
        }

        protected void OnDestroy()
        {
            if (powerSystem != null)
            {
                powerSystem.onDistributorConnectionAdded -= ConnectionAdded;
                powerSystem.onDistributorConnectionRemoved -= ConnectionRemoved;
            }
        }

        protected void ConnectionAdded(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            var from = GetElectricPoint(giver);
            var to = GetElectricPoint(receiver);
            var arc = new GameObject("Tesla " + giver.MapObject.EntityId + "-" + receiver.MapObject.EntityId);
            arc.transform.SetParent(transform);
            arc.transform.position = (from + to) * 0.5f;
            if (to != from)
            {
                arc.transform.forward = to - from;
            }
            arc.transform.localScale = new Vector3(1, 1, Vector3.Distance(from, to));
            ConnectionRemoved(giver, receiver);
            arcs.GetOrAddNew(giver)[receiver] = arc;
        }

        protected void ConnectionRemoved(MapObjectComponentPowerDist giver, MapObjectComponentPowerDist receiver)
        {
            var arc = arcs.GetOrDefault(giver)?.GetOrDefault(receiver);
            if (arc != null)
            {
                Destroy(arc);
                arcs[giver].Remove(receiver);
            }
        }

        /// <summary>
        /// The distributor's configured electric position, turned with its object and raised by
        /// the floor height of its tile.
        /// </summary>
        protected Vector3 GetElectricPoint(MapObjectComponentPowerDist distributor)
        {
            var obj = distributor.MapObject;
            var height = map.FloorHeightManager.GetHeight(obj.CenterPosition.ToGridPosition());
            return obj.CenterPosition.ToVector3(height) + Quaternion.Euler(obj.EulerAngles) * distributor.ElectricPosition;
        }
    }
}
