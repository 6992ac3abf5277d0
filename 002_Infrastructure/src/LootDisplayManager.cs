using System;
using System.Collections.Generic;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Shows loot lying on the map as the item's icon. New loot flies in an arc from where it
    /// dropped to where it lands; picked-up loot flies to the player and disappears. The callbacks
    /// run when a flight ends. Flights advance in Simulate with game time.
    /// </summary>
    public class LootDisplayManager : MonoBehaviour
    {
        protected const float AppearTime = 0.5f;
        protected const float PickupTime = 0.3f;
        protected const float ArcHeight = 1f;

        protected class Flight
        {
            public LootPickupInstance loot;
            public Vector3 from;
            public Func<Vector3> to;
            public float time;
            public float duration;
            public bool removeAtEnd;
            public Action<LootPickupInstance> onComplete;
        }

        protected MapInstance map;
        protected Dictionary<LootPickupInstance, GameObject> lootObjects = new Dictionary<LootPickupInstance, GameObject>();
        protected List<Flight> flights = new List<Flight>();

        public static LootDisplayManager Create(Transform parent, MapInstance map)
        {
            var manager = new GameObject("LootDisplayManager").AddComponent<LootDisplayManager>();
            manager.transform.SetParent(parent);
            manager.map = map;
            return manager;
        }

        /// <summary>
        /// Shows loot that is already lying at its place, such as loot restored from a save.
        /// </summary>
        public void ShowLootNoAnimation(LootPickupInstance loot)
        {
            CreateLootObject(loot, GetGroundPosition(loot.WorldPosition));
        }

        public void ShowNewLoot(WorldPosition source, LootPickupInstance loot, Action<LootPickupInstance> onComplete)
        {
            var from = GetGroundPosition(source);
            var to = GetGroundPosition(loot.WorldPosition);
            CreateLootObject(loot, from);
            flights.Add(new Flight { loot = loot, from = from, to = () => to, duration = AppearTime, onComplete = onComplete });
        }

        /// <summary>
        /// Flies the loot to the player unit, following it while it moves.
        /// </summary>
        public void PickupLoot(LootPickupInstance loot, Action<LootPickupInstance> onComplete)
        {
            var obj = lootObjects.GetOrDefault(loot) ?? CreateLootObject(loot, GetGroundPosition(loot.WorldPosition));
            var target = GetGroundPosition(loot.WorldPosition);
            flights.Add(new Flight
            {
                loot = loot,
                from = obj.transform.position,
                to = () => PlayerCharacter.Instance?.PlayerUnit != null ? GetGroundPosition(PlayerCharacter.Instance.PlayerUnit.CenterPosition) : target,
                duration = PickupTime,
                removeAtEnd = true,
                onComplete = onComplete
            });
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Completed flights are collected first, as their callbacks may start new ones.
            var finished = new List<Flight>();
            foreach (var flight in flights)
            {
                flight.time += deltaTime;
                float t = Mathf.Clamp01(flight.time / flight.duration);
                // The arc is highest halfway: 4t(1-t) is 0 at both ends and 1 at t = 0.5.
                lootObjects[flight.loot].transform.position =
                    Vector3.Lerp(flight.from, flight.to(), t) + Vector3.up * (ArcHeight * 4f * t * (1f - t));
                if (t >= 1f)
                {
                    finished.Add(flight);
                }
            }
            foreach (var flight in finished)
            {
                flights.Remove(flight);
                if (flight.removeAtEnd)
                {
                    Destroy(lootObjects[flight.loot]);
                    lootObjects.Remove(flight.loot);
                }
                flight.onComplete?.Invoke(flight.loot);
            }
        }

        protected GameObject CreateLootObject(LootPickupInstance loot, Vector3 position)
        {
            var obj = new GameObject("Loot " + loot.Items.ItemType.Key);
            obj.transform.SetParent(transform);
            obj.transform.position = position;
            obj.AddComponent<SpriteRenderer>().sprite = loot.Items.ItemType.Icon;
            lootObjects[loot] = obj;
            return obj;
        }

        protected Vector3 GetGroundPosition(WorldPosition pos)
        {
            return pos.ToVector3(map.FloorHeightManager.GetHeight(pos.ToGridPosition()));
        }
    }
}
