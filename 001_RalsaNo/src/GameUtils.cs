/*
 * Shared gameplay helpers, mostly reached through the SystemsManager and other singletons. Their
 * core is cost handling. Item counts, cost checks, removals and grants send items flagged IsGlobal
 * to the global storage system and all other items to a given inventory. Wrappers apply these to
 * the city's construction storage, called the shared inventory, or to the player's inventory. The
 * rest covers mesh GameObject creation, inventory parsing from config, syncing missing-item
 * warnings, screenshots, rich-text colour strings, damage ranges, sprite lookups, moving entities
 * off blocked tiles, free-building counts and highlights on item slabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using RalsaNo.State;
using TMPro;
using UnityEngine.UI;

namespace RalsaNo
{
    public static class GameUtils
    {
        /// <summary>
        /// Yields null instead of throwing when no SystemsManager exists.
        /// </summary>
        public static State.GameState GameState => SystemsManager.Instance?.GameState;
        public static string CityName => SystemsManager.Instance != null ? SystemsManager.Instance.GameState.cityName : "Unknown City";

        /// <summary>
        /// Ironman is off whenever debug tools are enabled. Otherwise it is on only when applying
        /// the "df-ironman" modifier to a base of 0 gives a positive value.
        /// </summary>
        public static bool IsIronmanMode => !DebugSettings.Instance.enableDebugTools && StatModifiersManager.Instance != null && StatModifiersManager.Instance.ApplyModifiers(0, null, "df-ironman") > 0;
        
          public static GameObject CreateObjectFromMesh(Mesh mesh, string name, Material mat, Vector3 pos,
          int orderInLayer, Transform parent = null)
        {
            // Builds an unparented object with shadows turned off, and sets its world position
            // before any parenting.
            GameObject go = new GameObject(name);
            MeshFilter filter = go.AddComponent<MeshFilter>();
            filter.mesh = mesh;
            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
            meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            meshRenderer.material = mat;
            meshRenderer.sortingOrder = orderInLayer;
            go.transform.position = pos;

            if (parent != null)
            {
                // Passing true keeps the world position that was just set, so the parent's
                // transform does not shift the object.
                go.transform.SetParent(parent, true);
            }
            return go;
        }

        public static GameObject CreateTerrainObjectFromMesh(Mesh mesh, string name, Material mat, Vector3 pos,
            int orderInLayer, Transform parent = null)
        {
            // Lifts the object by the terrain's Y constant. While the minimap texture is being
            // generated, the object goes on the Minimap layer instead of the Terrain layer.
            GameObject go = CreateObjectFromMesh(mesh, name, mat, pos + Vector3.up * NumericConstants.YPositionTerrain, orderInLayer, parent);
            go.layer = TerrainCreatorTwoTextureBlend.creatingMinimapTexture 
                ? LayerMask.NameToLayer("Minimap") 
                : LayerMask.NameToLayer("Terrain");

            return go;
        }
        
        public static int GetItemAmount(ItemType item, IReadOnlyInventory supplier)
        {
            // A global item is counted from global storage, and the supplier is ignored even when
            // it is null.
            if (item.IsGlobal)
            {
                return SystemsManager.Instance.GlobalStorageSystem.GlobalInventory.GetItemCount(item);
            }

            if (supplier == null)
                return 0;

            return supplier.GetItemCount(item);
        }
        
        public static bool HasCosts(IReadOnlyInventory supplier, IReadOnlyInventory costs)
        {
            // Costs are met exactly when nothing remains missing after both the supplier and
            // global storage are taken into account.
            return GetMissingCosts(supplier, costs).IsEmpty;
        }

        public static bool HasCosts(IReadOnlyInventory supplier, ItemType item, int amount)
        {
            return GetItemAmount(item, supplier) >= amount;
        }

        public static Inventory GetMissingCosts(IReadOnlyInventory supplier, IReadOnlyInventory costs)
        {
            // Works on a copy, so the caller's costs stay untouched. What the supplier holds is
            // taken away first, then what global storage holds, and whatever remains is missing.
            Inventory missingCosts = costs.MakeCopy();

            if (supplier != null)
            {
                missingCosts.RemoveInventory(supplier);
            }

            missingCosts.RemoveInventory(SystemsManager.Instance.GlobalStorageSystem.GlobalInventory);
            
            return missingCosts;
        }
        
        public static bool RemoveCosts(Inventory supplier, IReadOnlyInventory costs, bool allowPartial = false)
        {
            // Without allowPartial, the full cost is checked first, so nothing is removed unless
            // everything can be. With allowPartial, each item is removed as far as possible, and
            // the method still returns true.
            if (!allowPartial && !HasCosts(supplier, costs))
                return false;

            foreach (var item in costs.Items)
            {
                RemoveCosts(supplier, item.ItemType, item.Amount, allowPartial);
            }

            return true;
        }
        
        /// <summary>
        /// The shared inventory is the city map's construction storage, so every use of it requires
        /// that map to exist.
        /// </summary>
        public static IReadOnlyInventory SharedInventory => SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.ConstructionInventory;

        public static bool HasSharedCosts(IReadOnlyInventory costs)
        {
            return HasCosts(SharedInventory, costs);
        }
        
        public static bool HasSharedCosts(ItemType item, int amount)
        {
            return HasCosts(SharedInventory, item, amount);
        }

        public static int GetSharedItemCount(ItemType item)
        {
            return GetItemAmount(item, SharedInventory);
        }

        public static int GetSharedItemCount(string item)
        {
            // The key is resolved with GetByKeyWithNull, so an unknown key passes a null item type
            // on to the lookup.
            return GetSharedItemCount(item.GetByKeyWithNull<ItemType>());
        }

        public static bool RemoveSharedCosts(IReadOnlyInventory costs, bool allowPartial = false)
        {
            if (!allowPartial && !HasSharedCosts(costs))
                return false;

            // The actual removal is done by the construction storage's own RemoveCosts, not by the
            // supplier-based RemoveCosts in this class.
            SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.RemoveCosts(costs);

            return true;
        }
        
        public static bool RemoveSharedCosts(ItemType item, int amount, bool allowPartial = false)
        {
            if (!allowPartial && !HasSharedCosts(item, amount))
                return false;

            SystemsManager.Instance.MapManager.CityMap.ConstructionStorage.RemoveCosts(item, amount);

            return true;
        }
        
        
        public static int GetPlayerItemAmount(ItemType item)
        {
            return GetItemAmount(item, PlayerCharacter.Instance.Inventory);
        }

        public static bool HasPlayerCosts(IReadOnlyInventory costs)
        {
            return HasCosts(PlayerCharacter.Instance.Inventory, costs);
        }
        
        public static bool HasPlayerCosts(ItemType item, int amount)
        {
            return HasCosts(PlayerCharacter.Instance.Inventory, item, amount);
        }

        public static bool RemovePlayerCosts(IReadOnlyInventory costs, bool allowPartial = false)
        {
            return RemoveCosts(PlayerCharacter.Instance.Inventory, costs, allowPartial);
        }
        
        public static bool RemovePlayerCosts(ItemType item, int amount, bool allowPartial = false)
        {
            return RemoveCosts(PlayerCharacter.Instance.Inventory, item, amount, allowPartial);
        }

        public static Inventory GivePlayerItems(IReadOnlyInventory giveItems, bool showNotification = true, WorldPosition worldPos = null)
        {
            // The notification lists only what GiveItems reports as actually given, which can
            // differ from the request for global items.
            Inventory givenItems = GiveItems(PlayerCharacter.Instance.Inventory, giveItems);

            if (showNotification)
            {
                foreach (var item in givenItems)
                {
                    HudCollectedItemsScript.Instance?.ItemsCollected(item.ItemType, item.Amount, worldPos);
                }
            }

            return givenItems;
        }
        
        public static int GivePlayerItems(ItemType item, int amount, bool showNotification = true, WorldPosition worldPos = null)
        {
            // The requested amount is replaced by the amount actually given, and that value is
            // both shown and returned.
            amount = GiveItems(PlayerCharacter.Instance.Inventory, item, amount);
            
            if (showNotification)
            {
                HudCollectedItemsScript.Instance?.ItemsCollected(item, amount, worldPos);
            }

            return amount;
        }
        
        public static bool RemoveCosts(Inventory supplier, ItemType item, int amount, bool allowPartial = false)
        {
            if (item.IsGlobal)
            {
                // Global items are removed without a prior check, even when allowPartial is false.
                // The result is true only when storage reports removing at least the requested
                // amount.
                var removed = SystemsManager.Instance.GlobalStorageSystem.RemoveItem(item, amount);

                return removed >= amount;
            }

            if (supplier == null)
            {
                // With allowPartial, a missing supplier quietly returns false; otherwise the
                // problem is also logged as an exception.
                if (!allowPartial) Debug.LogException(new LoggedException("Trying to remove non global costs without providing a supplier: " + item.Name));

                return false;
            }

            if (!allowPartial && supplier.GetItemCount(item) < amount)
                return false;


            // Even after the check above, the result is true only when the inventory reports that
            // the full amount was removed.
            return supplier.RemoveItem(item, amount) >= amount;
        }
        
        public static Inventory GiveItems(Inventory inventory, IReadOnlyInventory giveItems)
        {
            // The result collects what went to each item's destination, whether that was global
            // storage or the target inventory.
            Inventory res = new Inventory(new InventoryState(), null);

            foreach (var item in giveItems.Items)
            {
                res.AddItem(item.ItemType, GiveItems(inventory, item.ItemType, item.Amount));
            }

            return res;
        }
        
        public static int GiveItems(Inventory inventory, ItemType item, int amount)
        {
            if (item.IsGlobal)
            {
                // For global items, the amount returned by global storage is passed on as the
                // amount given.
                return SystemsManager.Instance.GlobalStorageSystem.AddItem(item, amount);
            }

            inventory.AddItem(item, amount);

            return amount;
        }

        public static uint GetNewObjectId()
        {
            return SystemsManager.Instance.ObjectIdsManager.GetNextId();
        }
        
        public static uint GetNewUnitId()
        {
            return SystemsManager.Instance.UnitIdsManager.GetNextId();
        }
        
        public static Inventory ParseInventory(ConfigEntity config)
        {
            return ParseInventory(ConfigUtils.ParseDictionary<int>(config));
        }
    
        public static Inventory ParseInventory(ConfigEntity config, string dictName)
        {
            return ParseInventory(ConfigUtils.ParseDictionary<int>(config, dictName));
        }
    
        /// <summary>
        /// Each key is resolved through TypesManager into an ItemType, and its count is added to a
        /// fresh inventory.
        /// </summary>
        public static Inventory ParseInventory(Dictionary<string, int> dict)
        {
            TypesManager types = TypesManager.Instance;
            Inventory inventory = new Inventory(new InventoryState(), null);

            foreach (var keyVal in dict)
            {
                inventory.AddItem(types.GetByKey<ItemType>(keyVal.Key), keyVal.Value);
            }

            return inventory;
        }
        
        public static MapEntityClassEnum GetMapEntityClassFromObj(MapEntity ent)
        {
            // The MapObject case is checked first, so an entity that matched both cases would be
            // classed as a MapObject.
            switch (ent)
            {
                case MapObject _:
                    return MapEntityClassEnum.MapObject;
                case Unit _:
                    return MapEntityClassEnum.Unit;
            }

            return MapEntityClassEnum.Unknown;
        }
        
        /// <summary>
        /// Keeps warnings in step with the missing items. A warning with id "mu-" plus the item id
        /// is added for each missing item that has none yet, and a warning is removed once its
        /// item's missing count drops to zero.
        /// </summary>
        public static void AddMissingItemsWarnings(Inventory missingCosts, WarningComponentHolder<ItemType> warningsHolder ,MapObject obj, string hover)
        {
            foreach (var item in missingCosts)
            {
                if (warningsHolder.GetWarningComponent(obj, item.ItemType) == null)
                {
                    warningsHolder.AddWarning(obj, item.ItemType, new MapObjectWarningData("mu-"+item.ItemType.Id, item.ItemType.Icon, () => hover));
                }
            }

            if (warningsHolder.GetWarningComponents(obj) != null)
            {
                // The keys are copied to an array first, because RemoveWarning changes the same
                // collection while the loop runs.
                foreach (var item in warningsHolder.GetWarningComponents(obj).Keys.ToArray())
                {
                    if (missingCosts.GetItemCount(item) == 0)
                    {
                        warningsHolder.RemoveWarning(obj, item);
                    }
                }
            }
        }
        
         public static byte[] TakeSavePreviewScreenshot()
        {
            // Save previews are 800 by 450 pixels.
            return TakeScreenshotNoUi(800, 450);
        }
        
        
        public static byte[] TakeScreenshotNoUi(int resWidth, int resHeight)
        {
            // Renders the main camera once into a temporary 24-bit-depth render texture, reads it
            // into an RGB texture, and then clears the camera target and the active texture before
            // encoding the image as a JPEG at quality 90.
            Camera cam = Camera.main;
            
            RenderTexture rt = new RenderTexture(resWidth, resHeight,24);
            cam.targetTexture = rt;
            cam.Render();
            RenderTexture.active = rt;
            Texture2D screenShot = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
            screenShot.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0,0);
            cam.targetTexture = null;
            RenderTexture.active = null;
            UnityEngine.Object.Destroy(rt);
            
            return screenShot.EncodeToJPG(90);
        }
        
        public static bool RemoveCostsOrShowError(IReadOnlyInventory costs, bool showError = true)
        {
            // Only the shared construction storage is charged, with partial removal turned off.
            if (!RemoveSharedCosts(costs, false))
            {
                if(showError) 
                    ShowErrorMessageWithSound(TextUtils.GetText("messages.build.cantbuild.nocosts"));

                return false;
            }

            return true;
        }
        
        public static string GetPerCycleAmountText(float balance)
        {
            // Non-negative balances get a leading plus sign; for example, 3 becomes "+3", 0
            // becomes "+0" and -3 stays "-3".
            string balanceUsedStr = balance.ToString("0.#");

            string balanceStr = balance >= 0 ? "+" + balanceUsedStr : balanceUsedStr;

            return TextUtils.GetText("widgets.production.balance-text", balanceStr);
        }
        
        public static int GetMaxInputAmount(float usedPerCycle)
        {
            // In absolute mode, every input counts as one unit per cycle. Otherwise the usage is
            // scaled; for example, 0.3 times a capacity of 4 is 1.2, which rounds up to 2.
            return Mathf.CeilToInt((GameConfig.ProductionInputAbsolute ? 1 : usedPerCycle) * GameConfig.ProductionInputCapacity);
        }
        
        public static Inventory GenerateInventory(this Dictionary<ItemType, RangeValue> dict)
        {
            Inventory inv = new Inventory();

            foreach (var kvp in dict)
            {
                // Each call draws a fresh random count from each item's range.
                inv.AddItem(kvp.Key, kvp.Value.GetRandomInt());
            }

            return inv;
        }

        public static void ShowErrorMessageWithSound(string msg, string sound = "error")
        {
            // An empty message skips the text, but the sound still plays.
            if (!string.IsNullOrEmpty(msg))
            {
                SystemsManager.Instance.MessageSystem.ShowMessage(msg, Color.red);
            }

            AudioManager.PlayClipAtCamera(sound);
        }
        
        /// <summary>
        /// Loot givers on the entity's type and on the entity itself are rolled independently, so
        /// one kill can drop several loots. Givers with a zero chance are skipped before any roll.
        /// </summary>
        public static void GiveLootOnKill(MapEntity killedEntity, float dropChanceMul = 1)
        {
            if (killedEntity is TypedMapEntity tme)
            {
                foreach (var lootGiver in tme.MapEntityType.TypeComponents.GetComponentsOfType<ILootGiver>())
                {
                    if(lootGiver.DropChance > 0 && lootGiver.DoesDropLoot(dropChanceMul)) 
                        lootGiver.GiveLoot(killedEntity);
                }
            }
            
            foreach (var lootGiver in killedEntity.GetComponentsOfType<ILootGiver>())
            {
                if (lootGiver.DropChance > 0 && lootGiver.DoesDropLoot(dropChanceMul)) 
                    lootGiver.GiveLoot(killedEntity);
            }
        }
        
         public static GridPosition GetBuildingNeighborTileInDirection(MapObject obj, GridPosition direction)
        {
            // Reduces the direction to its signs, rotates it by the building's rotation, and steps
            // one tile past the matching edge. With rotation 1 and direction (0,1), the swap turns
            // it into right (1,0), so the result is (topRight.x+1, center.y).
            int forwardY = direction.y > 0 ? 1 : direction.y < 0 ? -1 : 0;
            int rightX = direction.x> 0 ? 1 : direction.x < 0 ? -1 : 0;

            int rot = obj.Rotation;
            GridPosition buildTopRight = obj.PositionCalculator.topRight;
            GridPosition buildBotLeft = obj.PositionCalculator.botLeft;
            GridPosition buildPos = obj.CenterPosition.ToGridPosition();
            
            // Each odd rotation turns the direction a quarter turn by swapping its axes. Rotations
            // of 2 and above then flip both axes, which adds a half turn.
            if (rot % 2 == 1)
            {
                (forwardY, rightX) = (-rightX, forwardY);
            }

            if (rot >= 2)
            {
                forwardY = -forwardY;
                rightX = -rightX;
            }
            

            // A positive axis uses the top-right edge, a negative axis the bottom-left edge, and
            // zero the building's centre tile.
            int x = rightX > 0 ? buildTopRight.x : rightX < 0 ? buildBotLeft.x : buildPos.x;
            int y = forwardY > 0 ? buildTopRight.y : forwardY < 0 ? buildBotLeft.y : buildPos.y;
            
            return new GridPosition(x + rightX, y + forwardY);
        }
         
        public static string GetHaveNeedTextWithColor(int have, int need)
        {
            // Green when the amount on hand covers the need, red otherwise.
            string color = have >= need ? "#7DE286" : "#E27D7F";
            
            return GetTextWithColor($"{have} / {need}", color);
        }
        
        public static string GetHaveNeedTextWithColor(float have, float need)
        {
            string color = have >= need ? "#7DE286" : "#E27D7F";
            
            return GetTextWithColor($"{have.ToString("0.##")} / {need.ToString("0.##")}", color);
        }
        
        public static string GetPlusMinusText(int amount, bool withColor = true)
        {
            return GetPlusMinusText(amount, withColor, "0");
        }
        
        public static string GetPlusMinusText(float amount, bool withColor = true, string format = "0.##")
        {
            string color = null;
            if (withColor)
            {
                // Zero gets an empty colour code, which GetTextWithColor treats as uncoloured.
                color = amount > 0 ? "#7DE286" : amount < 0 ? "#E27D7F" : "";
            }

            // Zero also gets a plus sign, while negative numbers bring their own minus; for
            // example, 2.5 becomes "+2.5".
            return GetTextWithColor((amount >= 0 ? "+" : "")+amount.ToString(format), color);
        }
        
        public static string GetTextRedIfNotENough(int have, int need)
        {
            if (have >= need)
                return have.ToString();

            return GetTextWithColor(have.ToString(), "#E27D7F");
        }
        
        public static string GetTextRedIfNotENough(float have, float need, string format = "0.#")
        {
            if (have >= need)
                return have.ToString(format);

            return GetTextWithColor(have.ToString(format), "#E27D7F");
        }

        public static string GetTextWithColor(string text, string colorCode)
        {
            // A null or empty code returns the text without any colour tag.
            if (string.IsNullOrEmpty(colorCode))
                return text;
            
            return $"<color={colorCode}>{text}</color>";
        }
        
        public static int GetTransferAmount(int maxAmount)
        {
            // TransferAll takes priority over Transfer10, and the result is capped at maxAmount;
            // for example, holding Transfer10 with a maximum of 4 gives 4.
            var res = InputManager.Instance.IsKeyHeld(KeyId.TransferAll) 
                ? int.MaxValue : InputManager.Instance.IsKeyHeld(KeyId.Transfer10) 
                    ? 10 : 1;
            
            return Mathf.Min(res, maxAmount);
        }
        
        public static void GetDamageMinMax(float baseDmg, float variation, out float min, out float max)
        {
            // The variation is a fraction of the base damage; for example, a base of 10 with a
            // variation of 0.2 gives a range from 8 to 12.
            var range = variation * baseDmg;

            min = baseDmg - range;
            max = baseDmg + range;
        }
        
        public static float GetRandomDamage(float baseDmg, float variation)
        {
            GetDamageMinMax(baseDmg, variation, out var min, out var max);
            
            return RandomGenerator.StaticFloat(min, max);
        }
        
        public static Sprite GetLevelSprite(int level, int minLevel = 2)
        {
            // Levels below minLevel or above 5 have no sprite; level 3 loads "icon-level-03".
            if (level < minLevel || level > 5)
                return null;
            
            return Utils.GetSprite("Sprites/Items", "icon-level-0"+level);
        }
        
        public static IMapEntityScript GetMapEntityScript(IDisplayedEntity entity)
        {
            // Returns null when no map is displayed or the map has no script manager yet.
            if (MapScript.DisplayedMapInstance?.EntityScriptManager == null)
                return null;
            
            return MapScript.DisplayedMapInstance.EntityScriptManager.GetMapEntityScript(entity);
        }
        
        public static GameObject GetMapEntityGameobj(IDisplayedEntity entity)
        {
            return GetMapEntityScript(entity)?.MonoBehaviour?.gameObject;
        }

        public static IconTextSlabData CreateIconTextSlabDataFromItem(ItemType item, string text)
        {
            var data = new IconTextSlabData(item.Icon, item.Key, text, item.Hover);
            data.SetLevelIcon(item.LevelIcon);

            return data;
        }
        
        public static Sprite TryGetSmallIcon(Sprite orig)
        {
            if (orig == null) 
                return null;
            
            // Prefers a "_small" variant from Sprites/Small and falls back to the original sprite.
            return Utils.GetSprite("Sprites/Small", orig.name + "_small", true) ?? orig;
        }
        
        public static Sprite TryGetSmallIcon(string orig, string dir)
        {
            if (string.IsNullOrEmpty(orig)) 
                return null;
            
            // Without a small variant, the sprite is loaded by name from the given folder.
            return Utils.GetSprite("Sprites/Small", orig + "_small", true) ?? Utils.GetSprite(dir, orig);
        }
        
        /// <summary>
        /// Skill icon at a full resource path; null when there is none.
        /// </summary>
        public static Sprite GetSkillSprite(string path)
        {
            return ResourceLoader<Sprite>.GetResource(path);
        }

        /// <summary>
        /// Returns null when the position is in bounds and on an open tile. Otherwise it searches
        /// for the nearest open tile without diagonal steps and returns the world position there
        /// that is closest to the original.
        /// </summary>
        public static WorldPosition CheckAndUnblockPosition(MapInstance map, WorldPosition worldPos, EntityFilterType blockedTilesFilter)
        {
            GridPosition gridPos = worldPos.ToGridPosition();
            bool[,] blockedTiles = map.BlockedTilesManager.GetOrCreateBlockerMap(blockedTilesFilter).blockedTiles;

            // The bounds check comes first, so the blocked-tile array is never indexed outside the
            // map.
            if (!map.IsInBounds(gridPos) || blockedTiles[gridPos.x, gridPos.y])
            {
                return MapUtils.GetClosestWorldPosition(new MapSearcher(map.Size)
                    .SetAllowDiagonal(false)
                    .SetValidFunc((x,y) => !blockedTiles[x,y])
                    .GetClosestValidNeighbor(gridPos), worldPos, true);
            }

            return null;
        }
        
        public static bool CheckUnblockUnit(MapInstance map, MapEntity mapEntity, EntityFilterType blockedTilesFilter)
        {
            // The entity moves only when its centre had to be unblocked; the return value tells
            // whether it moved.
            var freePos = CheckAndUnblockPosition(map, mapEntity.CenterPosition, blockedTilesFilter);

            if (freePos != null)
            {
                mapEntity.SetPosition(freePos);
                return true;
            }

            return false;
        }
        
        public static int GetFreeBuildingsAmount(ConstructionType construction)
        {
            // Reports 0 when the systems or the global storage are not available.
            return SystemsManager.Instance?.globalStorageSystem?.GetFreeBuildingsAmount(construction) ?? 0;
        }

        public static void ReduceFreeBuilding(ConstructionType construction)
        {
            SystemsManager.Instance.globalStorageSystem.PopFreeBuilding(construction);
        }
        
        public static void AddFreeBuilding(ConstructionType construction, int amount)
        {
            SystemsManager.Instance.globalStorageSystem.AddFreeBuilding(construction, amount);
        }
        
        /// <summary>
        /// False when any link from the systems down to the spawn system is missing.
        /// </summary>
        public static bool IsRaidActiveOrUpcoming => SystemsManager.Instance?.MapManager?.CityMap?.EnemySpawnSystem?.HasActiveRaidOrWarning ?? false;
        
        public static void SetItemSlabHighlight(this GameObject itemSlab, bool needsHighlight)
        {
            // A highlight can only be found as the slab's first child named "Highlight-Item".
            Transform highlightObjGo = itemSlab.transform.GetChild(0);
            GameObject highlightObj = highlightObjGo.name == "Highlight-Item" ? highlightObjGo.gameObject : null;
            
            bool hasHighlightAlready = highlightObj != null;
            
            // Nothing changes when the slab is already in the requested state, so repeated calls
            // do not add duplicate highlights.
            if(needsHighlight == hasHighlightAlready)
                return;
            
            if (needsHighlight)
            {
                highlightObj = Utils.InstantiateChild(ResourceLoader<GameObject>.GetResource("Prefabs/UiWidgets", "ItemHighlightWidgetPrefab", false), itemSlab.transform);
                highlightObj.name = "Highlight-Item";

                var highlightTransform = highlightObj.transform as RectTransform;
                
                // As the first sibling, the highlight is drawn behind the slab's other children,
                // and its stretched anchors with zero offsets make it fill the slab.
                highlightTransform.SetAsFirstSibling();
                highlightTransform.anchorMin = Vector2.zero;
                highlightTransform.anchorMax = Vector2.one;
                highlightTransform.offsetMin = Vector2.zero;
                highlightTransform.offsetMax = Vector2.zero;
            }
            else
            {
                MonoBehaviour.Destroy(highlightObj);
            }
        }
    }
}
