/*
 * Links item distributors on the map to the receivers within their range, and routes each
 * distributor's demand and arriving items through those links. The constructor registers add and
 * remove handlers with the map's object manager. The two dictionaries hold the same links from
 * both sides, so every add or remove updates both. On Initialize, each distributor gets two
 * callbacks: GetDemandInventory sums the input demand of its in-range receivers, and ItemArrived
 * hands arriving items to them. AddConstruction places a placeholder object for a construction
 * type, finishes it at once when it has no build time and HasCosts passes, then removes objects
 * marked to be destroyed on build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using RalsaNo.State;

namespace RalsaNo
{
    public class ItemDistributionSystem
    {
        /// <summary>
        /// Treats several demand inventories as one by summing their counts. They are held in a
        /// set, so adding the same demand twice counts it once.
        /// </summary>
        public class CombinedDemandInventory : IDemandInventory
        {
            protected HashSet<IDemandInventory> demands;

            public CombinedDemandInventory(IEnumerable<IDemandInventory> demands)
            {
                this.demands = new HashSet<IDemandInventory>(demands);
            }

            public CombinedDemandInventory()
            {
                demands = new HashSet<IDemandInventory>();
            }

            public void AddDemand(IDemandInventory add)
            {
                demands.Add(add);
            }
            
            public void RemoveDemand(IDemandInventory remove)
            {
                demands.Remove(remove);
            }

            /// <summary>
            /// Sums the count for the item over every demand, giving 0 when there are none.
            /// </summary>
            public int GetItemCount(ItemType itemType)
            {
                int n = 0;
                foreach (IDemandInventory demand in demands)
                {
                    n += demand.GetItemCount(itemType);
                }

                return n;
            }

            /// <summary>
            /// Checks each requested item against the combined demand counts. For example, a
            /// request of 5 iron against demands of 3 and 1 leaves 1, so the result is false. An
            /// empty request gives true, and an item with amount 0 always passes.
            /// </summary>
            public bool HasInventory(IReadOnlyInventory other)
            {
                foreach (IReadOnlyItemInstance myItemInstance in other)
                {
                    int amount = myItemInstance.Amount;
                    foreach (IDemandInventory demand in demands)
                    {
                        amount -= demand.GetItemCount(myItemInstance.ItemType);
                        // Stops early once the combined count covers the requested amount.
                        if (amount <= 0)
                        {
                            break;
                        }
                    }

                    if (amount > 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Per-distributor record: its in-range receivers, its cached combined demand, and the game
        /// time of the last rebuild. The starting value of -1 makes the first request rebuild for
        /// any game time above -1.
        /// </summary>
        public class DistributorInfo
        {
            public HashSet<MapObjectComponentItemReceiver> receivers;
            public CombinedDemandInventory demandInventory;
            public float lastUpdated = -1;
        }

        protected MapInstance map;
        protected TimeManager timeManager;
        
        /// <summary>
        /// Forward links from each distributor to the receivers within its range.
        /// </summary>
        protected Dictionary<MapObjectComponentItemDistributor, DistributorInfo> distributors = new Dictionary<MapObjectComponentItemDistributor, DistributorInfo>();
        /// <summary>
        /// Reverse links from each receiver to the distributors whose range reaches it, kept in
        /// step with the receivers sets in distributors.
        /// </summary>
        protected Dictionary<MapObjectComponentItemReceiver, HashSet<MapObjectComponentItemDistributor>> receivers = new Dictionary<MapObjectComponentItemReceiver, HashSet<MapObjectComponentItemDistributor>>();

        public ItemDistributionSystem(MapInstance map, TimeManager timeManager)
        {
            this.map = map;
            this.timeManager = timeManager;

            // From here on, each distributor or receiver component added to or removed from the
            // map runs these handlers.
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentItemDistributor>(AddDistributor, RemoveDistributor);
            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentItemReceiver>(AddReceiver, RemoveReceiver);
        }

        public void AddDistributor(MapObjectComponentItemDistributor component)
        {
            // Starts empty; GetDemandInventory replaces it on the first request because
            // lastUpdated is -1.
            CombinedDemandInventory demandInventory = new CombinedDemandInventory();
            component.Initialize(GetDemandInventory, ItemArrived);
            // Only receivers already registered are found, since the search runs over the
            // receivers dictionary keys; receivers added later link themselves in AddReceiver.
            var receivers = GetReceiversInRange(component);
            distributors[component] = new DistributorInfo()
            {
                demandInventory = demandInventory,
                receivers = receivers
            };

            foreach (MapObjectComponentItemReceiver receiver in receivers)
            {
                // The indexer needs each found receiver to have a set already, which holds because
                // the search draws from these same keys.
                this.receivers[receiver].Add(component);
            }
        }

        public void RemoveDistributor(MapObjectComponentItemDistributor component)
        {
            // Drops the distributor from each linked receiver's set before forgetting it, so no
            // receiver keeps a link to it.
            foreach (MapObjectComponentItemReceiver receiver in distributors[component].receivers)
            {
                receivers[receiver].Remove(component);
            }

            distributors.Remove(component);
        }

        public void AddReceiver(MapObjectComponentItemReceiver component)
        {
            // Links the new receiver to every distributor whose own range reaches it and keeps
            // that same set as its reverse links.
            HashSet<MapObjectComponentItemDistributor> dist = GetDistributorsInRange(component);
            foreach (var distributor in dist)
            {
                distributors[distributor].receivers.Add(component);
            }

            receivers[component] = dist;
        }

        public void RemoveReceiver(MapObjectComponentItemReceiver component)
        {
            // Unlinks the receiver from each distributor in its reverse set, then forgets it.
            foreach (var distributor in receivers[component])
            {
                distributors[distributor].receivers.Remove(component);
            }

            receivers.Remove(component);
        }
        
        public MapObject AddConstruction(int constructionTypeId, WorldPosition center, int rotation, MapInstance map, List<GameComponentState> subComponents)
        {
            ConstructionType constructionType = TypesManager.Instance.GetById<ConstructionType>(constructionTypeId);
            // The placeholder type is picked by a key formatted from the constructed object's
            // width and height.
            MapObjectState objectState = TypesManager.Instance.GetByKey<MapObjectType>(string.Format(ConfigConstants.ConstructionPlaceholderIdFormat, constructionType.ConstructedObject.Size.x, constructionType.ConstructedObject.Size.y)).CreateObjectState(center, rotation);
            MapObject obj = map.AddMapObject(objectState);

            MapObjectComponentUnderConstructionState completeState = new MapObjectComponentUnderConstructionState(subComponents, constructionType);
            MapObjectComponentUnderConstruction component = (MapObjectComponentUnderConstruction) obj.AddComponent(completeState);

            // With a build time of zero or less and costs passing HasCosts, the placeholder is
            // replaced right away, and obj then refers to the finished object, so the tile scan
            // uses its positions.
            if (constructionType.BuildTime <= 0 && GameUtils.HasCosts(null, constructionType.Costs))
            {
                obj = PerformConstruction(component);
            }

            
            // Collected into a set first, so an object covering several tiles is removed once and
            // nothing is removed while the tile lists are being walked.
            HashSet<MapObject> toRemove = new HashSet<MapObject>();
            foreach (GridPosition pos in obj.Positions)
            {
                foreach (MapObject other in map.ObjectsManager.GetObjectsInTile(pos))
                {
                    if (!other.Type.TypeComponents.GetComponentsOfType<MapObjectComponentDestroyOnBuild>().IsEmpty())
                    {
                        toRemove.Add(other);
                    }
                }
            }

            foreach (MapObject destroy in toRemove)
            {
                map.ObjectsManager.RemoveObject(destroy);
            }

            return obj;
        }

        /// <summary>
        /// Gathers state from the placeholder's IConstructionInfo components and passes it as
        /// sub-components of the finished object, placed at the placeholder's center and rotation,
        /// then returns the newly added object.
        /// </summary>
        protected MapObject PerformConstruction(MapObjectComponentUnderConstruction component)
        {
            ConstructionType constructionType = component.ConstructionType;
            
            List<GameComponentState> subComponents = new List<GameComponentState>();
            subComponents.AddRange(component.GetComponentsOfType<IConstructionInfo>().Select(x => x.GetInfoState()));

            MapObjectState objectState = constructionType.ConstructedObject
                .CreateObjectState(component.ConstructionObject.CenterPosition, component.ConstructionObject.Rotation, subComponents);
            map.RemoveMapObject(component.ConstructionObject);
            return map.AddMapObject(objectState);
        }

        protected HashSet<MapObjectComponentItemReceiver> GetReceiversInRange(
            MapObjectComponentItemDistributor distributor)
        {
            HashSet<MapObjectComponentItemReceiver> inRange = new HashSet<MapObjectComponentItemReceiver>();
            // Compares squared distances, which avoids a square root: a range of 4 gives 16, and a
            // receiver at squared distance 16 is included.
            float rangeSquared = distributor.Range * distributor.Range;
            foreach (MapObjectComponentItemReceiver receiver in receivers.Keys)
            {
                if (receiver.MapObject.GetDistanceSquared(distributor.MapObject) <= rangeSquared)
                {
                    inRange.Add(receiver);
                }
            }

            return inRange;
        }

        protected HashSet<MapObjectComponentItemDistributor> GetDistributorsInRange(
            MapObjectComponentItemReceiver receiver)
        {
            HashSet<MapObjectComponentItemDistributor> inRange = new HashSet<MapObjectComponentItemDistributor>();
            foreach (MapObjectComponentItemDistributor distributor in distributors.Keys)
            {
                // Each distributor has its own range, so the square is taken per distributor.
                float rangeSquared = distributor.Range * distributor.Range;
                if (distributor.MapObject.GetDistanceSquared(receiver.MapObject) <= rangeSquared)
                {
                    inRange.Add(distributor);
                }
            }

            return inRange;
        }
        
                
        /// <summary>
        /// Rebuilds the combined demand at most once per game time. If the game time is 10.5, the
        /// first call rebuilds and sets lastUpdated to 10.5, and later calls at 10.5 return the
        /// cached result.
        /// </summary>
        protected IDemandInventory GetDemandInventory(MapObjectComponentItemDistributor distributor)
        {
            var info = distributors[distributor];
            float time = timeManager.GameTime;
            if (info.lastUpdated >= time)
            {
                return info.demandInventory;
            }

            info.lastUpdated = time;
            
            // A new combined inventory is built rather than cleared, so one returned earlier keeps
            // its old set of demands.
            info.demandInventory = new CombinedDemandInventory();
            foreach (MapObjectComponentItemReceiver receiver in info.receivers)
            {
                foreach (IInputInventory inventory in receiver.MapObject.GetComponentsOfType<IInputInventory>())
                {
                    info.demandInventory.AddDemand(inventory.InputDemand);
                }
            }

            return info.demandInventory;
        }

        /// <summary>
        /// Gives each receiver's input inventories their current demand for the item, as far as the
        /// arrived amount goes, and stops once it is used up. Whatever is left after all receivers
        /// is logged, not returned.
        /// </summary>
        protected void ItemArrived(MapObjectComponentItemDistributor distributor, ItemType item, int amount)
        {
            foreach (MapObjectComponentItemReceiver receiver in distributors[distributor].receivers)
            {
                foreach (IInputInventory inputInventory in receiver.MapObject.GetComponentsOfType<IInputInventory>())
                {
                    // Gives no more than each inventory asks for: with 10 arrived and a demand of
                    // 4, it gives 4 and leaves 6 for the rest.
                    int given = Mathf.Min(amount, inputInventory.InputDemand.GetItemCount(item));
                    inputInventory.InputItemsArrived(item, given);
                    amount -= given;
                }

                // Checked after each receiver, so all inventories of the current receiver are
                // visited before stopping.
                if (amount <= 0)
                {
                    return;
                }
            }

            if (amount > 0)
            {
                Debug.LogException(new LoggedException("Construction yard received {0} but no one needs it", 
                    item.Key));
            }
        }
    }
}
