using Infrastructure;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalsaNo
{
    /// <summary>
    /// Window script for the skills window.
    /// </summary>
    public class SkillsWindowScript : WindowPanelBaseScript
    {
        // Serialized Fields
        [SerializeField] protected Transform slabsContainer = null;
        [SerializeField] protected GameObject infoObj = null;
        [SerializeField] protected TextMeshProUGUI infoTitle = null;
        [SerializeField] protected TextMeshProUGUI infoText = null;
        [SerializeField] protected TextMeshProUGUI requirementsText = null;
        [SerializeField] protected TextMeshProUGUI levelText = null;
        [SerializeField] protected TextMeshProUGUI upgradePointsText = null;
        [SerializeField] protected Image upgradePartsIcon = null;
        [SerializeField] protected TextMeshProUGUI upgradePartsAmountText = null;
        [SerializeField] protected WidgetProgressBar upgradePartsAmountProgressBar = null;
        [SerializeField] protected Button purchaseLevelButton = null;
        [SerializeField] protected CanvasGroup purchaseLevelCanvas = null;

        // Protected Fields
        protected SkillsManager skillsManager;
        protected List<SkillsSlabScript> slabScripts;
        protected PlayerPerkType selected;
        protected int upgradePartsNeeded;
        protected ItemType upgradePartsItem;

        protected StepGrowingValue upgradeCostsFormula;

        #region Unity Methods
        /// <summary>
        /// Called every frame.
        /// </summary>
        protected void Update()
        {
            if (upgradePartsItem == null)
            {
                return;
            }

            int curAmount = GameUtils.GetSharedItemCount(upgradePartsItem);

            // Show how much construction materials we have
            float value = Mathf.Clamp((float)curAmount / upgradePartsNeeded, 0, 1);
            upgradePartsAmountProgressBar.Value = value;
            // A negative amount means max level, so "max" is shown.
            upgradePartsAmountText.text = upgradePartsNeeded >= 0 ? GameUtils.GetHaveNeedTextWithColor(curAmount, upgradePartsNeeded) : TextUtils.GetText("general.max");

            // Can't purchase if no upgradePartsNeeded or not enough parts
            purchaseLevelButton.interactable = upgradePartsNeeded >= 0 && !(curAmount < upgradePartsNeeded);
            purchaseLevelCanvas.alpha = purchaseLevelButton.interactable ? 1f : 0.3f;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Set up the initial display for the Skills Window.
        /// </summary>
        /// <param name="skillsManager">The skills manager.</param>
        public void Initialize(
            SkillsManager skillsManager)
        {
            Initialize(TextUtils.GetText("windows.skills.title"));

            this.skillsManager = skillsManager;
            selected = null;

            // Setup upgrade points costs to level up
            upgradePartsItem = TypesManager.Instance.GetByKey<ItemType>("upgradeparts");
            upgradePartsIcon.sprite = upgradePartsItem.Icon;
            var upgradeHover = upgradePartsIcon.gameObject.GetComponent<HoverFromKey>();
            if (upgradeHover == null)
            {
                // A hover component is added only when missing, so re-initializing does not stack
                // components.
                upgradeHover = upgradePartsIcon.gameObject.AddComponent<HoverFromKey>();
            }
            upgradeHover.SetTexts(upgradePartsItem.Hover);
            purchaseLevelButton.SetOnClick(PurchaseLevelClicked);

            // Create upgrade formula
            upgradeCostsFormula = GameConfig.Config.GetValue<StepGrowingValue>("config.upgrade-points");

            // Needs the formula loaded just above and skillsManager set.
            RefreshUpgradePartsNeeded();

            InstantiateSlabs();
        }

        /// <summary>
        /// Perk hovered.
        /// </summary>
        /// <param name="perk">The hovered perk object or null if none hovered.</param>
        public void PerkHovered(PlayerPerkType perk)
        {
            selected = perk;
            
            RefreshSelected();
        }

        /// <summary>
        /// Perk unhovered.
        /// </summary>
        /// <param name="perk">The unhovered perk object or null if none hovered.</param>
        public void PerkUnhovered(PlayerPerkType perk)
        {
            // Clears only when the perk that left is the selected one, so a late unhover from a
            // previous perk does not clear a newer hover.
            if (selected == perk)
            {
                selected = null;
                RefreshSelected();
            }
        }

        /// <summary>
        /// Handler for when the purchase level button is clicked.
        /// </summary>
        public void PurchaseLevelClicked()
        {
            // Parts are removed before the point is granted; a failed removal gives nothing.
            if(upgradePartsNeeded < 0 || !GameUtils.RemoveSharedCosts(upgradePartsItem, upgradePartsNeeded))
            {
                return;
            }

            skillsManager.GiveUpgradePoint(true);

            // The level is logged after the point is granted.
            AnalyticsManager.LogGenericEvent("PlayerActions:Skills:UpgradePurchased:Level-" + skillsManager.Level);
            // The cost is recomputed before redrawing so Update shows the next level's need.
            RefreshUpgradePartsNeeded();
            RefreshDisplay();
        }

        /// <summary>
        /// Attempt to add an upgrade point to a specific perk.
        /// </summary>
        /// <returns>Whether it was successful.</returns>
        public bool RemoveUpgradePoint()
        {
            // Spends a point only while one is left and counts it in the game stats; otherwise
            // shows an error.
            if (skillsManager.UpgradePoints > 0)
            {
                skillsManager.RemoveUpgradePoint();
                SystemsManager.Instance.GameState.gameStats.skillsAssigned++;
                RefreshDisplay();
                return true;
            }

            GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.no-upgrade-points"));
            return false;
            
        }
        /// <summary>
        /// Whether player can purchase upgrade.
        /// </summary>
        public bool CanPurchaseUpgrade()
        {
            return upgradePartsNeeded >= 0 && GameUtils.HasSharedCosts(upgradePartsItem, upgradePartsNeeded);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Handler for display refresh.
        /// </summary>
        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();

            RefreshSelected();
            levelText.text = TextUtils.GetText("windows.skills.level", skillsManager.Level);
            upgradePointsText.text = TextUtils.GetText("windows.skills.upgrade-points", skillsManager.UpgradePoints);

            SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("infrastructure-window");
        }

        /// <summary>
        /// Instantiate slabs before display.
        /// </summary>
        protected void InstantiateSlabs()
        {
            // Existing slabs are destroyed, so re-initializing does not duplicate them; there is
            // one slab per player stat.
            slabsContainer.DestroyChildren();
            slabScripts = new List<SkillsSlabScript>();

            var slabPrefab = ResourceLoader<SkillsSlabScript>.GetResource("Prefabs/UI/Slabs", "PlayerSKillsSlabPrefab");
            foreach (PlayerStatType stat in TypesManager.Instance.GetAllEntities<PlayerStatType>())
            {
                var slabScript = Utils.InstantiateChild(slabPrefab, slabsContainer);
                slabScript.Initialize(stat, this);
                slabScripts.Add(slabScript);
            }
        }

        /// <summary>
        /// Refresh selected perk to add better info.
        /// </summary>
        protected void RefreshSelected()
        {
            // The info panel shows only while a perk is hovered.
            infoObj.SetActive(selected != null);
            if (selected != null)
            {
                infoTitle.text = selected.Name;
                infoText.text = selected.Description;
                requirementsText.text = selected.GetRequirementsText();
            }
        }

        /// <summary>
        /// Refresh upgrade parts to level up.
        /// </summary>
        protected void RefreshUpgradePartsNeeded()
        {
            int nextLevel = skillsManager.Level + 1;

            // Can't.
            if (nextLevel > upgradeCostsFormula.LastStep)
            {
                upgradePartsNeeded = -1;
                return;
            }
            
            // Costs belong to the next level, for example level 3 uses step 4, rounded to whole
            // parts.
            upgradePartsNeeded = Mathf.RoundToInt(upgradeCostsFormula.GetValue(nextLevel));
        }
        #endregion
    }
}
