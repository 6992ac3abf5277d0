/*
 * Spawns item loot around a point, lets the player collect loot within range, and keeps the saved
 * list of pickups. Saved pickups go into a grid space partition that is built in a callback passed
 * to Utils.RunNextFrame. Until that callback runs, pickups is null, so AddLoot re-queues itself
 * and Simulate returns without doing anything. New loot joins the saved state at once but enters
 * the partition only after its appear animation completes. Collected loot leaves the partition at
 * once, and leaves the saved state only when the pickup animation completes, which also gives the
 * items to the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using RalsaNo.State;
using UnityEngine;

namespace RalsaNo
{
    public class LootPickupSystem
    {
        [Serializable]
        public class State
        {
            public HashSet<LootPickupInstance.State> pickups;

            public State()
            {
                pickups = new HashSet<LootPickupInstance.State>();
            }
        }
        
        protected State state;
        protected MapInstance map;
        protected GridSpacePartitionManager<LootPickupInstance> pickups;

        protected RangeValue createSpread;
        protected float pickupRange;
        protected float pickupTimeout;

        public LootPickupSystem(State state, MapInstance map)
        {
            this.state = state;
            this.map = map;

            createSpread = GameConfig.Config.GetValue<RangeValue>("config.loot.spread");
            pickupRange = GameConfig.Config.GetValue<float>("config.loot.pick-range");
            pickupTimeout = GameConfig.Config.GetValue<float>("display.loot.pickup-timeout");
            Utils.RunNextFrame(() =>
            {
                // Saved pickups outside the map bounds are skipped, and each loaded one gets
                // timeout 0 so it can be collected straight away.
                pickups = new GridSpacePartitionManager<LootPickupInstance>(map.Size, 5, 
                    state.pickups.Where(x => x.pos.ToGridPosition().IsInBounds(map.Size)).Select(
                        x => new LootPickupInstance(x, 0)));
                
                foreach (LootPickupInstance pickup in pickups.GetAllObjects())
                {
                    MapScript.DisplayedMapInstance.LootDisplayManager.ShowLootNoAnimation(pickup);
                }
            });
        }

        public void AddLoot(IReadOnlyInventory inventory, WorldPosition center)
        {
            if (pickups == null)
            {
                Utils.RunNextFrame(() => { AddLoot(inventory, center); });
                return;
            }
            
            foreach (IReadOnlyItemInstance itemInstance in inventory)
            {
                // Each unit becomes its own pickup: a stack of 3 yields 3 single-item pickups,
                // each scattered separately.
                for (int i = 0; i < itemInstance.Amount; i++)
                {
                    CreateLoot(itemInstance.ItemType, 1, center, createSpread);
                }
            }
        }
        
        public void Simulate(float deltaTime, float unscaledTime)
        {
            if (pickups == null)
            {
                return;
            }
            
            var objects = pickups.GetObjectsInRange(PlayerCharacter.Instance.Position, pickupRange);
            float time = Time.unscaledTime;
            foreach (LootPickupInstance obj in objects)
            {
                // Written as "not greater", so a timeout equal to the current time already allows
                // pickup.
                if (!(obj.Timeout > time))
                {
                    MapScript.DisplayedMapInstance.LootDisplayManager.PickupLoot(obj, LootPickupComplete);
                    // Removed from the partition now, so later frames do not start the pickup
                    // again while the animation plays.
                    pickups.RemoveObject(obj);
                }
            }
        }

        public void NewMapGenerated()
        {
            state.pickups.Clear();
        }
        
        private void CreateLoot(ItemType item, int amount, WorldPosition center, RangeValue spread)
        {
            // Picks a random direction on the horizontal plane by turning forward about the up
            // axis by 0 to 360 degrees, then scales it by a random length from the spread range.
            Vector3 randomDir = Quaternion.AngleAxis(RandomGenerator.StaticFloat(0f, 360f), Vector3.up) *
                                Vector3.forward * spread.GetRandomFloat();
            WorldPosition lootPos = center + WorldPosition.FromVector3(randomDir);
            CreateLootWithAnimation(item, amount, lootPos, center);
        }

        private void CreateLootWithAnimation(ItemType item, int amount, WorldPosition lootPos, WorldPosition source)
        {
            LootPickupInstance.State state = new LootPickupInstance.State()
            {
                pos = lootPos,
                items = new ItemInstanceState(item.Id, amount)
            };
            
            // Fresh loot cannot be collected until pickupTimeout seconds of unscaled time have
            // passed.
            LootPickupInstance loot = new LootPickupInstance(state, Time.unscaledTime + pickupTimeout);
            // Saved immediately, while the partition only receives the loot in LootAppearComplete.
            this.state.pickups.Add(state);
            MapScript.DisplayedMapInstance.LootDisplayManager.ShowNewLoot(source, loot, LootAppearComplete);
        }

        private void LootPickupComplete(LootPickupInstance loot)
        {
            state.pickups.Remove(loot.GetState());
            GameUtils.GivePlayerItems(loot.Items.ItemType, loot.Items.Amount, true, loot.WorldPosition);
            AudioManager.PlayClipAtCamera("loot-pickup");
        }

        private void LootAppearComplete(LootPickupInstance loot)
        {
            pickups.AddObject(loot);
        }
    }
}
