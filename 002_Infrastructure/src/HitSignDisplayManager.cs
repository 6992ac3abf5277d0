/*
 * Shakes the displayed game objects of hit-sign map objects when their health drops. The
 * constructor hooks every existing and later map object; each one with a hit-sign type component
 * and a health component gets its current health recorded and a handler subscribed. HealthChanged
 * starts or restarts a Shake, and Simulate, called each tick, jitters every shaking object around
 * its base position and then restores it.
 */
using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Makes hit signs (map objects whose type has MapObjTypeComponentHitSign) shake when they
    /// lose health, so the player sees the hit land. Shakes fade out over ShakeTime of game time.
    /// </summary>
    public class HitSignDisplayManager
    {
        protected const float ShakeTime = 0.4f;
        /// <summary>
        /// Largest offset on x and z at the start of a shake; y is never moved.
        /// </summary>
        protected const float ShakeAmplitude = 0.15f;

        protected class Shake
        {
            public GameObject obj;
            public Vector3 basePosition;
            /// <summary>
            /// Game time since the shake started or was last restarted.
            /// </summary>
            public float time;
        }

        protected MapInstance map;
        protected MapScript mapScript;
        protected Dictionary<MapObject, System.Action> healthHandlers = new Dictionary<MapObject, System.Action>();
        /// <summary>
        /// Health seen at the last change; onHealthChanged passes no values, so this is the only
        /// way to tell a drop from a rise.
        /// </summary>
        protected Dictionary<MapObject, float> lastHealth = new Dictionary<MapObject, float>();
        protected Dictionary<MapObject, Shake> shakes = new Dictionary<MapObject, Shake>();

        public HitSignDisplayManager(MapInstance map, MapScript mapScript)
        {
            this.map = map;
            this.mapScript = mapScript;
            foreach (var obj in map.ObjectsManager.Objects)
            {
                ObjectAdded(obj);
            }
            map.ObjectsManager.onObjectAdded += ObjectAdded;
            map.ObjectsManager.onObjectRemoved += ObjectRemoved;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Finished entries are removed after the loop because the dictionary can't change
            // while it is enumerated.
            var finished = new List<MapObject>();
            foreach (var pair in shakes)
            {
                var shake = pair.Value;
                shake.time += deltaTime;
                if (shake.obj == null)
                {
                    // The displayed object was removed while shaking.
                    finished.Add(pair.Key);
                    continue;
                }
                if (shake.time >= ShakeTime)
                {
                    // Puts back the exact base position so no leftover offset remains.
                    shake.obj.transform.localPosition = shake.basePosition;
                    finished.Add(pair.Key);
                    continue;
                }
                // Strength falls linearly to zero, e.g. at time 0.1: 0.15 * (1 - 0.1 / 0.4) =
                // 0.1125.
                float strength = ShakeAmplitude * (1f - shake.time / ShakeTime);
                var offset = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f)) * strength;
                shake.obj.transform.localPosition = shake.basePosition + offset;
            }
            foreach (var obj in finished)
            {
                shakes.Remove(obj);
            }
        }

        protected void ObjectAdded(MapObject obj)
        {
            if (obj.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentHitSign>() == null)
            {
                return;
            }
            var health = obj.GetComponentOfType<MapEntityComponentHealth>();
            if (health == null)
            {
                return;
            }
            lastHealth[obj] = health.Health;
            // The lambda is stored so the same delegate instance can be unsubscribed in
            // ObjectRemoved; a new lambda would not match.
            System.Action handler = () => HealthChanged(obj, health);
            healthHandlers[obj] = handler;
            health.onHealthChanged += handler;
        }

        protected void ObjectRemoved(MapObject obj)
        {
            if (healthHandlers.TryGetValue(obj, out var handler))
            {
                obj.GetComponentOfType<MapEntityComponentHealth>().onHealthChanged -= handler;
                healthHandlers.Remove(obj);
                lastHealth.Remove(obj);
            }
            shakes.Remove(obj);
        }

        /// <summary>
        /// Only a drop in health starts a shake; a shake already running starts over.
        /// </summary>
        protected void HealthChanged(MapObject obj, MapEntityComponentHealth health)
        {
            float previous = lastHealth[obj];
            lastHealth[obj] = health.Health;
            if (health.Health >= previous)
            {
                return;
            }
            if (shakes.TryGetValue(obj, out var shake))
            {
                // Only the timer is reset; the original basePosition stays, so the current
                // jittered position is never taken as the new base.
                shake.time = 0;
                return;
            }
            // Signs hidden from display (for example by tag) have no script and do not shake.
            var script = mapScript.EntityScriptManager.GetMapEntityScript(obj);
            if (script != null)
            {
                var displayed = script.MonoBehaviour.gameObject;
                shakes[obj] = new Shake { obj = displayed, basePosition = displayed.transform.localPosition };
            }
        }
    }
}
