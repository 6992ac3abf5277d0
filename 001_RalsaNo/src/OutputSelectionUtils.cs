/*
 * Builds and applies the picker for choosing which item a map object sends out through one exit.
 * OpenOutputSelectWindow finds the output slot already at that exit to preselect its item and
 * minimum, then gets list elements from GetOutputItemsForObj. With a single candidate it creates
 * the slot straight away; otherwise it opens a mini window whose click handler calls AddSlot and
 * closes the window. GetOutputItemsForObj ranks candidates by what the object produces or holds
 * and splits them into a main group and an "other" group headed by the "~all~" entry. UpdateItems
 * refreshes the count texts from the summed output inventories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine.Events;

namespace RalsaNo
{
    public static class OutputSelectionUtils
    {
        public static void OpenOutputSelectWindow(MapObject sourceObj, GridPosition exit, MapInstance map)
        {
            // Stays null for objects without a storage component; the click handler then passes 0
            // through the ?? fallback.
            ItemListWindowScript.SliderElement minSlider = null;
            // Declared before the window is created so the click lambda can capture it and close
            // the window; it is assigned from ShowItemListMiniWindow's return value.
            ItemListWindowScript panel = null;

            // Only an output slot at this exact exit counts. When there is none, the minimum
            // defaults to 0 and the previous item to null.
            InputOutputSlot existing = map.TransportSystem.InputOutputManager.GetObjSlots(sourceObj).Where((InputOutputSlot x) => x.IsOutput && x.position == exit).FirstOrDefault();
            int prevMinAmount = existing == null ? 0 : existing.MinItems;
            ItemType prevItem = existing?.ItemType;

            var result = GetOutputItemsForObj(sourceObj, prevItem);

            // A null result means the object has no candidate item, so no window opens.
            if (result == null || result.IsEmpty())
            {
                return;
            }

            // A lone ItemsElement comes back only when exactly one item was found and no item fell
            // into the other group. For example, an object whose outputs hold only item A gets an
            // A output slot with minimum 0 and no window.
            if (result.Count() == 1 && result.First() is ItemListWindowScript.ItemsElement singleItem)
            {
                var key = singleItem.contents.First().Key;
                // The "~all~" key maps to a null item type for AddSlot.
                var itemType = key == "~all~" ? null : TypesManager.GetByKeyWithNull<ItemType>(key);
                map.TransportSystem.InputOutputManager.AddSlot(sourceObj, exit, itemType, true, 0);
                return;
            }

            // The minimum-amount slider, with range 0 to 1000, is appended after the item groups
            // and only for objects with a storage component.
            IStorageComponent storageComponent = sourceObj.GetComponentOfType<IStorageComponent>();
            if (storageComponent != null)
            {
                minSlider = new ItemListWindowScript.SliderElement
                {
                    min = 0,
                    max = 1000,
                    selectedAmount = prevMinAmount
                };

                result.Add(new ItemListWindowScript.TitleElement
                {
                    text = TextUtils.GetText("windows.inputoutput.mintitle"),
                    hover = TextUtils.GetText("windows.inputoutput.minhover"),
                });
                result.Add(minSlider);
            }

            panel = SystemsManager.Instance.PanelManager.ShowItemListMiniWindow(TextUtils.GetText("windows.inputoutput.outputtitle"), result, (selected) =>
            {
                return new UnityActions
                {
                    onClick = () =>
                    {
                        var key = selected.Key;
                        var itemType = key == "~all~" ? null : TypesManager.GetByKeyWithNull<ItemType>(key);
                        // The slider is read at click time, so whatever amount the player set when
                        // clicking is used.
                        map.TransportSystem.InputOutputManager.AddSlot(sourceObj, exit, itemType, true, minSlider?.selectedAmount ?? 0);
                        panel.Close();
                    }
                };
            });
        }

        public static List<ItemListWindowScript.Element> GetOutputItemsForObj(MapObject obj, ItemType prevItem)
        {
            // All output inventories are merged so that counts and checks cover every output
            // component together.
            var outputInvs = obj.GetComponentsOfType<IOutputInventory>();
            var inventories = new MultiInventorySystem();
            var isStorage = false;
            foreach (var invComp in outputInvs)
            {
                inventories.AddInventory(invComp.OutputInventory);
                // Any single storage component makes the whole object count as storage.
                isStorage |= invComp.IsStorage;
            }
            IReadOnlyInventory buildingHas = inventories.SumOfInventories;

            var producers = obj.GetComponentsOfType<MapObjectComponentProduction>();
            var producedItems = new HashSet<ItemType>();
            var potentialProducedItems = new HashSet<ItemType>();
            foreach (var producer in producers)
            {
                // producedItems holds what each producer's current production makes, and
                // potentialProducedItems holds what its unlocked production types could make.
                foreach (var item in producer.CurrentProduction.ProducedItems.values.Select(x => x.Key))
                {
                    producedItems.Add(item);
                }
                foreach (var potentialProduction in producer.ProductionTypes)
                {
                    if (!potentialProduction.IsUnlocked)
                    {
                        continue;
                    }

                    foreach (var item in potentialProduction.ProducedItems.values.Select(x => x.Key))
                    {
                        potentialProducedItems.Add(item);
                    }
                }
            }

            List<ItemType> allItems = new List<ItemType>();
            if (isStorage)
            {
                // A storage object lists every non-global cartable item type, whatever its stock.
                allItems.AddRange(TypesManager.Instance.GetAllEntities<ItemType>().Where((x) => !x.IsGlobal && x.CanCart));    
            }
            else
            {
                // A non-storage object lists only items in stock or made by an unlocked
                // production.
                allItems.AddRange(TypesManager.Instance.GetAllEntities<ItemType>().Where((x) => !x.IsGlobal && (buildingHas.GetItemCount(x) > 0 || potentialProducedItems.Contains(x)) && x.CanCart));
            }
            // Sorting is descending by score: 1000 if currently produced, 100 if potentially
            // produced, 10 if in stock. An item only in stock scores 10 and so follows one that is
            // only potentially produced, which scores 100.
            allItems.Sort((x, y) => GetSortOrder(x, y, buildingHas, producedItems, potentialProducedItems));

            var result = new List<ItemListWindowScript.Element>();

            // Each UpdatingContainer is bound to UpdateItems with the same summed inventory, so
            // its count texts can be refreshed from it.
            var currentContainer = new UpdatingContainer<IIconTextSlabData>((x) => UpdateItems(x, buildingHas));
            bool secondContainer = false;
            foreach (var item in allItems)
            {
                // The first item with no stock and no unlocked production closes the main group.
                // That item and everything after it go into the "other" group.
                if (!secondContainer && buildingHas.GetItemCount(item) == 0 && !potentialProducedItems.Contains(item))
                {
                    // End first group
                    secondContainer = true;
                    // Every group highlights the previous item's key, so the current choice is
                    // marked whichever group holds it.
                    result.Add(new ItemListWindowScript.ItemsElement { contents = currentContainer, highlighted = prevItem == null ? null : Utils.MakeHashset(prevItem.Key) });
                    currentContainer = new UpdatingContainer<IIconTextSlabData>((x) => UpdateItems(x, buildingHas));
                    
                    var allItem = new IconTextSlabData(ResourceLoader<UnityEngine.Sprite>.GetResource("Sprites/Items", "item_all"), "~all~", "", TextUtils.GetText("items.all.name"));
                    currentContainer.Add(allItem);
                    result.Add(new ItemListWindowScript.TitleElement
                    {
                        text = TextUtils.GetText("general.other")
                    });
                }
                var itemCount = buildingHas.GetItemCount(item);
                var data = GameUtils.CreateIconTextSlabDataFromItem(item, itemCount.ToString());
                currentContainer.Add(data);
            }
            // No candidates at all gives null, which makes the caller return without a window.
            if (!secondContainer && currentContainer.Count == 0)
            {
                return null;
            }
            // Two or more candidates with no split still get an "other" group holding only the
            // "~all~" entry. Exactly one candidate falls through as a single group, which the
            // caller applies directly.
            if (!secondContainer && currentContainer.Count > 1)
            {
                // End first group
                secondContainer = true;
                result.Add(new ItemListWindowScript.ItemsElement { contents = currentContainer, highlighted = prevItem == null ? null : Utils.MakeHashset(prevItem.Key) });
                currentContainer = new UpdatingContainer<IIconTextSlabData>((x) => UpdateItems(x, buildingHas));
                
                var allItem = new IconTextSlabData(ResourceLoader<UnityEngine.Sprite>.GetResource("Sprites/Items", "item_all"), "~all~", "", TextUtils.GetText("items.all.name"));
                currentContainer.Add(allItem);
                result.Add(new ItemListWindowScript.TitleElement
                {
                    text = TextUtils.GetText("general.other")
                });
            }
            result.Add(new ItemListWindowScript.ItemsElement { contents = currentContainer, highlighted = prevItem == null ? null : Utils.MakeHashset(prevItem.Key) });

            return result;
        }

        private static void UpdateItems(UpdatingContainer<IIconTextSlabData> cont, IReadOnlyInventory buildingHas)
        {
            foreach (var data in cont)
            {
                // The "~all~" entry has no item type and no count to refresh.
                if (data.Key == "~all~")
                {
                    continue;
                }

                var item = TypesManager.GetByKeyWithNull<ItemType>(data.Key);
                if (item != null && data is IconTextSlabData d)
                {
                    // Each text is reset to the current total in the summed output inventories
                    // captured when the list was built.
                    d.SetText(buildingHas.GetItemCount(item).ToString());
                }
            }
        }

        private static int GetSortOrder(ItemType x, ItemType y, IReadOnlyInventory buildingHas, HashSet<ItemType> producedItems, HashSet<ItemType> potentialProducedItems)
        {
            var xOrder = 0;
            xOrder += buildingHas.GetItemCount(x) > 0 ? 10 : 0;
            xOrder += potentialProducedItems.Contains(x) ? 100 : 0;
            xOrder += producedItems.Contains(x) ? 1000 : 0;

            var yOrder = 0;
            yOrder += buildingHas.GetItemCount(y) > 0 ? 10 : 0;
            yOrder += potentialProducedItems.Contains(y) ? 100 : 0;
            yOrder += producedItems.Contains(y) ? 1000 : 0;

            return yOrder.CompareTo(xOrder);
        }
    }
}
