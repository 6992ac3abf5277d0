using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static RalsaNo.Tests.GameSceneRun;

namespace RalsaNo.Tests
{
    /// <summary>
    /// The economy jobs on a new game started as the program starts it:
    /// buildings are built from the build menu, then the game runs frames and its own systems
    /// do the work.
    /// </summary>
    public class EconomyJobsTests
    {
        private static ItemType Item(string key) => TypesManager.Instance.GetByKey<ItemType>(key);

        /// <summary>
        /// Runs the game for the given game seconds, a tenth of a second per frame.
        /// </summary>
        private static void RunSeconds(float seconds)
        {
            float step = Engine.FrameStep;
            Engine.FrameStep = 0.1f;
            try
            {
                for (float t = 0; t < seconds; t += 0.1f)
                {
                    Engine.Frame();
                }
            }
            finally
            {
                Engine.FrameStep = step;
            }
        }

        /// <summary>The bottom-left tile of the command center, which new buildings are built near.</summary>
        private static GridPosition CityCenter(SystemsManager systems) =>
            systems.MapManager.CityMap.ObjectsManager.GetAllComponentsOfType<MapObjectComponentStorage>().First().MapObject.BotLeft;

        /// <summary>
        /// A powered, staffed smelter built from the build menu, with a generator, the power start
        /// point, built beside it.
        /// </summary>
        private static MapObjectComponentProduction BuildSmelter(SystemsManager systems)
        {
            var smelter = BuildFromMenu("smelter", CityCenter(systems));
            BuildFromMenu("generator", smelter.BotLeft);
            return smelter.GetComponentOfType<MapObjectComponentProduction>();
        }

        [Fact]
        public void ProductionTurnsInputsIntoOutputsAndRecipeChangeRefunds()
        {
            var systems = GameSceneRun.StartGameScene();
            var smelter = BuildSmelter(systems);
            var plate = Item("plate");
            var ore = Item("ore");
            Assert.Equal("plate", smelter.CurrentProduction.Key);
            smelter.TryRecieveItem(ore, 10);

            RunSeconds(4f);

            int plates = smelter.OutputInventory.GetItemCount(plate);
            Assert.True(plates >= 2, $"plates: {plates}");
            Assert.True(smelter.InputInventory.GetItemCount(ore) < 10);

            // Choosing another recipe hands both inventories to the player.
            int playerPlates = GameUtils.GetPlayerItemAmount(plate);
            var wire = TypesManager.Instance.GetByKey<ProductionType>("wire");
            systems.MapManager.CityMap.ProductionSystem.SetNewProduction(smelter, wire);

            Assert.Equal(wire, smelter.CurrentProduction);
            Assert.True(smelter.OutputInventory.IsEmpty);
            Assert.Equal(playerPlates + plates, GameUtils.GetPlayerItemAmount(plate));
        }

        [Fact]
        public void ProductionWithoutInputsMakesNothing()
        {
            var systems = GameSceneRun.StartGameScene();
            var smelter = BuildSmelter(systems);

            RunSeconds(4f);

            Assert.True(smelter.OutputInventory.IsEmpty);
            Assert.False(smelter.IsProducing);
        }

        [Fact]
        public void HarvesterMinesDepositAndTransportersHaulToImporter()
        {
            var systems = GameSceneRun.StartGame();
            var map = systems.MapManager.CityMap;
            var ore = Item("ore");
            // An importer built from the build menu in the city; then, with the mech walked up to a
            // deposit map generation placed and the enemies guarding it destroyed, a mine built
            // beside it, within its 2 tiles' reach.
            BuildFromMenu("importer", CityCenter(systems));
            var deposits = map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentResource>().ToList();
            var deposit = deposits.First().MapObject;
            WalkBeside(deposit);
            foreach (var guard in map.UnitsManager.UnitPositionManager.GetUnitsInRange(deposit.CenterPosition, 10f, x => x.Type.IsEnemy))
            {
                guard.Attackable.TakeDamage(1000f, null);
            }
            var mine = BuildFromMenu("mine", deposit.BotLeft);
            Assert.True(mine.GetDistanceSquared(deposit) <= 4f);
            int remaining = deposits.Sum(x => x.Remaining);
            int before = map.SharedStorageManager.SharedStorage.GetItemCount(ore);

            // Long enough for a transporter to cross the map.
            RunSeconds(40f);

            Assert.True(deposits.Sum(x => x.Remaining) < remaining, $"deposits: {deposits.Sum(x => x.Remaining)} of {remaining}");
            Assert.True(map.SharedStorageManager.SharedStorage.GetItemCount(ore) > before);
        }

