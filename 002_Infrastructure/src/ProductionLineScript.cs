using RalsaNo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Infrastructure
{
    /// <summary>
    /// One line of a production or upkeep list: the item, its amount per cycle (negative for
    /// consumption), optionally the progress of the current unit and the count held in an
    /// inventory, both kept up to date, and an optional click action.
    /// </summary>
    public class ProductionLineScript : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        protected Image icon = default;
        [SerializeField]
        protected TextMeshProUGUI amountText = default;
        [SerializeField]
        protected TextMeshProUGUI countText = default;
        [SerializeField]
        protected WidgetProgressBar progressBar = default;

        protected ItemType item;
        protected AccurateInventory progress;
        protected IReadOnlyInventory inventory;
        protected UnityActions actions;

        /// <summary>
        /// Adds a line under parent. progress and inventory may be null, in which case the bar or
        /// the held count is hidden.
        /// </summary>
        public static ProductionLineScript AddLine(Transform parent, ItemType item, float amountPerCycle,
            AccurateInventory progress, IReadOnlyInventory inventory, UnityActions actions)
        {
            var line = Utils.InstantiateChild(
                ResourceLoader<ProductionLineScript>.GetResource("Prefabs/UiWidgets", "ProductionLinePrefab"), parent);
            line.Initialize(item, FormatAmount(amountPerCycle), progress, inventory, actions);
            return line;
        }

        /// <summary>
        /// Adds a line for an amount assigned to the object (such as workers), without progress,
        /// held count or action.
        /// </summary>
        public static ProductionLineScript AddAssignedLine(Transform parent, ItemType item, int amount)
        {
            return AddLine(parent, item, amount, null, null, null);
        }

        /// <summary>
        /// Positive amounts get a plus sign; at most two decimals are shown, so 2.5 shows "+2.5"
        /// and -3 shows "-3".
        /// </summary>
        protected static string FormatAmount(float amount)
        {
            return (amount > 0 ? "+" : "") + amount.ToString("0.##");
        }

        public void Initialize(ItemType item, string amount, AccurateInventory progress, IReadOnlyInventory inventory, UnityActions actions)
        {
            this.item = item;
            this.progress = progress;
            this.inventory = inventory;
            this.actions = actions;
            icon.sprite = item.Icon;
            amountText.text = amount;
            progressBar.gameObject.SetActive(progress != null);
            countText.gameObject.SetActive(inventory != null);
            Refresh();
        }

        protected void Update()
        {
            Refresh();
        }

        /// <summary>
        /// The bar shows the unit progress clamped to 0..1: for costs the part of the paid unit
        /// not yet used up, for products the part of the next unit already made.
        /// </summary>
        protected void Refresh()
        {
            if (progress != null)
            {
                float value;
                progress.values.TryGetValue(item, out value);
                progressBar.Value = Mathf.Clamp01(value);
            }
            if (inventory != null)
            {
                countText.text = inventory.GetItemCount(item).ToString();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                actions?.onClick?.Invoke();
            }
        }
    }
}
