/*
 * Keeps the player's five quickbar slots, each either empty or holding a QuickbarEntry, next to a
 * serializable State that mirrors them as QuickbarEntry.State records. The constructor only
 * allocates the runtime array, so Init must run afterwards to rebuild the entries from the stored
 * states. SetQuickbarItem keeps the two arrays in step. Using a slot checks the ability, spends
 * one consumable if the entry has one, then activates the ability on the given character.
 */
using System;
using UnityEngine;

namespace RalsaNo
{
    public class PlayerQuickbar
    {
        #region Members

        public const int QuickSlotCount = 5;

        [Serializable]
        public class State
        {
            /// <summary>
            /// One element per slot index from 0 to 4; a null element marks an empty slot.
            /// </summary>
            public QuickbarEntry.State[] entries;
            
            public State()
            {
                entries = new QuickbarEntry.State[QuickSlotCount];
                
                for (int i = 0; i < QuickSlotCount; i++)
                {
                    entries[i] = null;
                }
            }
        }
        
        public static PlayerCharacter Instance;
        
        private State state;
        
        public QuickbarEntry[] QuickbarEntries { get; protected set; }

        #endregion

        #region Public methods

        public PlayerQuickbar(State state)
        {
            this.state = state;
            QuickbarEntries = new QuickbarEntry[QuickSlotCount];
        }

        public void Init()
        {
            // Both lengths bound the loop, so a saved array shorter than five leaves the remaining
            // slots empty.
            for (int i = 0; i < state.entries.Length && i < QuickSlotCount; i++)
            {
                SetQuickbarItem(state.entries[i] == null ? null : new QuickbarEntry(state.entries[i]), i);
            }
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
        }

        /// <summary>
        /// The runtime entry and its state go into the same index, so the saved state follows the
        /// bar. Passing null clears both, and a location outside 0 to 4 throws from the array
        /// access.
        /// </summary>
        public void SetQuickbarItem(QuickbarEntry item, int location)
        {
            QuickbarEntries[location] = item;
            state.entries[location] = item?.GetState();
        }

        public QuickbarEntry GetItem(int index)
        {
            return QuickbarEntries[index];
        }

        public void UseQuickbar(QuickbarEntry item, PlayerCharacter pc)
        {
            var consumable = item.Consumable;
            var ability = item.Ability;

            // The ability is checked before any item is removed, so an unusable ability never
            // costs a consumable. RemoveItem returning 0 means nothing was taken, and activation
            // is then aborted.
            if (!ActiveAbilitiesManager.Instance.IsAbilityUsable(ability))
            {
                GameUtils.ShowErrorMessageWithSound(null, "error");
                return;
            }
            
            if (consumable != null && pc.Inventory.RemoveItem(consumable.ItemType, 1) == 0)
            {
                GameUtils.ShowErrorMessageWithSound(null, "error");
                return;
            }

            pc.ActivateAbility(ability, false);
        }

        public bool IsEquipped(ItemType item)
        {
            foreach (var val in QuickbarEntries)
            {
                // Compares by reference. Empty slots and ability-only entries give null here, so
                // they never match.
                if ((object)val?.Consumable?.ItemType == (object)item)
                {
                    return true;
                }
            }

            return false;
        }

        public void GetQuickbarCooldown(int slot, out float val, out float normalized)
        {
            // An empty slot passes a null ability to the cooldown query.
            var ability = QuickbarEntries[slot]?.Ability;

            ActiveAbilitiesManager.Instance.GetAbilityCooldown(ability, out val, out normalized);
        }

        #endregion
    }
}