        [Fact]
        public void CartsAndDistributorsBringItemsToBuildingsThatWantThem()
        {
            var systems = GameSceneRun.StartGame();
            var map = systems.MapManager.CityMap;
            var ore = Item("ore");
            // A warehouse holding ore, built above a powered smelter, whose upkeep is an input too.
            var smelter = BuildSmelter(systems);
            var warehouse = BuildFromMenu("warehouse", smelter.MapObject.BotLeft + new GridPosition(0, 4));
            var stored = warehouse.GetComponentOfType<MapObjectComponentStorage>();
            stored.TryRecieveItem(ore, 30);
            var start = warehouse.GetClosestPosition(smelter.MapObject.BotLeft);
            var end = smelter.MapObject.GetClosestPosition(start);

            // Y and a drag from the warehouse to the smelter lay the rails; in the output window
            // that opens, frames later a click on ore makes the warehouse's access point send ore.
            PressKeys(KeyCode.Y);
            DragMap(start.ToWorldCenter(), end.ToWorldCenter());
            RunFrames(3);
            Click(ItemSlab(Shown<ItemListWindowScript>(), ore));
            Assert.Equal(ore, map.TransportSystem.InputOutputManager.GetObjSlots(warehouse).Single(x => x.IsOutput).ItemType);
            RunSeconds(60f);

            // The carts unload into the smelter's production, which makes plates of all the ore.
            Assert.Equal(0, stored.TotalInventory.GetItemCount(ore));
            Assert.Empty(map.TransportSystem.Carts);
            Assert.Equal(30, smelter.OutputInventory.GetItemCount(Item("plate")));

            // A distributor hands what arrives to the receivers in range that want it.
            var distributor = BuildFromMenu("distributor", smelter.MapObject.BotLeft).GetComponentOfType<MapObjectComponentItemDistributor>();
            RunSeconds(0.2f);
            int wanted = distributor.InputDemand.GetItemCount(ore);
            Assert.True(wanted > 0);

            // What a cart does on reaching the distributor's access point.
            distributor.InputItemsArrived(ore, 3);

            Assert.Equal(3, smelter.InputInventory.GetItemCount(ore));
        }

        [Fact]
        public void ItemsMoveBetweenPlayerAndStorageBuilding()
        {
            var systems = GameSceneRun.StartGameScene();
            var plate = Item("plate");
            var warehouse = BuildFromMenu("warehouse", CityCenter(systems));
            var storage = warehouse.GetComponentOfType<MapObjectComponentStorage>();
            var player = PlayerCharacter.Instance;
            storage.TryRecieveItem(plate, 5);
            int usable = GameUtils.SharedInventory.GetItemCount(plate);

            // E beside the warehouse opens its panel, with its storage widget, and the player's inventory.
            var side = OpenPanelBeside(warehouse);
            var panel = SelectedObjectPanelScript.Instance;
            var storageWidget = panel.GetComponentInChildren<UiWidgetStorageScript>();

            // A click on the plates in the warehouse's storage widget takes one into the player's inventory.
            Click(ItemSlab(storageWidget, plate));
            RunFrames(3);
            Assert.Equal(4, storage.TotalInventory.GetItemCount(plate));
            Assert.Equal(1, player.Inventory.GetItemCount(plate));
            // Everything stays usable for building and crafting.
            Assert.Equal(usable, GameUtils.SharedInventory.GetItemCount(plate));

            // Walking away closes the panel.
            WalkTo(warehouse.CenterPosition + side * 8f);
            Assert.False(panel.IsOpen);

            // I lists the items the player holds.
            PressKeys(KeyCode.I);
            RunFrames(3);
            var inventory = Shown<HudStorageAreaScript>();
            Assert.Equal(player.Inventory.Count(), inventory.GetComponentsInChildren<IconTextSlabBase>().Length);
            ItemSlab(inventory, plate);

            // T lists the items usable for building, held in the city and by the player.
            PressKeys(KeyCode.I);
            PressKeys(KeyCode.T);
            RunFrames(3);
            var usableWindow = Assert.IsType<HudStorageAreaScript>(systems.PanelManager.CurrentOpenPanel);
            Assert.Equal(usable, ((IReadOnlyItemInstance)usableWindow.GetComponentInChildren<IconTextAutoListScript>().AllItems.Single(x => x.Key == plate.Key)).Amount);
            ItemSlab(usableWindow, plate);
        }

        [Fact]
        public void UpkeepWorkersAndPowerEnableBuildingsAndFeedTheBalance()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            var worker = Item("worker");
            var smelter = BuildFromMenu("smelter", CityCenter(systems));
            smelter.GetComponentOfType<MapObjectComponentProduction>().TryRecieveItem(Item("ore"), 10);

            // Staffed but without power it stays off.
            RunSeconds(2f);
            Assert.False(map.DisableSystem.IsObjectEnabled(smelter));
            Assert.Equal(2, systems.EconomyBalanceSystem.GetAssigned(worker));

            // A generator built beside it powers it.
            BuildFromMenu("generator", smelter.BotLeft);
            RunSeconds(2f);

