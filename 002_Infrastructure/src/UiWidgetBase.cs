using System;
using RalsaNo;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Base of the widgets shown in the selected-object panel. Subclasses subscribe to what they
    /// display in Register and unsubscribe in Unregister, which also runs when the widget is
    /// destroyed.
    /// </summary>
    public abstract class UiWidgetBase : MonoBehaviour
    {
        protected virtual void Register()
        {
        }

        protected virtual void Unregister()
        {
        }

        protected virtual void OnDestroy()
        {
            Unregister();
        }

        /// <summary>
        /// How many of the item may be sent from the shown object to the player.
        /// </summary>
        protected virtual int GetMaxSendAmount(ItemType itemType)
        {
            return 0;
        }

        /// <summary>
        /// Actions for an item entry: a click takes items out through trySend and gives what was
        /// actually sent to the player. The amount follows the transfer keys (one, ten or all) and
        /// never exceeds GetMaxSendAmount.
        /// </summary>
        protected UnityActions GetItemSendActions(ItemType itemType, Func<ItemType, int, int> trySend)
        {
            return new UnityActions
            {
                onClick = () =>
                {
                    int amount = GameUtils.GetTransferAmount(GetMaxSendAmount(itemType));
                    if (amount <= 0)
                    {
                        return;
                    }
                    int sent = trySend(itemType, amount);
                    GameUtils.GivePlayerItems(itemType, sent, false);
                }
            };
        }

        /// <summary>
        /// Same for a list entry showing an item.
        /// </summary>
        protected UnityActions GetItemSendActions(IIconTextSlabData slabData, Func<ItemType, int, int> trySend)
        {
            return GetItemSendActions(((IHasItemType)slabData).ItemType, trySend);
        }
    }
}
