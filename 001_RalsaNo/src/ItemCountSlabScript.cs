/*
 * Slab showing one item's icon and count in the HUD counter. Initialize sets the icon, adds the
 * item's level icon on top if it has one, and parses the count type from config text. SetNumbers
 * stores the latest total and asks the balance system for the text to show. The hover text uses
 * the same item, total and count type, and falls back to the item's own hover when no economy
 * balance system is available.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Infrastructure;

namespace RalsaNo
{
    public class ItemCountSlabScript : SlabBaseScript<ItemType>
    {
        public enum CountSlabType
        {
            Global,
            Normal,
            Assigned,
        }

        #region definitions

        [SerializeField] private TextMeshProUGUI displayText;
        [SerializeField] private Image itemIcon;
        #endregion

        #region properties

        protected override Func<string> HoverTextGetter { get { return GetHoverText; } }

        #endregion


        #region members

        private ItemType item;
        private CountSlabType countType;
        private int total;
        Image levelIcon;

        #endregion

        public void Initialize(ItemType item, string countTypeStr)
        {
            base.Initialize(item: item);
            this.item = item;
            itemIcon.sprite = item.Icon;
            if (levelIcon != null)
            {
                Destroy(levelIcon.gameObject);
                levelIcon = null;
            }
            if (item.LevelIcon != null)
            {
                Utils.CreateOntopImage(itemIcon.transform, item.LevelIcon, "LevelIcon");
            }
            // Parsing is case-sensitive, so for example "Assigned" parses, while "assigned" is
            // logged and treated as Normal.
            if (!Enum.TryParse(countTypeStr, out countType))
            {
                Utils.LogException("Can't parse coutn slab type: " + countTypeStr + " for item: " + item.Key);
                countType = CountSlabType.Normal;
            }
        }

        public void SetNumbers(EconomyBalanceSystem balanceSystem, int total)
        {
            // The total is kept so that the hover text matches the last number shown.
            this.total = total;
            displayText.text = balanceSystem.GetItemText(item, total, countType);
        }

        /// <summary>
        /// Empty on purpose: the text changes only through SetNumbers.
        /// </summary>
        public override void Refresh()
        {
        }

        protected string GetHoverText()
        {
            if (SystemsManager.Instance?.EconomyBalanceSystem != null)
            {
                return SystemsManager.Instance.EconomyBalanceSystem.GetItemHover(item, total, countType);
            }
            else
            {
                return item.Hover;
            }
        }
    }
}
