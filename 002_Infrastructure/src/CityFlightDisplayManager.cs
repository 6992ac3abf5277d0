using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Shows the city lifting off: once AnimateTakeoff runs, every displayed city object rises
    /// with growing speed until the map is left, FlightTime seconds later, when the map's
    /// TakeoffManager is told the takeoff is complete.
    /// </summary>
    public class CityFlightDisplayManager : MonoBehaviour
    {
        /// <summary>
        /// Upward acceleration in units per second squared.
        /// </summary>
        protected const float RiseAcceleration = 2f;
        /// <summary>
        /// Seconds of rising before the map is left.
        /// </summary>
        protected const float FlightTime = 3f;

        protected MapInstance map;
        protected MapScript mapScript;
        protected List<Transform> flyingObjects = new List<Transform>();
        protected float riseSpeed;
        protected float flightTimeLeft;

        protected bool isFlying;

        public static CityFlightDisplayManager Create(Transform parent, MapInstance map, MapScript mapScript)
        {
            var manager = new GameObject("CityFlightDisplayManager").AddComponent<CityFlightDisplayManager>();
            manager.transform.SetParent(parent);
            manager.map = map;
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
            flightTimeLeft = FlightTime;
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
            flightTimeLeft -= Time.deltaTime;
            if (flightTimeLeft <= 0)
            {
                isFlying = false;
                map.TakeoffManager.TakeoffComplete();
            }
        }
    }
}
