/*
 * Wraps the serializable list of item ids for one equipment slot type and keeps a parallel array
 * of resolved ItemType objects. Every change goes through this class so that both arrays are
 * updated together, and -1 marks an empty slot in the saved state.
 */
using System;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class EquipmentSlotCategory
    {
        public string slotType;
        public ItemType[] equippedItems;
        public State state;
        public int Count => equippedItems.Length;

        public EquipmentSlotCategory(State state, string slotType)
        {
            this.state = state;
            this.slotType = slotType;

            // Resolves each saved id in order, so equippedItems[i] always corresponds to
            // state.equippedItemIds[i].
            equippedItems = 
                state.equippedItemIds.Select(x => TypesManager.GetByIdWithNull<ItemType>(x)).ToArray();
        }

        public ItemType GetItemInSlot(int slotIndex)
        {
            return equippedItems[slotIndex];
        }

        public void SetItemInSlot(ItemType item, int slotIndex)
        {
            equippedItems[slotIndex] = item;
            // Writes through to the shared State object, so the change is saved. A null item is
            // stored as -1, the same empty marker that State uses.
            state.equippedItemIds[slotIndex] = item == null ? -1 : item.Id;
        }

        /// <summary>
        /// Grows both arrays by count and fills the new tail entries. For example, length 2 with
        /// count 3 gives length 5, and the loop clears indices 4, 3 and 2.
        /// </summary>
        public void AddEmptySlots(int count) {
            Array.Resize(ref state.equippedItemIds, state.equippedItemIds.Length + count);
            for(int i = 0; i < count; i++) {
                state.equippedItemIds[state.equippedItemIds.Length - 1 - i] = -1;
            }

            Array.Resize(ref equippedItems, equippedItems.Length + count);
            for(int i = 0; i < count; i++) {
                equippedItems[equippedItems.Length - 1 - i] = null;
            }
        }

       [Serializable]
        public class State
        {
            public int[] equippedItemIds;

            /// <summary>
            /// Every slot starts empty (-1) until an item id is written into it.
            /// </summary>
            public State(int slotCount)
            {
                equippedItemIds = new int[slotCount];
                for(int i = 0; i < slotCount; i++) {
                    equippedItemIds[i] = -1;
                }
            }
        }
    }
}
