/*
 * Lists crafting recipes under category tabs, shows the costs and produced item of the selected
 * recipe, and crafts it when the button is pressed. Initialize wires the recipe list's filter and
 * click callbacks, which read selectedCategory, allowLocked and filterRecipes whenever the list
 * redraws. SetContents replaces those filters and the charges, then rebuilds the tabs. Choosing a
 * tab clears the selection and redraws; choosing a recipe rebuilds the cost display. Update keeps
 * the item counts and the craft button's enabled state current every frame.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
    public class CraftingWindowScript : WindowPanelBaseScript
    {
        [SerializeField]
        protected IconTextAutoListScript recipesList;
        [SerializeField]
        protected TextButtonSlabScript craftButton;
        [SerializeField]
        protected GameObject infoObj;
        [SerializeField]
        protected TextMeshProUGUI infoTitle;
        [SerializeField]
        protected IconTextAutoListScript costsList;
        [SerializeField]
        protected IconTextSlabScript producedItemSlab;
        [SerializeField]
        protected TextMeshProUGUI itemDescText;
        [SerializeField]
        protected GameObject chargesArea;
        [SerializeField]
        protected TextMeshProUGUI chargesText;
        [SerializeField]
        protected TabButtonSlabScript categoryButtonPrefab;
        [SerializeField]
        protected Dictionary<string, TabButtonSlabScript> categoryButtonInstances;
        [SerializeField]
        protected GameObject categoryButtonsContainer;

        protected CraftingManager craftingManager;
        protected CraftingCategoryType selectedCategory;
        protected CraftingType selected;
        /// <summary>
        /// A component added to this GameObject for each selection. It is destroyed before a new
        /// one is made and when the window closes.
        /// </summary>
        protected CostsContainer costsAdapter;
        /// <summary>
        /// Null means recipes are not filtered.
        /// </summary>
        protected HashSet<CraftingType> filterRecipes;
        protected IconTextSlabData producedSlabData;
        protected IChargesManager charges;
        protected bool allowLocked;

        protected void Update()
        {
            this.RefreshSelectedText();
        }

        public void Initialize(CraftingManager craftingManager)
        {
            base.Initialize(TextUtils.GetText("windows.crafting.title"));
            this.craftingManager = craftingManager;
            this.craftButton.Initialize(action: new UnityActions { onClick = this.PerformCraft });
            this.recipesList.Initialize(craftingManager.AllCrafting);
            // The predicate reads the fields at draw time, so setting allowLocked afterwards still
            // takes effect. A recipe shows when it is in the selected category, is unlocked or
            // locked recipes are allowed, and is in filterRecipes when that set is given.
            this.recipesList.shouldShow = x => (x as CraftingType).Category == this.selectedCategory && ((x as CraftingType).IsUnlocked || this.allowLocked) &&
                (this.filterRecipes == null || this.filterRecipes.Contains(x));
            this.recipesList.getActions = x => new UnityActions { onClick = () => this.SelectCrafting(x as CraftingType) };
            this.recipesList.getDisableAllHovers = x => true;
            this.allowLocked = false;

            // With no categories or charges given, all manual categories are shown and no charge
            // limit applies.
            this.ResetCategories(null, null);
        }

        public void SetContents(HashSet<CraftingCategoryType> categories, HashSet<CraftingType> recipes, IChargesManager charges, bool allowLocked)
        {
            // Null recipes removes the filter. Null charges removes the charge limit and hides the
            // charges area.
            this.filterRecipes = recipes;
            this.allowLocked = allowLocked;
            this.ResetCategories(categories, charges);
        }

        public override void Close()
        {
            if (this.costsAdapter != null)
            {
                // Removes the cost component so it does not outlive the window.
                Destroy(this.costsAdapter);
            }
            base.Close();
        }

        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();
            this.recipesList.ResetDisplay();

            // The charges line appears only when there is a charges manager. Its count is
            // formatted against a requirement of 1.
            this.chargesArea.SetActive(this.charges != null);
            if(this.chargesArea.activeSelf)
            {
                this.chargesText.text = TextUtils.GetText("windows.crafting.charges", GameUtils.GetTextRedIfNotENough(this.charges.GetCharges(), 1));
            }

            this.RefreshSelected();
        }

        protected void RefreshSelected()
        {
            this.infoObj.SetActive(this.selected != null);
            if (this.selected != null)
            {
                this.infoTitle.text = this.selected.Name;
                // The old cost component is destroyed first, so only the newest cost data stays on
                // the object.
                if (this.costsAdapter != null)
                {
                    Destroy(this.costsAdapter);
                }

                this.costsAdapter = gameObject.AddComponent<CostsContainer>();
                this.costsAdapter.Initialize(this.craftingManager.GetCraftingCosts(this.selected), GameUtils.SharedInventory);
                // Equipped items count toward what the player has, through GetOneIfEquipped.
                this.costsAdapter.SetExtraHave(this.GetEquippedCount);
                this.costsList.Initialize(this.costsAdapter);
                this.costsList.ResetDisplay();

                // Only the first produced item is shown, so ProducedItems must not be empty.
                var produced = this.selected.ProducedItems.First();
                this.producedSlabData = GameUtils.CreateIconTextSlabDataFromItem(produced.ItemType, GetCountText(produced.ItemType, produced.Amount));
                this.producedItemSlab.Initialize(this.producedSlabData);
                this.itemDescText.text = produced.ItemType.FullDescription;
            }
        }

        protected void RefreshSelectedText()
        {
            if(this.selected != null && this.producedSlabData != null)
            {
                var produced = this.selected.ProducedItems.First();
                this.producedSlabData.SetText(GetCountText(produced.ItemType, produced.Amount));
                this.producedItemSlab.Refresh();
            }

            if(this.selected != null)
            {
                // With no charges manager the null-conditional gives null, which is not 0, so only
                // CanPerformCraft decides.
                this.craftButton.Enabled = this.craftingManager.CanPerformCraft(this.selected) && this.charges?.GetCharges() != 0;
            }
        }

        protected string GetCountText(ItemType itemType, int craftAmount)
        {
            // Crafting 2 while the player holds 5 gives the text x2 [5].
            return string.Format("x{0} [{1}]", craftAmount, GameUtils.GetPlayerItemAmount(itemType));
        }

        protected void PerformCraft()
        {
            // A charge is spent before the craft is attempted, and the display refreshes only when
            // the craft succeeds.
            if(this.charges != null && !this.charges.DecreaseCharge())
            {
                return;
            }
            if (this.craftingManager.PerformCraft(this.selected))
            {
                this.RefreshDisplay();
            }
        }

        protected void SelectCrafting(CraftingType recipe)
        {
            IconTextSlabBase oldSlab = null, newSlab = null;
            // Finds the slabs of the new recipe and of the current one by key. Selecting the same
            // recipe again matches only the first branch, so it stays selected.
            foreach (var item in this.recipesList.AllItems)
            {
                if (item.Key == recipe.Key)
                {
                    newSlab = this.recipesList.GetSlab(item);
                }
                else if (this.selected != null && item.Key == this.selected.Key)
                {
                    oldSlab = this.recipesList.GetSlab(item);
                }
            }

            this.selected = recipe;
            (oldSlab as SelectableIconTextSlabScript)?.SetSelected(false);
            (newSlab as SelectableIconTextSlabScript)?.SetSelected(true);
            this.RefreshSelected();
        }

        protected void ResetCategories(HashSet<CraftingCategoryType> categories, IChargesManager charges)
        {
            this.categoryButtonInstances = new Dictionary<string, TabButtonSlabScript>();
            this.charges = charges;

            if (categories == null)
            {
                // Shows only manual categories unless the debug flag unlocks all of them.
                categories = TypesManager.Instance.GetAllEntities<CraftingCategoryType>().Where(x => x.IsManual || DebugSettings.Instance.unlockAllBuildings).ToHashSet();
            }
            TabButtonSlabScript selectedButton = null;
            this.categoryButtonsContainer.transform.DestroyChildren();
            foreach (var category in categories)
            {
                // A copy for the click lambda of this button to capture.
                var categoryCopy = category;
                var tabButton = Utils.InstantiateChild<TabButtonSlabScript>(this.categoryButtonPrefab, this.categoryButtonsContainer.transform);
                tabButton.Initialize(new TextSlabContent(category.Name, category.TextSlabHover, category.Key), new UnityActions { onClick = () => this.SelectCategory(categoryCopy, tabButton) });
                this.categoryButtonInstances[category] = tabButton;
                // Remembers the first button created. It matches categories.First() because both
                // read the same set's enumeration.
                if (selectedButton == null)
                {
                    selectedButton = tabButton;
                }
            }

            // The set must not be empty, or First throws.
            this.SelectCategory(categories.First(), selectedButton);
        }

        protected void SelectCategory(CraftingCategoryType category, TabButtonSlabScript tabButton)
        {
            foreach (var button in this.categoryButtonInstances.Values)
            {
                button.SetSelected(false);
            }

            tabButton.SetSelected(true);
            this.selectedCategory = category;
            // Clearing the selection makes the following refresh hide the info area.
            this.selected = null;
            this.RefreshDisplay();
        }

        protected int GetEquippedCount(ItemType item)
        {
            return PlayerCharacter.Instance.GetOneIfEquipped(item);
        }
    }
}
