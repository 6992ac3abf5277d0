/*
 * Shows a tabbed encyclopedia of game entries and tracks which ones the player has opened.
 * Initialize turns the saved seen state into a lookup keyed by Type and opens the unseen tab. Each
 * tab goes through ActivateTabAction, which stores a populate method and calls RefreshDisplay.
 * That method clears the list and runs the populate method, which fills the list through
 * ShowElements and records each slab in slabs. Clicking a slab selects the entry, draws it in the
 * info panel and marks it seen in both the lookup and the saved state, so the two stay in step.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RalsaNo {
    public class GamepediaWindowScript : WindowPanelBaseScript {
        [SerializeField]
        protected TabsManagerScript tabs;
        [SerializeField]
        protected Transform optionsList;
        [SerializeField]
        protected GameObject infoObj;
        [SerializeField]
        protected DisplayBuilderScript infoDisplayBuilder;
        [SerializeField]
        protected GamepediaSlabScript slabPrefab;
        [SerializeField]
        protected IconTextSlabScript categorySlabPrefab;

        protected IGamepediaEntry selectedOption;
        protected Action selectedTabAction;
        protected SeenState state;
        /// <summary>
        /// Maps each listed entry to its slab; the selection and unseen badges are looked up here.
        /// A fresh dictionary is started by the first ShowElements call after resetSlabs is set.
        /// </summary>
        protected Dictionary<IGamepediaEntry, GamepediaSlabScript> slabs;
        /// <summary>
        /// Type-keyed copy of state.seenPerType, which is keyed by Type.FullName strings; MarkSeen
        /// writes to both.
        /// </summary>
        protected Dictionary<Type, HashSet<int>> seenPerType;

        public void Update() {
            
        }

        public void Initialize(SeenState state) {
            Initialize(TextUtils.GetText("windows.gamepedia.title"));
            this.state = state;

            // Rebuilt on every Initialize from the saved state, turning each stored type name back
            // into a Type.
            seenPerType = state.seenPerType.ToDictionary(x => Type.GetType(x.Key), x => x.Value);

            // The final argument picks tab 0; the explicit ActivateTabAction call below fills that
            // tab's list.
            tabs.Initialize(new[] {
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.gamepedia.unseen-tab"),
                    onSelect = ()=>ActivateTabAction(ShowUnseenEntries)
                },
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.gamepedia.construction-tab"),
                    onSelect = ()=>ActivateTabAction(ShowAvailableConstruction)
                },
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.gamepedia.upgrades-tab"),
                    onSelect = ()=>ActivateTabAction(ShowAvailableUpgrades)
                },
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.gamepedia.production-tab"),
                    onSelect = ()=>ActivateTabAction(ShowAvailableProduction)
                },
                new TabsManagerScript.TabData() {
                    title = TextUtils.GetText("windows.gamepedia.crafting-tab"),
                    onSelect = ()=>ActivateTabAction(ShowAvailableCrafting)
                },
            },0);

            ActivateTabAction(ShowUnseenEntries);
        }

        protected override void RefreshDisplay() {
            base.RefreshDisplay();
            // The list is hidden while its children are destroyed and rebuilt, and shown again
            // only when a tab action exists.
            optionsList.gameObject.SetActive(false);
            optionsList.DestroyChildren();
            
            // With no tab action the selection is cleared, and RefreshSelected then hides the info
            // panel.
            if(selectedTabAction == null) {
                selectedOption = null;
                RefreshSelected();
                return;
            }

            selectedTabAction();
            optionsList.gameObject.SetActive(true);
            RefreshSelected();
        }

        protected UnityActions GetItemActions(IGamepediaEntry option) {
            return new UnityActions() {
                onClick = () => {
                    SelectEntry(option);
                }
            };
        }

        protected void RefreshSelected() {

            // Drops a selection whose entry has no slab in the current list, so the info panel
            // never shows an entry that isn't listed.
            if(selectedOption != null && (slabs == null || !slabs.ContainsKey(selectedOption))) {
                selectedOption = null;
            }

            infoObj.SetActive(selectedOption != null);
            
            if(selectedOption != null) {
                selectedOption.DoDisplay(infoDisplayBuilder);
                if(slabs != null) {
                    // Safe to index: the check above guarantees the key exists whenever slabs is
                    // set.
                    slabs[selectedOption].SetSelected(true);
                }
            }
        }

        protected void SelectEntry(IGamepediaEntry option) {
            // Unhighlights the previous slab before the selection changes, then highlights the new
            // one, then clears its unseen badge through MarkSeen.
            ClearSelected();

            selectedOption = option;
            RefreshSelected();
            MarkSeen(option);
        }

        protected void ClearSelected() {
            if(selectedOption != null && slabs != null) {
                slabs[selectedOption].SetSelected(false);
            }
        }

        protected void ActivateTabAction(Action action) {
            selectedTabAction = action;
            // Clearing the selection first means a newly chosen tab opens with the info panel
            // hidden.
            selectedOption = null;
            RefreshDisplay();
        }

        protected void ShowAvailableConstruction() {
            // Forces ShowElements to start a fresh slab dictionary for this tab.
            resetSlabs = true;
            ShowElements(TypesManager.Instance.GetAllEntities<ConstructionType>().Where(ShouldShow));
        }

        protected void ShowAvailableUpgrades() {
            resetSlabs = true;
            // An upgrade is listed only if at least one building that contains it has no
            // construction or an unlocked one, and it passes ShouldShow.
            ShowElements(TypesManager.Instance.GetAllEntities<BuildingUpgradeType>().Where(x =>
                !x.ContainingBuildings.Where(y => y.GetConstruction() == null || y.GetConstruction().IsUnlocked).IsEmpty() && ShouldShow(x)
            ));
        }

        protected void ShowAvailableProduction() {
            resetSlabs = true;
            ShowElements(TypesManager.Instance.GetAllEntities<ProductionType>().Where(ShouldShow));
        }

        protected void ShowAvailableCrafting() {
            resetSlabs = true;
            ShowElements(TypesManager.Instance.GetAllEntities<CraftingType>().Where(ShouldShow));
        }

        protected void ShowUnseenEntries() {
            var list = GetUnseenEntries(TypesManager.Instance.GetAllEntities<ConstructionType>());
            // Set once before up to four ShowElements calls, so only the first call starts a fresh
            // dictionary and the later ones add to it. A category header and its entries are added
            // only when that category has unseen entries, in the order construction, upgrades,
            // production, crafting.
            resetSlabs = true;
            if(!list.IsEmpty()) {
                AddCategorySlab(TextUtils.GetText("windows.gamepedia.construction-tab"));
                ShowElements(list);
            }

            list = GetUnseenEntries(TypesManager.Instance.GetAllEntities<BuildingUpgradeType>());
            if (!list.IsEmpty()) {
                AddCategorySlab(TextUtils.GetText("windows.gamepedia.upgrades-tab"));
                ShowElements(list);
            }

            list = GetUnseenEntries(TypesManager.Instance.GetAllEntities<ProductionType>());
            if (!list.IsEmpty()) {
                AddCategorySlab(TextUtils.GetText("windows.gamepedia.production-tab"));
                ShowElements(list);
            }

            list = GetUnseenEntries(TypesManager.Instance.GetAllEntities<CraftingType>());
            if (!list.IsEmpty()) {
                AddCategorySlab(TextUtils.GetText("windows.gamepedia.crafting-tab"));
                ShowElements(list);
            }
        }

        protected void AddCategorySlab(string name) {
            var slab = Utils.InstantiateChild(categorySlabPrefab, optionsList);
            // Headers are not put in slabs and get no click actions, so they can't be selected.
            IconTextSlabData data = new IconTextSlabData(null, name, name, null);
            slab.Initialize(data, null, null);
        }

        protected List<IGamepediaEntry> GetUnseenEntries(IEnumerable<IGamepediaEntry> entries) {
            List<IGamepediaEntry> result = new List<IGamepediaEntry>();

            foreach(var entry in entries) {
                if (!IsSeen(entry) && ShouldShow(entry)) {
                    result.Add(entry);
                }
            }

            return result;
        }

        protected bool ShouldShow(IGamepediaEntry element) {
            // Hides entries that still need an unlock, and any entry flagged not to show in the
            // encyclopedia.
            if(element is UnlockRequiringType unlock && !unlock.IsUnlocked) {
                return false;
            }

            if(!element.ShowInGamepedia) {
                return false;
            }

            return true;
        }

        protected void ShowElements(IEnumerable<IGamepediaEntry> entries) {

            if(resetSlabs) {
                slabs = new Dictionary<IGamepediaEntry, GamepediaSlabScript>();
                resetSlabs = false;
            }

            foreach(var entry in entries) {
                var slab = Utils.InstantiateChild(slabPrefab, optionsList);
                slab.Initialize(entry, GetItemActions(entry), null);

                slabs[entry] = slab;
                if(!IsSeen(entry)) {
                    slab.SetUnseen(true);
                }
            }
        }

        protected bool IsSeen(IGamepediaEntry entry) {
            // Entries not flagged to show as new always count as seen, so they never get a badge
            // or appear in the unseen tab. A flagged entry whose type or Id is missing from the
            // lookup counts as unseen.
            if (entry.ShowAsNewInGamepedia) {
                return seenPerType.GetOrDefault(entry.GetType())?.Contains(entry.Id) ?? false;
            }

            return true;
        }

        /// <summary>
        /// Starts true so the first ShowElements call builds the dictionary.
        /// </summary>
        protected bool resetSlabs = true;
        protected void MarkSeen(IGamepediaEntry entry) {
            // Writes the id to both the runtime lookup and the saved state; adding it again leaves
            // the HashSets unchanged. An entry with no slab in the current list gets no badge
            // update.
            seenPerType.GetOrAddNew(entry.GetType()).Add(entry.Id);
            state.seenPerType.GetOrAddNew(entry.GetType().FullName).Add(entry.Id);
            slabs.GetOrDefault(entry)?.SetUnseen(false);
        }

        [Serializable]
        public class SeenState {
            public Dictionary<string, HashSet<int>> seenPerType = new Dictionary<string, HashSet<int>>();
        }
    }
}
