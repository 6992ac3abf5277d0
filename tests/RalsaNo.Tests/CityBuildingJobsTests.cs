using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static RalsaNo.Tests.GameSceneRun;

namespace RalsaNo.Tests
{
    /// <summary>
    /// City-building jobs: placing a building, rails with access points and carts,
    /// buying city land, demolishing, moving, switching a building off and upgrading it. Each job
    /// runs on a new game, through the keys and mouse clicks the player would use where the game
    /// takes them from the map, and through the method a window button calls otherwise.
    /// </summary>
    public class CityBuildingJobsTests
    {
        private static ConstructionType Construction(string key) => TypesManager.Instance.GetByKey<ConstructionType>(key);

        private static ItemType Funds => TypesManager.Instance.GetByKey<ItemType>("funds");

        private static BuildingUpgradeType Upgrade(MapObject building) =>
            building.Type.TypeComponents.GetComponentOfType<MapObjTypeComponentUpgradable>().Upgrades.Single();

        private static MapObject WorkshopAt(MapInstance map, GridPosition tile) =>
            map.ObjectsManager.GetObjectsInTile(tile).FirstOrDefault(x => x.Type.Key == "workshop");

        /// <summary>
        /// The nearest place to the command center, at least one tile away from it (else touching
        /// it), where a 2x2 workshop may be built: the centre of the 2x2 block whose bottom-left
        /// tile is a city tile.
        /// </summary>
        private static WorldPosition FreeWorkshopSpot(SystemsManager systems)
        {
            var map = systems.MapManager.CityMap;
            var cc = CommandCenter(map).PositionCalculator;
            var workshop = Construction("workshop");
            return map.CityAreaManager.CityTiles
                .Select(tile => new { tile, gap = Mathf.Max(Mathf.Max(tile.x - cc.topRight.x, cc.botLeft.x - tile.x - 1), Mathf.Max(tile.y - cc.topRight.y, cc.botLeft.y - tile.y - 1)) - 1 })
                .Where(x => x.gap >= 0)
                .OrderBy(x => x.gap == 0).ThenBy(x => x.gap).ThenBy(x => x.tile.x).ThenBy(x => x.tile.y)
                .Select(x => new WorldPosition(x.tile.x + 1, x.tile.y + 1))
                .First(pos => systems.BuildManager.IsMatchBuildLimits(workshop, map, pos, 0, out _));
        }

        private static MapObject BuildWorkshop(SystemsManager systems)
        {
            var map = systems.MapManager.CityMap;
            var workshop = systems.BuildManager.BuildObject(Construction("workshop"), map, FreeWorkshopSpot(systems), 0, false);
            Assert.NotNull(workshop);
            return workshop;
        }

        [Fact]
        public void PlaceBuildingPaysItsCostsFromTheCityStores()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            var workshop = Construction("workshop");
            var spot = FreeWorkshopSpot(systems);
            int funds = GameUtils.GetSharedItemCount(Funds);

            ChooseFromBuildMenu(workshop);
            // The category lists every building.
            Assert.Equal(new[] { "workshop", "importer", "smelter", "generator", "distributor", "warehouse", "lab", "turret", "win-shield" }.Select(x => Construction(x).Icon),
                BuildMenu("buildOptionsButtons").AllButtons.Select(x => x.Key.sprite));
            Assert.IsType<BuildInputMode>(systems.ActiveInputMode);
            RunFrames(3);
            var costs = systems.Hud.transform.Find("bottomLeftScript/constructionHud/buildInfo/costsList");
            Assert.Equal(workshop.Costs.TypesCount, costs.GetComponentsInChildren<IconTextSlabBase>().Length);
            ClickMap(spot);

            var built = WorkshopAt(map, spot.ToGridPosition());
            Assert.NotNull(built);
            Assert.Equal(funds - workshop.Costs.GetItemCount(Funds), GameUtils.GetSharedItemCount(Funds));
            // Build mode stays on for the next building.
            Assert.IsType<BuildInputMode>(systems.ActiveInputMode);

