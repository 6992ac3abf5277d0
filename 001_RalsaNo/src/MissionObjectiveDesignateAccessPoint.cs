/*
 * Completes once any tracked building of the configured type has a slot that matches the wanted
 * access point. Exit points require an output slot carrying the configured item, while entry
 * points accept any input slot. StepStarted collects the existing buildings and subscribes to new
 * ones, and StepEnded unsubscribes.
 */
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class MissionObjectiveDesignateAccessPoint : MissionObjectiveBase
    {
        protected bool isExit;
        protected MapObjectType buildingType;
        protected ItemType item;
        protected HashSet<MapObject> objects = new HashSet<MapObject>();

        public MissionObjectiveDesignateAccessPoint(ConfigEntity objectiveConfig) : base(objectiveConfig)
        {
            // Only the exact "type" value "exit" makes this an exit objective. Any other value
            // means an entry.
            isExit = objectiveConfig.GetValue<string>("type") == "exit";
            buildingType = objectiveConfig.GetValueOrDefault("object", (MapObjectType)null);
            item = objectiveConfig.GetValueOrDefault("item", (ItemType)null);
            SetTexts();
        }

        public override void StepStarted()
        {
            base.StepStarted();
            MapInstance map = SystemsManager.Instance?.MapManager?.CityMap;
            // Buildings placed before the step began are taken from the map here. Later ones
            // arrive through ObjectAdded.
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
            // The check returns on the first building with any matching slot, so a single building
            // is enough.
            foreach (var obj in objects)
            {
                if (!obj.MapInstance.TransportSystem.InputOutputManager.GetObjSlots(obj)
                        .Where((x) => IsMatchingSlot(x))
                        .IsEmpty())
                {
                    return true;
                }
            }

            return false;
        }

        protected void ObjectAdded(MapObject obj)
        {
            if (obj.Type == buildingType)
            {
                objects.Add(obj);
            }
        }

        protected bool IsMatchingSlot(InputOutputSlot slot)
        {
            // && binds tighter than ||, so this reads as (output, exit and same item) or (input
            // and not exit). An entry objective ignores the item, and any input slot matches.
            return slot.IsOutput
                       && isExit
                       && (slot.ItemType == item)
                   || (!slot.IsOutput && !isExit);
        }
    }
}
