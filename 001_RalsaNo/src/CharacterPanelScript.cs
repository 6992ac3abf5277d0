/*
 * Shows the player's weapons and other equipment slots as clickable slabs, and lets the player
 * pick inventory items to equip or assign to the quickbar. Initialize builds one data object per
 * slab and keeps it in parallel arrays and dictionaries. RefreshDisplay, called every frame from
 * Update, rewrites those data objects from the player's equipment and refreshes the slabs. A click
 * on a slab opens a mini item-list window through LaunchItemSelect, whose callback equips or
 * assigns the chosen entry and then closes the window. Initialize must run before the first
 * Update, since RefreshDisplay reads the fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RalsaNo
{
    public class CharacterPanelScript : PanelBaseScript
    {
        [SerializeField]
        private IconTextSlabScript equippedPrefab;
        [SerializeField]
        private IconTextSlabScript[] weaponSlabs;
        [SerializeField]
        private Transform equippedParent;
        [SerializeField]
        private QuickbarPanelScript quickbarPanel;

        protected PlayerCharacter playerCharacter;
        /// <summary>
        /// One entry per weapon slab at the same index. RefreshDisplay changes these in place and
        /// each slab reads its entry on Refresh.
        /// </summary>
        protected IconTextSlabData[] weaponData;
        /// <summary>
        /// Keyed by slot type, with each array sized to that category's slot count at Initialize.
        /// slabScripts matches it index for index.
        /// </summary>
        protected Dictionary<string, IconTextSlabData[]> slabDatas;
        protected Dictionary<string, IconTextSlabScript[]> slabScripts;
        protected Sprite emptySlotSprite;

        /// <summary>
        /// Polls every frame instead of listening for equipment changes, so any change shows up on
        /// the next frame.
        /// </summary>
        void Update()
        {
            this.RefreshDisplay();
        }

        public void Initialize(PlayerCharacter playerCharacter)
        {
            this.playerCharacter = playerCharacter;

            this.emptySlotSprite = ResourceLoader<Sprite>.GetResource("Sprites/Ui", "transparent");
            this.weaponData = new IconTextSlabData[this.weaponSlabs.Length];
            for (int i = 0; i < this.weaponSlabs.Length; i++)
            {
                // Keys come out as weapon0, weapon1 and so on, one per weapon slab.
                this.weaponData[i] = new IconTextSlabData(null, "weapon" + i, null, null);
                this.weaponSlabs[i].Initialize(this.weaponData[i], GetWeaponActions(i), null);
            }

            // The quickbar panel calls LaunchQuickbarSelect with the index of the clicked quickbar
            // entry.
            this.quickbarPanel.Initialize(playerCharacter, this.LaunchQuickbarSelect, false);

            this.slabDatas = new Dictionary<string, IconTextSlabData[]>();
            this.slabScripts = new Dictionary<string, IconTextSlabScript[]>();

            // Old slabs are destroyed first so that calling Initialize again does not add a second
            // set.
            this.equippedParent.DestroyChildren();
            foreach (var slotCat in playerCharacter.PlayerEquipment.SlotCategories.Values)
            {
                // Weapon categories are skipped because the fixed weaponSlabs already show them.
                if (slotCat.slotType == "wpn-melee" || slotCat.slotType == "wpn-ranged")
                {
                    continue;
                }
                this.slabDatas[slotCat.slotType] = new IconTextSlabData[slotCat.Count];
                this.slabScripts[slotCat.slotType] = new IconTextSlabScript[slotCat.Count];
                for (int i = 0; i < slotCat.Count; i++)
                {
                    this.slabDatas[slotCat.slotType][i] = new IconTextSlabData(null, slotCat.slotType + i, null, null);
                    var slabObj = Utils.InstantiateChild(this.equippedPrefab, this.equippedParent);
                    this.slabScripts[slotCat.slotType][i] = slabObj;
                    // Armor slots get no remove entry in the picker; every other category does.
                    // For slot type armor with Count 2, the keys are armor0 and armor1.
                    slabObj.Initialize(this.slabDatas[slotCat.slotType][i], GetItemActions(slotCat.slotType, i, slotCat.slotType != "armor"), null);
                }
            }
            this.RefreshDisplay();
        }

        public override void Open()
        {
            base.Open();
            SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("quickbar");
        }

        protected override void RefreshDisplay()
        {
            base.RefreshDisplay();
            for (int i = 0; i < this.weaponSlabs.Length; i++)
            {
                // Weapons is indexed by slab index, so it needs at least as many entries as
                // weaponSlabs. An empty entry falls back to the empty-slot sprite and null text.
                var item = this.playerCharacter.PlayerEquipment.Weapons[i]?.ItemType;
                if (item == null)
                {
                    Utils.LogException("Weapon is null");
                }
                this.weaponData[i].SetIcon(item?.Icon ?? this.emptySlotSprite);
                this.weaponData[i].SetText(item?.Name);
                this.weaponData[i].SetHover(item?.Hover);
                this.weaponData[i].SetLevelIcon(item?.LevelIcon);
                this.weaponSlabs[i].Refresh();
            }

            foreach (var slotType in this.slabDatas.Keys)
            {
                // The category is looked up again on each refresh. Its Count must not exceed the
                // array length created at Initialize.
                var cat = playerCharacter.PlayerEquipment.SlotCategories[slotType];
                for (int i = 0; i < cat.Count; i++)
                {
                    var item = cat.GetItemInSlot(i);
                    var slabData = this.slabDatas[slotType][i];
                    var slabScript = this.slabScripts[slotType][i];
                    slabData.SetIcon(item?.Icon ?? this.emptySlotSprite);
                    // An empty slot shows a localized slot-type name instead, for example the text
                    // for key character.slot-type.armor.
                    slabData.SetText(item?.Name ?? Infrastructure.TextUtils.GetText("character.slot-type." + slotType));
                    slabData.SetHover(item?.Hover);
                    slabData.SetLevelIcon(item?.LevelIcon);
                    slabScript.Refresh();
                }
            }
        }

        protected UnityActions GetWeaponActions(int weaponIndex)
        {
            // Index 0 maps to the melee slot and every other index maps to the ranged slot. Both
            // use slot index 0 and offer no remove entry.
            var slotType = weaponIndex == 0 ? "wpn-melee" : "wpn-ranged";
            return GetItemActions(slotType, 0, false);
        }

        protected UnityActions GetItemActions(string slotType, int slotIndex, bool allowRemove)
        {
            // The lambda captures the parameters, so each slab keeps its own slot type and index.
            return new UnityActions()
            {
                onClick = () => { this.LaunchEquipSelect(slotType, slotIndex, allowRemove); }
            };
        }

        protected void LaunchEquipSelect(string slotType, int slotIndex, bool allowRemove)
        {
            // The remove entry is not an IReadOnlyItemInstance, so choosing it passes null to
            // EquipItem.
            this.LaunchItemSelect(x => x.IsEquipableInSlot(slotType), x => PlayerCharacter.Instance.PlayerEquipment.EquipItem(x?.ItemType, slotType, slotIndex), allowRemove);
        }

        protected void LaunchQuickbarSelect(int index)
        {
            // The chosen entry is passed on unconverted, so it may be the remove entry, an
            // inventory item or an ability.
            this.LaunchItemSelect(this.GetQuickbarItems().ToArray(), x => PlayerCharacter.Instance.Quickbar.SetQuickbarItem(QuickbarEntry.Create(x), index));
        }

        protected void LaunchItemSelect(Func<ItemType, bool> filter, Action<IReadOnlyItemInstance> onSelect, bool allowRemove)
        {
            // Keeps the inventory items whose type passes the filter. When removal is allowed, the
            // remove entry is added first so it heads the list.
            var inventoryItems = PlayerCharacter.Instance.Inventory.Items.Where(x => filter(x.ItemType));
            var container = new MyContainer<IIconTextSlabData>();
            if(allowRemove)
            {
                container.Add(new IconTextSlabData(Utils.GetSprite("Sprites/Items", "item_none"), "~remove~", "", Infrastructure.TextUtils.GetText("general.none")));
            }
            foreach (var item in inventoryItems)
            {
                container.Add(item);
            }
            var elements = new ItemListWindowScript.Element[] { new ItemListWindowScript.ItemsElement { contents = container } };
            // Casts the choice back to an item instance; any entry that is not one becomes null.
            this.LaunchItemSelect(elements, x => onSelect(x as IReadOnlyItemInstance));
        }

        protected void LaunchItemSelect(ItemListWindowScript.Element[] elements, Action<IIconTextSlabData> onSelect)
        {
            // Declared before it is assigned so the click closure can close the window it lives
            // in. The closure reads panel only when clicked, which is after ShowItemListMiniWindow
            // has returned.
            PanelBaseScript panel = null;
            panel = SystemsManager.Instance.PanelManager.ShowItemListMiniWindow(Infrastructure.TextUtils.GetText("general.selectitem"), elements, x => new UnityActions()
            {
                onClick = () =>
                {
                    onSelect(x);
                    panel.Close();
                }
            });
        }

        protected IEnumerable<ItemListWindowScript.Element> GetQuickbarItems()
        {
            var ret = new List<ItemListWindowScript.Element>();
            var instanceContainer = new MyContainer<IIconTextSlabData>();
            // The first element always exists and starts with the remove entry. It is followed by
            // inventory items whose consumable component marks them for the quickbar; items
            // without that component are left out.
            instanceContainer.Add(new IconTextSlabData(Utils.GetSprite("Sprites/Items", "item_none"), "~remove~", "", Infrastructure.TextUtils.GetText("general.none")));
            var inventoryItems = PlayerCharacter.Instance.Inventory.Items.Where(x => x.ItemType.TypeComponents.GetComponentOfType<ItemComponentConsumable>()?.IsQuickBar ?? false);
            foreach (var item in inventoryItems)
            {
                instanceContainer.Add(item);
            }
            ret.Add(new ItemListWindowScript.ItemsElement { contents = instanceContainer });

            var abilityContainer = new MyContainer<IIconTextSlabData>();
            foreach (var ability in TypesManager.Instance.GetAllEntities<ActiveAbilityType>())
            {
                // An ability is offered only when it is selectable and not hidden. The second
                // element is added only if at least one ability qualifies.
                if(ActiveAbilitiesManager.Instance.IsAbilitySelectable(ability) && !ability.Hidden)
                {
                    abilityContainer.Add(ability);
                }
            }
            if (abilityContainer.Count > 0)
            {
                ret.Add(new ItemListWindowScript.ItemsElement { contents = abilityContainer });
            }
            return ret;
        }
    }
}
