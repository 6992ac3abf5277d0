using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Global storage, carts and healing, run through the game's own systems on a new game
    /// started by NewGameStarter. They need the game's data set ("commandcenter", "citytile",
    /// "roadtile" and a production building with an output and an input) and the stand-in
    /// runtime that lets SystemsManager start outside Unity.
    /// </summary>
    public class SystemsTests
    {
        private static void Tick(SystemsManager systems, float seconds)
        {
            var map = systems.MapManager.CityMap;
            for (float t = 0; t < seconds; t += 0.1f)
            {
                map.Simulate(0.1f, 0.1f);
            }
        }

        [Fact]
        public void FreeBuildingIsBuiltWithoutItsCost()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            var construction = TypesManager.Instance.GetByKey<ConstructionType>(ConfigConstants.ObjectRails);
            var before = GameUtils.SharedInventory.MakeCopy();

            systems.GlobalStorageSystem.AddFreeBuilding(construction, 1);
            var built = systems.BuildManager.BuildObject(construction, map, map.CityAreaManager.CityTiles.First().ToWorldCenter(), 0, false);

            Assert.NotNull(built);
            Assert.Equal(0, systems.GlobalStorageSystem.GetFreeBuildingsAmount(construction));
            Assert.True(GameUtils.SharedInventory.HasInventory(before));
        }

        [Fact]
        public void CartCarriesItemsAlongRailToOtherBuilding()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            // A smelter that has made plates and a research lab wanting plates, on either side of
            // the command center's top row, with two tiles between them.
            var commandCenter = map.ObjectsManager.GetAllComponentsOfType<MapObjectComponentStorage>().First().MapObject;
            var producer = Place(map, "smelter", commandCenter.BotLeft + new GridPosition(-2, 2));
            var receiver = Place(map, "lab", commandCenter.BotLeft + new GridPosition(2, 2)).GetComponentOfType<IInputInventory>();
            var item = TypesManager.Instance.GetByKey<ItemType>("plate");
            producer.GetComponentOfType<MapObjectComponentProduction>().AddProducedItems(item, 3);
            var before = receiver.InputInventory.GetItemCount(item);

            // Rails from the tile next to the producer to the tile next to the receiver.
            var start = new GridPosition(producer.TopRight.x + 1, producer.BotLeft.y);
            var end = new GridPosition(receiver.MapObject.BotLeft.x - 1, receiver.MapObject.BotLeft.y);
            var rails = new System.Collections.Generic.List<GridPosition>();
            for (int x = start.x; x != end.x; x += end.x > start.x ? 1 : -1)
            {
                rails.Add(new GridPosition(x, start.y));
            }
            rails.Add(new GridPosition(end.x, start.y));
            new RoadBuilder(map, systems.BuildManager).BuildRails(rails, TypesManager.Instance.GetByKey<ConstructionType>(ConfigConstants.ObjectRails));
            map.TransportSystem.InputOutputManager.AddSlot(producer, rails.First(), item, true, 0);
            map.TransportSystem.InputOutputManager.AddSlot(receiver.MapObject, rails.Last());

            Tick(systems, 30f);

            Assert.True(receiver.InputInventory.GetItemCount(item) > before);
        }

        private static MapObject Place(MapInstance map, string key, GridPosition botLeft)
        {
            var type = TypesManager.Instance.GetByKey<MapObjectType>(key);
            return map.AddMapObject(type.CreateObjectState(new WorldPosition(botLeft.x + type.Size.x / 2f, botLeft.y + type.Size.y / 2f), 0));
        }

        [Fact]
        public void HealthRestoresInsideCityNotOutside()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            // Turrets repair themselves over "cycles-to-heal"; one stands in the city, one outside.
            var turret = TypesManager.Instance.GetByKey<MapObjectType>("turret");
            var cityTile = map.CityAreaManager.CityTiles.First(x => map.ObjectsManager.GetObjectsInTile(x).All(o => o.Type.Key == "citytile"));
            var inside = map.AddMapObject(turret.CreateObjectState(cityTile.ToWorldCenter(), 0)).GetComponentOfType<MapEntityComponentHealth>();
            var outside = map.AddMapObject(turret.CreateObjectState(new GridPosition(2, 2).ToWorldCenter(), 0)).GetComponentOfType<MapEntityComponentHealth>();
            Assert.False(map.CityAreaManager.IsCityTile(new GridPosition(2, 2)));
            inside.SetHealthPercent(0.5f);
            outside.SetHealthPercent(0.5f);

            map.HealthRestoreSystem.Simulate(1f, 1f);

            Assert.True(inside.HealthPercent > 0.5f);
            Assert.Equal(0.5f, outside.HealthPercent);
        }
    }
}
