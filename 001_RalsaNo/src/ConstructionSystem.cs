/*
 * Places new constructions on the map and turns under-construction placeholders into finished
 * objects. AddConstruction either uses a free building or charges the costs. It then adds a
 * placeholder object sized to the finished building, with an under-construction component, and
 * finishes it at once through PerformConstruction. PerformConstruction swaps the placeholder for
 * the real object and triggers the side effects of building it. The handler registered with the
 * objects manager keeps the set of under-construction components current, and Simulate advances
 * each one and finishes those that report Complete.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class ConstructionSystem
    {
        protected MapInstance map;
        protected ConstructionStorageSystem constructionStorage;
        protected HashSet<MapObjectComponentUnderConstruction> constructionObjects;

        public ConstructionSystem(MapInstance map, ConstructionStorageSystem constructionStorage)
        {
            this.map = map;
            this.constructionStorage = constructionStorage;
            constructionObjects = new HashSet<MapObjectComponentUnderConstruction>();

            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentUnderConstruction>(AddUnderConstruction, RemoveUnderConstruction);
        }

        public void AddUnderConstruction(MapObjectComponentUnderConstruction component)
        {
            constructionObjects.Add(component);
        }

        public void RemoveUnderConstruction(MapObjectComponentUnderConstruction component)
        {
            constructionObjects.Remove(component);
        }

        public void Simulate(float deltaTime, MapInstance map)
        {
            // A copy is iterated because PerformConstruction removes map objects, and the set may
            // change through the registered handlers during the loop.
            foreach (MapObjectComponentUnderConstruction component in new List<MapObjectComponentUnderConstruction>(constructionObjects))
            {
                component.AdvanceConstruction(deltaTime);
                if (component.Complete)
                {
                    PerformConstruction(component);
                }
            }
        }

        public MapObject AddConstruction(int constructionTypeId, WorldPosition center, int rotation, MapInstance map, List<GameComponentState> subComponents, bool showErrorMessages)
        {
            ConstructionType constructionType = TypesManager.Instance.GetById<ConstructionType>(constructionTypeId);
            HashSet<int> rewardIds = GetFreeBuildingUpgrades(constructionType);
            // Null means no free building is available, so the costs must be paid; an empty set
            // means the building is free but grants no upgrades.
            if (rewardIds == null)
            {
                if (!GameUtils.RemoveCostsOrShowError(constructionType.Costs, showErrorMessages))
                {
                    return null;
                }
                rewardIds = new HashSet<int>();
            }
            // The placeholder type is looked up by a key built from the finished object's
            // footprint, so a 3 by 2 building uses the placeholder made for size 3 and 2.
            MapObjectState state = TypesManager.Instance.GetByKey<MapObjectType>(string.Format(ConfigConstants.ConstructionPlaceholderIdFormat, constructionType.ConstructedObject.Size.x, constructionType.ConstructedObject.Size.y)).CreateObjectState(center, rotation);
            MapObject mapObject = map.AddMapObject(state);
            if (!constructionType.NoAnaltics)
            {
                AnalyticsManager.LogBuildingBuilt(constructionType, 1);
            }

            MapObjectComponentUnderConstructionState underConstructionState = new MapObjectComponentUnderConstructionState(subComponents, constructionType);
            MapObjectComponentUnderConstruction constructionComponent = (MapObjectComponentUnderConstruction)mapObject.AddComponent(underConstructionState);
            // The placeholder is finished right away, so mapObject now refers to the constructed
            // object and the rewards below attach to it rather than to the removed placeholder.
            mapObject = PerformConstruction(constructionComponent);

            foreach (int rewardId in rewardIds)
            {
                map.UpgradesManager.AddUpgrade(TypesManager.Instance.GetById<BuildingUpgradeType>(rewardId), mapObject);
            }

            // Targets are gathered into a set first, so an object spanning several of the new
            // tiles is removed only once, and nothing is removed while GetObjectsInTile is being
            // enumerated.
            HashSet<MapObject> destroyTargets = new HashSet<MapObject>();
            foreach (var tile in mapObject.Positions)
            {
                foreach (MapObject obj in map.ObjectsManager.GetObjectsInTile(tile))
                {
                    if (!obj.Type.TypeComponents.GetComponentsOfType<MapObjectComponentDestroyOnBuild>().IsEmpty())
                    {
                        destroyTargets.Add(obj);
                    }
                }
            }
            foreach (var obj in destroyTargets)
            {
                map.ObjectsManager.RemoveObject(obj);
            }

            PubsubManager.Instance.DispatchBalanceDirty();
            return mapObject;
        }

        /// <summary>
        /// Pops the reward upgrade ids of one stored free building when any exist; the debug
        /// free-build setting gives an empty set instead.
        /// </summary>
        protected HashSet<int> GetFreeBuildingUpgrades(ConstructionType constructionType)
        {
            GlobalStorageSystem constructionRewards = SystemsManager.Instance.GlobalStorageSystem;
            if (constructionRewards.GetFreeBuildingsAmount(constructionType) > 0)
            {
                return constructionRewards.PopFreeBuilding(constructionType);
            }
            else if (DebugSettings.Instance.freeBuildings)
            {
                return new HashSet<int>();
            }
            return null;
        }

        protected MapObject PerformConstruction(MapObjectComponentUnderConstruction component)
        {
            ConstructionType type = component.ConstructionType;
            List<GameComponentState> subComponents = new List<GameComponentState>();
            // State from each IConstructionInfo sub-component carries over into the finished
            // object's state.
            subComponents.AddRange(component.GetComponentsOfType<IConstructionInfo>().Select(x => x.GetInfoState()));
            // The finished object reuses the placeholder's center and rotation, so both must be
            // read before the placeholder is removed on the next line.
            MapObjectState state = type.ConstructedObject.CreateObjectState(component.ConstructionObject.CenterPosition, component.ConstructionObject.Rotation, subComponents);
            
            map.RemoveMapObject(component.ConstructionObject);
            MapObject mapObject = map.AddMapObject(state);
            
            SystemsManager.Instance.BuildManager.MarkObjectBuilt(type.ConstructedObject);

            PlayerCharacter.Instance.PlayerExperience.AddExperience(type.ExpValue);

            // The appear effect is spawned only when the type names a prefab and that resource
            // loads; it is placed at the object's center, raised to the floor height of its grid
            // tile.
            GameObject prefab = string.IsNullOrEmpty(mapObject.Type.AppearPrefab) ? null : ResourceLoader<GameObject>.GetResource("Prefabs/Other", mapObject.Type.AppearPrefab);
            if (prefab != null)
            {
                var obj = Object.Instantiate(prefab, mapObject.CenterPosition.ToVector3(mapObject.MapInstance.FloorHeightManager.GetHeight(mapObject.CenterPosition.ToGridPosition())), Quaternion.identity);
            }
            SystemsManager.Instance?.PubsubManager.DispatchConstructionDone(type, mapObject);
            SystemsManager.Instance.PlayerMissionsSystem.EnqueueMissions(type.MissionsOnBuild);
            return mapObject;
        }
    }
}
