/*
 * Switches a strategic view that puts an info slab on each map object whose type has an upgradable
 * component. The objects are always tracked in a set through type component handlers. Slabs exist
 * only between CreateDisplay and RemoveDisplay, and objects added or removed in that time gain or
 * lose theirs at once. While a slab is shown, warnings for its object are hidden, and
 * RemoveDisplay shows them again.
 */
namespace RalsaNo
{
    using System.Collections.Generic;
    using Infrastructure;
    using UnityEngine;

    public class StrategicModeDisplayManager
    {
        protected MapInstance map;

        protected MapScript mapScript;

        protected bool isOn;

        /// <summary>
        /// One slab per object, filled only while the view is on.
        /// </summary>
        protected Dictionary<MapObject, GameObject> displays = new Dictionary<MapObject, GameObject>();

        /// <summary>
        /// Every object with the upgradable type component, kept current even while the view is
        /// off.
        /// </summary>
        protected HashSet<MapObject> objects = new HashSet<MapObject>();

        public StrategicModeDisplayManager(MapInstance map, MapScript mapScript)
        {
            this.map = map;
            this.mapScript = mapScript;

            // Registers for future additions first, then feeds the objects already on the map
            // through the same ObjAdded.
            map.ObjectsManager.RegisterTypeComponentHandler<MapObjTypeComponentUpgradable>(this.ObjAdded, this.ObjRemoved);
            foreach(var kv in map.ObjectsManager.GetAllTypeComponentsOfType<MapObjTypeComponentUpgradable>())
            {
                this.ObjAdded(kv.Key, kv.Value);
            }
        }

        public void RemoveDisplay()
        {
            foreach (var kv in this.displays)
            {
                UnityEngine.Object.Destroy(kv.Value);
                MapObject mapObject = kv.Key;
                IMapEntityScript entityScript = this.mapScript.EntityScriptManager.GetMapEntityScript(mapObject);
                if (entityScript is MapObjectScript obj)
                {
                    obj.SetWarningsShown(true);
                }
            }

            // Cleared after the loop, because the dictionary cannot change while it is being
            // enumerated.
            this.displays.Clear();
            this.isOn = false;
        }

        public void CreateDisplay()
        {
            // Setting isOn lets ObjAdded create slabs for objects added while the view is shown.
            this.isOn = true;
            foreach (MapObject obj in this.objects)
            {
                this.displays[obj] = this.CreateObjDisplay(obj);
            }
        }

        protected void ObjAdded(MapObject obj, MapObjTypeComponentUpgradable comp)
        {
            this.objects.Add(obj);
            if (this.isOn)
            {
                GameObject display = this.CreateObjDisplay(obj);
                if (display != null)
                {
                    this.displays[obj] = display;
                }
            }
        }

        protected void ObjRemoved(MapObject obj, MapObjTypeComponentUpgradable comp)
        {
            this.objects.Remove(obj);
            if (this.isOn && this.displays.ContainsKey(obj))
            {
                Object.Destroy(this.displays[obj]);
                this.displays.Remove(obj);
            }
        }

        protected GameObject CreateObjDisplay(MapObject obj)
        {
            IMapEntityScript mapObjectScript = mapScript.EntityScriptManager.GetMapEntityScript(obj);
            GameObject attach = (mapObjectScript?.MonoBehaviour)?.gameObject;
            // Objects with no entity script or GameObject get no slab, and their warnings stay as
            // they are.
            if (attach == null)
            {
                return null;
            }

            if (mapObjectScript is MapObjectScript script)
            {
                script.SetWarningsShown(false);
            }

            GameObject display = 
                Infrastructure.Utils.InstantiateChild(
                    ResourceLoader<GameObject>.GetResource("Prefabs/Markers", "MapObjStrategicViewInfoPrefab"), attach.transform);
            display.GetComponent<StrategicModeSlabScript>().Initialize(obj);
            GridPosition objPos = obj.CenterPosition.ToGridPosition();
            // The slab is moved to the object's center, at the floor height of the tile under that
            // center.
            display.transform.position = obj.CenterPosition.ToVector3(this.map.FloorHeightManager.GetHeight(objPos));

            return display;
        }
    }
}