            Assert.True(map.DisableSystem.IsObjectEnabled(smelter));
            Assert.True(map.PowerSystem.IsConnected(smelter));
            Assert.Equal(2, systems.EconomyBalanceSystem.GetAssigned(worker));
            Assert.True(systems.EconomyBalanceSystem.GetBalance(Item("plate")) > 0);
        }

        [Fact]
        public void BuildingWithoutEnoughWorkersIsDisabled()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            var worker = Item("worker");
            systems.GlobalStorageSystem.RemoveItem(worker, systems.GlobalStorageSystem.GlobalInventory.GetItemCount(worker) - 1);
            var smelter = BuildSmelter(systems);

            RunSeconds(1f);

            Assert.False(map.DisableSystem.IsObjectEnabled(smelter.MapObject));
        }

        [Fact]
        public void ResearchSpendsPointsFromTheLabAndUnlocksRecipe()
        {
            var systems = GameSceneRun.StartGameScene();
            var alloys = TypesManager.Instance.GetByKey<ResearchType>("alloys");
            var steel = TypesManager.Instance.GetByKey<ProductionType>("steel");
            var lab = BuildFromMenu("lab", CityCenter(systems)).GetComponentOfType<MapObjectComponentProduction>();
            lab.TryRecieveItem(Item("plate"), 10);
            Assert.False(steel.IsUnlocked);

            // R opens the research window; frames later a click on the one research entry queues it.
            PressKeys(KeyCode.R);
            RunFrames(3);
            var entry = Assert.Single(Shown<ResearchWindowScript>().GetComponentsInChildren<ResearchSlabScript>());
            // Its unlock, the steel recipe, shows.
            Assert.Single(entry.GetComponentInChildren<IconTextAutoListScript>().GetComponentsInChildren<IconTextSlabBase>());
            Click(entry);
            Assert.Same(alloys, systems.ResearchManager.CurrentResearch);
            PressKeys(KeyCode.R);
            RunSeconds(10f);

            Assert.True(systems.ResearchManager.IsResearchComplete(alloys));
            Assert.Null(systems.ResearchManager.CurrentResearch);
            Assert.True(steel.IsUnlocked);
        }

        [Fact]
        public void CraftingPaysFromStorageAndCostsRiseEachTime()
        {
            var systems = GameSceneRun.StartGameScene();
            var plate = Item("plate");
            var toolkit = TypesManager.Instance.GetByKey<CraftingType>("toolkit");
            var storage = BuildFromMenu("warehouse", CityCenter(systems)).GetComponentOfType<MapObjectComponentStorage>();
            storage.TryRecieveItem(plate, 7);

            Assert.True(systems.CraftingManager.PerformCraft(toolkit));
            Assert.Equal(1, GameUtils.GetPlayerItemAmount(Item("toolkit")));
            Assert.Equal(5, GameUtils.GetSharedItemCount(plate));

            // The second one costs twice as much; the third can't be paid.
            Assert.True(systems.CraftingManager.PerformCraft(toolkit));
            Assert.Equal(1, GameUtils.GetSharedItemCount(plate));
            Assert.False(systems.CraftingManager.PerformCraft(toolkit));
            Assert.Equal(2, GameUtils.GetPlayerItemAmount(Item("toolkit")));
        }

        [Fact]
        public void RuinsStoreOffersItsRecipesForChargesThenScrapsTheRest()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            var ruins = map.ObjectsManager.MapObjects.Single(x => x.Type.Key == "ruins");
            var store = ruins.GetComponentOfType<MapObjectComponentRuinStore>();
            var offered = store.GetSets().SelectMany(store.GetSetEntries).ToList();
            Assert.Contains(TypesManager.Instance.GetByKey<CraftingType>("salvaged-toolkit"), offered);
            Assert.Equal(2, store.GetCharges());
            BuildFromMenu("warehouse", CityCenter(systems)).GetComponentOfType<MapObjectComponentStorage>().TryRecieveItem(Item("plate"), 1);
            // E beside the ruins opens their panel.
            OpenPanelBeside(ruins);

            // Crafting from the store window takes a charge first.
            Assert.True(store.DecreaseCharge());
            Assert.True(systems.CraftingManager.PerformCraft(offered.First()));
            Assert.Equal(1, GameUtils.GetPlayerItemAmount(Item("toolkit")));

            // Scrapping turns every remaining charge into loot dropped at the mech, which picks it up.
            var player = PlayerCharacter.Instance;
            while (store.DecreaseCharge())
            {
                map.LootPickupSystem.AddLoot(store.LootSet.GenerateLoot(null), player.PlayerUnit.CenterPosition);
            }
            RunSeconds(3f);
            Assert.Equal(0, store.GetCharges());
            Assert.True(player.Inventory.GetItemCount(Item("plate")) > 0);
        }
    }
}
