/*
 * Completes when enough buildings of one type are enabled, and can also require that they are
 * running a given production. StepStarted takes a snapshot of the buildings already on the city
 * map and subscribes to new ones. StepEnded unsubscribes. Each completion check counts the tracked
 * buildings that match.
 */
using System.Linq;
using Infrastructure;
using System.Collections.Generic;

namespace RalsaNo
{
    public class MissionObjectiveActiveBuilding : MissionObjectiveBase
    {
        protected MapObjectType buildingType;
        protected int amount;
        protected ProductionType neededActiveProduction;
        protected bool requiresActive;
        protected HashSet<MapObject> objects;

        public MissionObjectiveActiveBuilding(ConfigEntity objectiveConfig) : base(objectiveConfig)
        {
            objects = new HashSet<MapObject>();
            buildingType = objectiveConfig.GetValue<MapObjectType>(ConfigConstants.PropertyMapObject);
            amount = objectiveConfig.GetValueOrDefault(ConfigConstants.PropertyAmount, 1);
            neededActiveProduction = objectiveConfig.GetValueOrDefault(
                ConfigConstants.PropertyProductionReference,
                (ProductionType)null);
            // "needs-active" defaults to true. It only matters when a production is required.
            requiresActive = objectiveConfig.GetValueOrDefault("needs-active", true);
            SetTexts(buildingType.Name, amount, neededActiveProduction?.Name);
        }

        public override void StepStarted()
        {
            base.StepStarted();
            MapInstance map = SystemsManager.Instance?.MapManager?.CityMap;
            // Buildings already on the map are gathered here. Ones placed later during the step
            // are added through ObjectAdded. Removed buildings are not taken out of the set.
            objects = new HashSet<MapObject>(map.ObjectsManager.GetObjectsOfType(buildingType));
            map.ObjectsManager.onObjectAdded += ObjectAdded;
        }

        public override void StepEnded()
        {
            MapInstance map = SystemsManager.Instance?.MapManager?.CityMap;
            map.ObjectsManager.onObjectAdded -= ObjectAdded;
            base.StepEnded();
        }

        public override bool IsObjectiveComplete(float deltaTime, float unscaledTime)
        {
            // The whole set is counted again on every check. With an amount of 2 and three tracked
            // buildings of which one is disabled, the count is 2, so the objective is done.
            return objects.Where((x) => IsMatchingObj(x)).Count() >= amount;
        }

        protected bool IsMatchingObj(MapObject obj)
        {
            // With no production required, the building only needs to be enabled, whatever
            // requiresActive says.
            if (neededActiveProduction == null)
            {
                return obj.MapInstance.DisableSystem.IsObjectEnabled(obj);
            }

            // A production component must have the required production selected. If requiresActive
            // is true, the building must also be enabled and that component must be producing. If
            // it is false, a selected production is enough.
            return (!requiresActive || obj.MapInstance.DisableSystem.IsObjectEnabled(obj))
                       && !obj.GetComponentsOfType<MapObjectComponentProduction>()
                              .Where((x) => (x.CurrentProduction == neededActiveProduction)
                                                && (!requiresActive || x.IsProducing))
                              .IsEmpty();
        }

        protected void ObjectAdded(MapObject obj)
        {
            if (obj.Type == buildingType)
            {
                objects.Add(obj);
            }
        }
    }
}
