/*
 * Manages the player's equipment slots, grouped by slot type, on top of a serializable State that
 * maps slot type names to id arrays. CacheEquipment must run once a player unit exists. It builds
 * the state from config when no save exists, wraps each category, and re-applies every equipped
 * item. Equipping moves items between the inventory and the slots and applies or removes the
 * item's modifiers and status effects. Items in the weapon and armor slots also set the weapon
 * behaviours and the unit's health data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;

namespace RalsaNo
{
    public class PlayerEquipment
    {
        public const string WeaponsCategoryMelee = "wpn-melee";
        public const string WeaponsCategoryRanged = "wpn-ranged";
        public const string ArmorCategory = "armor";
        /// <summary>
        /// Index into Weapons and WeaponBehaviours for the ranged slot. Melee uses index 0.
        /// </summary>
        public const int RangedWeaponBehaviourIndex = 1;

        public Dictionary<string, EquipmentSlotCategory> SlotCategories { get; protected set; }
        public ItemComponentWeapon[] Weapons { get; protected set; }
        public ChargingWeaponBehaviourBase[] WeaponBehaviours { get; protected set; }
        State state;
        PlayerCharacter playerCharacter;

        /// <summary>
        /// SlotCategories stays null until CacheEquipment runs.
        /// </summary>
        public PlayerEquipment(State state, PlayerCharacter playerCharacter)
        {
            this.state = state;
            this.playerCharacter = playerCharacter;
            Weapons = new ItemComponentWeapon[NumericConstants.TempWeaponSlotCount];
            WeaponBehaviours = new ChargingWeaponBehaviourBase[NumericConstants.TempWeaponSlotCount];
        }

        /// <summary>
        /// Uses the saved categories if they exist. Otherwise it first builds them from config
        /// defaults.
        /// </summary>
        public void CacheEquipment()
        {
            if(state.slotCategories != null)
            {
                CacheEquipmentInternal();
                return;
            }

            ResetEquipmentState();
            CacheEquipmentInternal();
        }

        [Serializable]
        public class State
        {
            public Dictionary<string, EquipmentSlotCategory.State> slotCategories = null;
        }

        /// <summary>
        /// Only the first slot holding origItem is replaced.
        /// </summary>
        public void ReplaceItem(ItemType origItem, ItemType newItem)
        {
            foreach(var category in SlotCategories.Values)
            {
                for(int i = 0; i < category.Count; i++)
                {
                    if(category.GetItemInSlot(i) == origItem)
                    {
                        EquipItem(newItem, category.slotType, i);
                        return;
                    }
                }
            }

            Infrastructure.Utils.LogException("Trying to replace an item that isn't equipped: " + origItem.Key);
        }

        /// <summary>
        /// Takes one of the item from the inventory before equipping it. An item that was already
        /// in the slot goes back to the inventory and its effects are removed. Passing null empties
        /// the slot.
        /// </summary>
        public void EquipItem(ItemType item, string slotType, int slotIndex)
        {
            var category = SlotCategories.GetOrDefault(slotType);

            if(item != null && playerCharacter.Inventory.RemoveItem(item, 1) == 0)
            {
                Infrastructure.Utils.LogException("Trying to equip {0} but none in inventory: " + item.Key);
                return;
            }
            if(category == null)
            {
                Infrastructure.Utils.LogException("Can't find slot category: " + slotType);
                if(item != null) {
                    playerCharacter.Inventory.AddItem(item, 1);
                }
            }

            var existingItem = category.GetItemInSlot(slotIndex);
            if(existingItem != null) {
                playerCharacter.Inventory.AddItem(existingItem, 1);
                ItemUnequipped(existingItem, slotType, slotIndex);
            }
            SetEquipment(item, slotType, slotIndex);
        }

        /// <summary>
        /// An unknown slot type gets a new category with all slots empty. A known type is extended
        /// with that many empty slots. The character panel is rebuilt afterwards so it shows the
        /// new layout.
        /// </summary>
        public void AddSlots(Dictionary<string, int> slotTypes) {
            foreach(var newSlot in slotTypes) {
                if(!SlotCategories.ContainsKey(newSlot.Key)) {
                    state.slotCategories[newSlot.Key] = new EquipmentSlotCategory.State(newSlot.Value);
                    SlotCategories[newSlot.Key] = new EquipmentSlotCategory(state.slotCategories[newSlot.Key], newSlot.Key);
                }
                else {
                    SlotCategories[newSlot.Key].AddEmptySlots(newSlot.Value);
                }
            }

            SystemsManager.Instance.PanelManager.CharacterPanel.Initialize(playerCharacter);
        }

        /// <summary>
        /// Re-applies the armor in the first armor slot, which resets the player's health data from
        /// that armor's config.
        /// </summary>
        public void ResetHealth()
        {
            var itemInArmorSlot = SlotCategories[ArmorCategory].GetItemInSlot(0);
            SetArmor(itemInArmorSlot?.TypeComponents?.GetComponentOfType<ItemComponentArmor>());
        }

        /// <summary>
        /// Builds the slot layout from config.mech.slots. Each category gets the configured count,
        /// and every slot is filled with the default item when one is configured.
        /// </summary>
        protected void ResetEquipmentState()
        {
            state.slotCategories = new Dictionary<string, EquipmentSlotCategory.State>();
            var equipedSlots = GameConfig.Config.GetChild("config.mech.slots");
            foreach(var slotName in equipedSlots.ChildNames)
            {
                var childConfig = equipedSlots.GetChild(slotName);
                var numberOfSlots = childConfig.GetValue<int>("count");
                state.slotCategories[slotName] = new EquipmentSlotCategory.State(numberOfSlots);
                var default_ = childConfig.GetValueOrDefault<ItemType>("default");
                if(default_ != null) {
                    for(int i = 0; i < numberOfSlots; i++) {
                        state.slotCategories[slotName].equippedItemIds[i] = default_.Id;
                    }
                }
            }
        }


        protected void CacheEquipmentInternal()
        {
            // The single "wpn" category is split into two categories: its slot 0 becomes melee and
            // its slot 1 becomes ranged.
            if(state.slotCategories.ContainsKey("wpn")) // old save compatibility
            {
                state.slotCategories[WeaponsCategoryMelee] = new EquipmentSlotCategory.State(1);
                state.slotCategories[WeaponsCategoryRanged] = new EquipmentSlotCategory.State(1);
                state.slotCategories[WeaponsCategoryMelee].equippedItemIds[0] = state.slotCategories["wpn"].equippedItemIds[0];
                state.slotCategories[WeaponsCategoryRanged].equippedItemIds[0] = state.slotCategories["wpn"].equippedItemIds[1];
                state.slotCategories.Remove("wpn");
            }

            // Each category wraps the same State object held in state, so slot changes are written
            // to the saved data.
            SlotCategories = state.slotCategories.ToDictionary(x => x.Key, x => new EquipmentSlotCategory(x.Value, x.Key));

            // Re-applies every equipped item's modifiers, status effects, weapon and armor. This
            // is what restores their effects after a load.
            foreach(var category in SlotCategories)
            {
                for(int i = 0; i < category.Value.Count; i++)
                {
                    ItemEquipped(category.Value.GetItemInSlot(i), category.Key, i);
                }
            }
        }

        protected void SetEquipment(ItemType item, string slotType, int slotIndex)
        {
            var category = SlotCategories.GetOrDefault(slotType);
            if(category == null)
            {
                Infrastructure.Utils.LogException("Can't find slot category: " + slotType);
                playerCharacter.Inventory.AddItem(item, 1);
            }

            category.SetItemInSlot(item, slotIndex);
            ItemEquipped(item, slotType, slotIndex);
        }

        /// <summary>
        /// Stores the weapon and builds its behaviour for this slot index. A slot item with no
        /// weapon component is logged and skipped.
        /// </summary>
        protected void SetWeapon(ItemComponentWeapon weapon, int weaponIndex)
        {
            if(weapon == null)
            {
                Infrastructure.Utils.LogException("Error, weapon slot item doesn't have a weapon component");
                return;
            }

            Weapons[weaponIndex] = weapon;
            WeaponBehaviours[weaponIndex] = Weapons[weaponIndex].CreateBehaviour(playerCharacter, weaponIndex);
        }

        /// <summary>
        /// Swaps the data of the unit's first health component for the armor's config.
        /// </summary>
        protected void SetArmor(ItemComponentArmor armor)
        {
            if(armor == null)
            {
                Infrastructure.Utils.LogException("Error, armor slot item doesn't have an armor component");
                return;
            }

            var playerHealth = playerCharacter.PlayerUnit.GetComponentsOfType<MapEntityComponentHealth>().FirstOrDefault();
            if(playerHealth == null)
            {
                Infrastructure.Utils.LogException("Player character unit doesn't have a health to change");
                return;
            }
            playerHealth.ReplaceData(armor.ArmorConfig);
        }

        /// <summary>
        /// Modifier keys get the slot type and index as a prefix, for example "armor0". This keeps
        /// keys distinct when the same item sits in two slots, so unequipping one slot removes only
        /// that slot's set. Status effects are added with infinite duration.
        /// </summary>
        protected void ItemEquipped(ItemType item, string slotType, int slotIndex)
        {
            if(item == null)
            {
                return;
            }
            var slotTypeAndIndex = slotType + slotIndex;
            foreach(var effect in item.TypeComponents.GetComponentsOfType<ItemComponentEquipEffect>())
            {
                if(effect.Modifiers != null)
                    ModifiersManager.Instance.SetModifiers(playerCharacter.PlayerUnit, effect.GetModifiersWithAddedPrefix(slotTypeAndIndex), true, true);
                foreach(var status in effect.StatusEffects)
                {
                    SystemsManager.Instance.StatusEffectsSystem.AddStatusEffect(playerCharacter.PlayerUnit, float.PositiveInfinity, status);
                }
            }

            if(slotType == WeaponsCategoryMelee || slotType == WeaponsCategoryRanged)
            {
                var weaponIndex = slotType == WeaponsCategoryMelee ? 0 : RangedWeaponBehaviourIndex;
                SetWeapon(item.TypeComponents?.GetComponentOfType<ItemComponentWeapon>(), weaponIndex);
            }
            if(slotType == ArmorCategory)
            {
                SetArmor(item.TypeComponents?.GetComponentOfType<ItemComponentArmor>());
            }
        }

        /// <summary>
        /// Removes the modifiers and status effects that ItemEquipped added for this slot.
        /// </summary>
        protected void ItemUnequipped(ItemType item, string slotType, int slotIndex)
        {
            var slotTypeAndIndex = slotType + slotIndex;
            foreach(var effect in item.TypeComponents.GetComponentsOfType<ItemComponentEquipEffect>())
            {
                if(effect.Modifiers != null)
                    ModifiersManager.Instance.RemoveModifiers(playerCharacter.PlayerUnit, effect.GetModifiersWithAddedPrefix(slotTypeAndIndex), true, true);
                foreach(var status in effect.StatusEffects)
                {
                    SystemsManager.Instance.StatusEffectsSystem.RemoveStatusEffect(playerCharacter.PlayerUnit, status);
                }
            }
        }
    }

}