            // The same spot is taken now, and nothing is built or paid for a second time.
            ClickMap(spot);
            Assert.Single(map.ObjectsManager.GetObjectsOfType(workshop.ConstructedObject));
            Assert.Equal(funds - workshop.Costs.GetItemCount(Funds), GameUtils.GetSharedItemCount(Funds));
        }

        [Fact]
        public void BuildingIsRefusedWithoutCostsOrOutsideTheCity()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            var workshop = Construction("workshop");

            // Outside the city.
            var outside = Enumerable.Range(0, map.Size.x).Select(x => new WorldPosition(x + 1, 1))
                .First(pos => !map.CityAreaManager.IsCityTile(pos.ToGridPosition()));
            Assert.False(systems.BuildManager.IsMatchBuildLimits(workshop, map, outside, 0, out var reason));
            Assert.Equal(TextUtils.GetText("messages.build.cantbuild.incity"), reason);
            Assert.Null(systems.BuildManager.BuildObject(workshop, map, outside, 0, false));

            // Without the funds, on a free spot in the city.
            var spot = FreeWorkshopSpot(systems);
            GameUtils.RemoveSharedCosts(Funds, GameUtils.GetSharedItemCount(Funds));
            Assert.Null(systems.BuildManager.BuildObject(workshop, map, spot, 0, false));
            Assert.Null(WorkshopAt(map, spot.ToGridPosition()));
        }

        [Fact]
        public void RailsJoinBuildingsAndCartsCanBePicked()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            var io = map.TransportSystem.InputOutputManager;
            var workshop = BuildWorkshop(systems);
            var cc = CommandCenter(map);
            var start = cc.PositionCalculator.GetClosestPosition(workshop.PositionCalculator.botLeft);
            var end = workshop.PositionCalculator.GetClosestPosition(start);

            // Y opens the rails; a drag from the command center to the workshop lays them.
            PressKeys(KeyCode.Y);
            Assert.IsType<RoadBuildInputMode>(systems.ActiveInputMode);
            DragMap(start.ToWorldCenter(), end.ToWorldCenter());

            bool firstX = true;
            var rails = RoadBuilder.GetRailPositionsToBuild(start, end, ref firstX)
                .Where(x => !cc.Positions.Contains(x) && !workshop.Positions.Contains(x)).ToList();
            Assert.NotEmpty(rails);
            Assert.All(rails, tile => Assert.Contains(map.ObjectsManager.GetObjectsInTile(tile), x => x.Type.Key == ConfigConstants.ObjectRails));
            // The rail ends at the workshop, which takes what arrives there.
            var input = Assert.Single(io.GetObjSlots(workshop));
            Assert.False(input.IsOutput);
            Assert.Equal(rails.Last(), input.position);

            // The rail starts at the command center, whose output window opens: frames later a
            // click on funds makes its access point send funds.
            RunFrames(3);
            Click(ItemSlab(Shown<ItemListWindowScript>(), Funds));
            Assert.Equal(Funds, io.GetObjSlots(cc).Single(x => x.IsOutput).ItemType);
            for (int i = 0; i < 600 && !map.TransportSystem.Carts.Any(); i++)
            {
                Engine.Frame();
            }
            var cart = map.TransportSystem.Carts.First();
            int load = cart.Contents.GetItemCount(Funds);
            int playerFunds = PlayerCharacter.Instance.Inventory.GetItemCount(Funds);

            // P and a drag over the rails pick the carts up; their load goes to the player.
            PressKeys(KeyCode.P);
            DragMap(new GridPosition(rails.Min(x => x.x) - 1, rails.Min(x => x.y) - 1).ToWorldCenter(), new GridPosition(rails.Max(x => x.x) + 1, rails.Max(x => x.y) + 1).ToWorldCenter());
            Assert.True(load > 0);
            Assert.DoesNotContain(cart, map.TransportSystem.Carts);
            Assert.True(PlayerCharacter.Instance.Inventory.GetItemCount(Funds) >= playerFunds + load);

            // Removing the access points at the rail's end leaves the workshop unjoined.
            io.RemoveSlotsAtGrid(rails.Last());
            Assert.Empty(io.GetObjSlots(workshop));
        }

        [Fact]
        public void ExpandCityBuysTheClickedLand()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            int cityTiles = map.CityAreaManager.CityTiles.Count();
            int funds = GameUtils.GetSharedItemCount(Funds);
            var quads = map.QuadManager.GetPossibleExpansionQuads();
            var costs = map.QuadManager.GetExpansionCosts(quads.First());

            systems.BuildManager.ActivateBuildMode(Construction("expandcity"));
            Assert.IsType<ExpandCityInputMode>(systems.ActiveInputMode);
            // One buy button per quad next to the city.
            var buttons = Engine.SceneGameObjects.Where(go => go.GetComponent<CostsContainer>() != null).Select(go => go.GetComponent<HudButtonScript>()).ToList();
            Assert.NotEmpty(buttons);
            Assert.True(buttons.Count <= quads.Count);

            var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ((IPointerClickHandler)buttons.First().GetComponentInChildren<Button>()).OnPointerClick(click);

            var bought = Assert.Single(quads, q => map.QuadManager.IsOwnedQuad(q.x, q.y));
            Assert.True(map.CityAreaManager.CityTiles.Count() > cityTiles);
            Assert.Equal(funds - costs.GetItemCount(Funds), GameUtils.GetSharedItemCount(Funds));
            // The next quad costs more.
            Assert.True(map.QuadManager.GetExpansionCosts(quads.First(q => q != bought)).GetItemCount(Funds) > costs.GetItemCount(Funds));
        }

        [Fact]
        public void DemolishRemovesTheBuildingAndRefundsHalfItsCosts()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            var cc = CommandCenter(map);
            // Two rail tiles, dragged over free city land, and a warehouse.
            var rails = Construction("roadtile");
            var start = map.CityAreaManager.CityTiles.First(tile => new[] { tile, tile + new GridPosition(1, 0) }
                .All(x => systems.BuildManager.IsMatchBuildLimits(rails, map, x.ToWorldCenter(), 0, out _)));
            PressKeys(KeyCode.Y);
            DragMap(start.ToWorldCenter(), (start + new GridPosition(1, 0)).ToWorldCenter());
            var warehouse = BuildFromMenu("warehouse", cc.PositionCalculator.botLeft);
            var rail = map.ObjectsManager.MapObjects.First(x => x.Type.Key == ConfigConstants.ObjectRails);
            int playerFunds = PlayerCharacter.Instance.Inventory.GetItemCount(Funds);

            // Delete, then a click on a rail tile and one on the warehouse: each goes, for half its costs.
            PressKeys(KeyCode.Delete);
            Assert.IsType<BulldozeInputMode>(systems.ActiveInputMode);
            ClickMap(rail.CenterPosition);
            ClickMap(warehouse.CenterPosition);

            Assert.DoesNotContain(rail, map.ObjectsManager.MapObjects);
            Assert.DoesNotContain(warehouse, map.ObjectsManager.MapObjects);
            Assert.Equal(playerFunds + rails.Costs.GetItemCount(Funds) / 2 + Construction("warehouse").Costs.GetItemCount(Funds) / 2,
                PlayerCharacter.Instance.Inventory.GetItemCount(Funds));

            // The command center can't be demolished.
            ClickMap(cc.CenterPosition);
            Assert.Contains(cc, map.ObjectsManager.MapObjects);
        }

        [Fact]
        public void MoveBuildingToAnotherPlace()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            var workshop = BuildWorkshop(systems);
            var oldTiles = workshop.Positions.ToList();
            var target = FreeWorkshopSpot(systems);
            int funds = GameUtils.GetSharedItemCount(Funds);

            // M, then a click on the building and one on its new place.
            PressKeys(KeyCode.M);
            ClickMap(workshop.CenterPosition);
            Assert.IsType<MoveInputMode>(systems.ActiveInputMode);
            ClickMap(target);

            var moved = WorkshopAt(map, target.ToGridPosition());
            Assert.NotNull(moved);
            Assert.Single(map.ObjectsManager.GetObjectsOfType(workshop.Type));
            Assert.All(oldTiles.Except(moved.Positions), tile => Assert.Null(WorkshopAt(map, tile)));
            Assert.Equal(funds, GameUtils.GetSharedItemCount(Funds));
        }

        [Fact]
        public void SwitchBuildingOffAndOn()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            var workshop = BuildWorkshop(systems);
            Engine.Frame();
            Assert.True(map.DisableSystem.IsObjectEnabled(workshop));

            // O, then a click on the building switches it off; a second click on again.
            PressKeys(KeyCode.O);
            ClickMap(workshop.CenterPosition);
            Assert.False(map.DisableSystem.IsObjectEnabled(workshop));

            ClickMap(workshop.CenterPosition);
            Assert.True(map.DisableSystem.IsObjectEnabled(workshop));
        }

        [Fact]
        public void UpgradeBuildingPaysAndAppliesItsModifiers()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            var workshop = BuildWorkshop(systems);
            var upgrade = Upgrade(workshop);
            int funds = GameUtils.GetSharedItemCount(Funds);
            float health = StatModifiersManager.Instance.ApplyModifiers(0f, workshop, StatTextConstants.StatMaxHealth);

            // Strategic view (Space) shows the building's badge; its upgrade button buys the upgrade.
            PressKeys(KeyCode.Space);
            var badge = GameUtils.GetMapEntityGameobj(workshop).GetComponentsInChildren<StrategicModeSlabScript>().Single();
            Click((Button)typeof(StrategicModeSlabScript).GetField("upgradeButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(badge));

            Assert.True(map.UpgradesManager.IsUpgradeOwned(upgrade, workshop));
            Assert.Equal(funds - upgrade.Costs.GetItemCount(Funds), GameUtils.GetSharedItemCount(Funds));
            Assert.Equal(health + 50f, StatModifiersManager.Instance.ApplyModifiers(0f, workshop, StatTextConstants.StatMaxHealth));
            Assert.Equal(1, systems.GameState.gameStats.buildingsUpgraded);
        }

        [Fact]
        public void UpgradeFromTheBuildingPanelIsRefusedWithoutCostsThenPaid()
        {
            var systems = StartGame();
            var map = systems.MapManager.CityMap;
            var smelter = BuildFromMenu("smelter", CommandCenter(map).PositionCalculator.botLeft);
            var upgrade = Upgrade(smelter);
            int funds = GameUtils.GetSharedItemCount(Funds);

            // E beside the smelter opens its panel, which offers the upgrade.
            OpenPanelBeside(smelter);
            var upgradeButton = (Button)typeof(SelectedObjectPanelScript).GetField("upgradeButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SelectedObjectPanelScript.Instance);
            Assert.True(upgradeButton.gameObject.activeInHierarchy);

            // The command center's panel, opened next, has no upgrade to offer: no button shows,
            // and a click on it buys nothing.
            var commandCenter = CommandCenter(map);
            OpenPanelBeside(commandCenter);
            Assert.False(upgradeButton.gameObject.activeInHierarchy);
            Click(upgradeButton);
            Assert.Equal(funds, GameUtils.GetSharedItemCount(Funds));
            Assert.False(map.UpgradesManager.IsUpgradeOwned(upgrade, commandCenter));
            OpenPanelBeside(smelter);

            // Without the funds a click buys nothing.
            GameUtils.RemoveSharedCosts(Funds, funds);
            Click(upgradeButton);
            Assert.False(map.UpgradesManager.IsUpgradeOwned(upgrade, smelter));

            // With them it pays, applies the upgrade and hides the button.
            PlayerCharacter.Instance.Inventory.AddItem(Funds, funds);
            Click(upgradeButton);
            Assert.True(map.UpgradesManager.IsUpgradeOwned(upgrade, smelter));
            Assert.Equal(funds - upgrade.Costs.GetItemCount(Funds), GameUtils.GetSharedItemCount(Funds));
            Assert.False(upgradeButton.gameObject.activeSelf);
        }
    }
}
