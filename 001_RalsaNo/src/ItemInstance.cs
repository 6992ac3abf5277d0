/*
 * Wraps a stored item state record and looks up its ItemType by id. The amount lives in the shared
 * state object, and every change raises onUpdated. The label text can be replaced by an optional
 * callback.
 */
using Infrastructure;
using RalsaNo.State;
using System;
using UnityEngine;

namespace RalsaNo
{
    public class ItemInstance : IReadOnlyItemInstance
    {
        protected ItemInstanceState state;
        protected ItemType type;
        protected Func<ItemInstance, string> textGetter;

        public int Amount => state.amount;
        public ItemType ItemType => type;

        public string TextSlabText
        {
            get
            {
                if (textGetter != null)
                {
                    // A supplied getter replaces the default "Name: amount" label.
                    return textGetter(this);
                }

                return ItemType.Name + ": " + Amount;
            }
        }

        public string TextSlabHover => null;
        public string Key => ItemType.Key;
        public Sprite Icon => type.Icon;
        public Sprite LevelIcon => type.LevelIcon;
        public string Hover => type.Hover;

        public event Action onUpdated;

        public ItemInstance(ItemInstanceState state, Func<ItemInstance, string> textGetter = null)
        {
            this.state = state;
            this.textGetter = textGetter;

            type = TypesManager.Instance.GetById<ItemType>(state.typeId);
        }

        /// <summary>
        /// Adds to the stored amount with no clamp, so negative values reduce it. Returns the new
        /// total after notifying listeners.
        /// </summary>
        public int Add(int amount)
        {
            state.amount += amount;
            this.onUpdated?.Invoke();
            return state.amount;
        }

        public void SetAmount(int amount)
        {
            state.amount = amount;
            this.onUpdated?.Invoke();
        }

        public override string ToString()
        {
            return ItemType.Name + ": " + Amount;
        }

        public string GetDisplayText()
        {
            return Amount.ToString();
        }
    }
}
