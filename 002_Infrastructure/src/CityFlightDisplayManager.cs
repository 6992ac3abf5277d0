using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Shows the city lifting off: once AnimateTakeoff runs, every displayed city object rises
    /// with growing speed until the map is left.
    /// </summary>
    public class CityFlightDisplayManager : MonoBehaviour
    {
        /// <summary>
        /// Upward acceleration in units per second squared.
        /// </summary>
        protected const float RiseAcceleration = 2f;

        protected MapScript mapScript;
        protected List<Transform> flyingObjects = new List<Transform>();
        protected float riseSpeed;

        protected bool isFlying;

        public static CityFlightDisplayManager Create(Transform parent, MapInstance map, MapScript mapScript)
        {
            var manager = new GameObject("CityFlightDisplayManager").AddComponent<CityFlightDisplayManager>();
            manager.transform.SetParent(parent);
            manager.mapScript = mapScript;
            return manager;
        }

        /// <summary>
        /// Starts the lift-off with the city objects displayed right now.
        /// </summary>
        public void AnimateTakeoff()
        {
            flyingObjects.Clear();
            foreach (var pair in mapScript.EntityScriptManager.AllScripts)
            {
                if (pair.Key is MapObject obj && obj.Type.IsCity)
                {
                    flyingObjects.Add(pair.Value.MonoBehaviour.transform);
                }
            }
            riseSpeed = 0;
            isFlying = true;
        }

        protected void Update()
        {
            if (!isFlying)
            {
                return;
            }
            riseSpeed += RiseAcceleration * Time.deltaTime;
            foreach (var obj in flyingObjects)
            {
                if (obj != null)
                {
                    obj.position += Vector3.up * (riseSpeed * Time.deltaTime);
                }
            }
        }
    }
}
