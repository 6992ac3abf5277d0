/*
 * Instantiates prefabs for display instances and destroys them on removal, keeping one GameObject
 * per instance. The prefab is loaded by name from the Prefabs resources, and the new object is
 * named, parented and given the prefab's scale, position and angles. If the instance has a change
 * dispatcher, a callback re-applies position and rotation on every change. HideObject unsubscribes
 * that callback, and the callback dictionary keeps the delegate so the same one can be removed.
 */
using System;
using System.Collections.Generic;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class PrefabDisplayManager : MonoBehaviour
    {
        protected Dictionary<IDisplayInstance, GameObject> objects =
            new Dictionary<IDisplayInstance, GameObject>();

        protected Dictionary<IDisplayInstance, Action> positionChangeCallbacks =
            new Dictionary<IDisplayInstance, Action>();

        void OnDestroy()
        {
        }


        public static PrefabDisplayManager Create(Transform parent)
        {
            var displayManager = new GameObject("PrefabDisplayManager");
            var displayer = displayManager.AddComponent<PrefabDisplayManager>();
            displayer.transform.SetParent(parent);
            return displayer;
        }


        public GameObject AddDisplay(IDisplayInstance obj, Transform parent = null)
        {
            // A null parent falls back to this manager's transform.
            return CreateObject(obj, parent ?? transform);
        }

        public void RemoveDisplay(IDisplayInstance obj)
        {
            HideObject(obj);
        }

        protected virtual GameObject CreateObject(IDisplayInstance obj, Transform parent)
        {
            GameObject prefabObject = ResourceLoader<GameObject>.GetResource("Prefabs", obj.PrefabName);
            GameObject instance =
                UnityEngine.Object.Instantiate(prefabObject);
            instance.name = obj.ObjectName;
            instance.transform.SetParent(parent);
            // The scale is copied from the prefab after parenting, so the copy keeps the prefab's
            // local scale under any parent.
            instance.transform.localScale = prefabObject.transform.localScale;
            SetPosition(instance, obj);
            if (obj.PositionChangeDispatcher != null)
            {
                // The same delegate is kept in positionChangeCallbacks, so HideObject can
                // unsubscribe exactly this callback.
                var changeCallback = new Action(() => SetPosition(instance, obj));
                obj.PositionChangeDispatcher.onPositionChanged += changeCallback;
                positionChangeCallbacks[obj] = changeCallback;
            }

            // Prefab scripts that want the display instance receive it after positioning.
            instance.GetComponent<IPrefabDisplayScript>()?.Initialize(obj);


            objects[obj] = instance;

            return instance;
        }

        protected virtual void HideObject(IDisplayInstance obj)
        {
            // Removing an instance that has no object does nothing.
            if (objects.ContainsKey(obj))
            {
                UnityEngine.Object.Destroy(objects[obj].gameObject);
                objects.Remove(obj);
                if (positionChangeCallbacks.ContainsKey(obj))
                {
                    obj.PositionChangeDispatcher.onPositionChanged -= positionChangeCallbacks[obj];
                }
            }
        }

        protected virtual void SetPosition(GameObject instance, IDisplayInstance obj)
        {
            // Values are applied as local coordinates, so they are relative to the chosen parent
            // transform.
            instance.transform.localPosition = obj.PrefabPosition;
            instance.transform.localEulerAngles = obj.EulerAngles;
        }
    }
}
