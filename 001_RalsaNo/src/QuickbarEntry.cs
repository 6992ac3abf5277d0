/*
 * Describes one quickbar slot, resolved from the ids kept in a serializable State. The slot is
 * either a consumable item, whose ability comes from its consumable component, or a bare active
 * ability. Icon, level icon and hover text prefer the item's data and fall back to the ability's.
 */
using Infrastructure;
using System;
using UnityEngine;

namespace RalsaNo
{
    public class QuickbarEntry : IHasLevelIcon
    {
        [Serializable]
        public class State
        {
            /// <summary>
            /// -1 means no consumable. When set, this id takes precedence over abilityTypeId.
            /// </summary>
            public int consumableItemId = -1;
            public int abilityTypeId = -1;
        }

        private State state;
        
        public ActiveAbilityType Ability { get; protected set; }
        public ItemComponentConsumable Consumable { get; protected set; }

        public Sprite Icon => Consumable?.ItemType?.Icon ?? Ability?.Icon;

        public Sprite LevelIcon => Consumable?.ItemType?.LevelIcon ?? Ability?.LevelIcon;

        public int Count
        {
            get
            {
                if (Consumable != null)
                {
                    return PlayerCharacter.Instance.Inventory.GetItemCount(Consumable.ItemType);
                }
                // -1 marks an ability-only entry, which has no stack count.
                return -1;
            }
        }

        public string Hover
        {
            get
            {
                if (Consumable != null)
                {
                    return Consumable.ItemType.Hover;
                }
                return Ability.Hover;
            }
        }

        /// <summary>
        /// Builds an entry from an ability or from an item instance; any other object gives null.
        /// </summary>
        public static QuickbarEntry Create(IIconTextSlabData obj)
        {
            if (obj is ActiveAbilityType ability)
            {
                return new QuickbarEntry(new State { abilityTypeId = ability.Id });
            }
            if (obj is IReadOnlyItemInstance item)
            {
                return new QuickbarEntry(new State { consumableItemId = item.ItemType.Id});
            }
            return null;
        }

        public QuickbarEntry(State state)
        {
            this.state = state;
            // A non-negative item id resolves the item type and its consumable component, and that
            // component's Ability replaces the stored ability id. abilityTypeId is looked up only
            // when there is no consumable.
            Consumable = state.consumableItemId < 0 ? null : TypesManager.Instance.GetById<ItemType>(state.consumableItemId).TypeComponents.GetComponentOfType<ItemComponentConsumable>();
            Ability = Consumable == null ? TypesManager.Instance.GetById<ActiveAbilityType>(state.abilityTypeId) : Consumable.Ability;
        }

        public State GetState()
        {
            return state;
        }
    }
}
