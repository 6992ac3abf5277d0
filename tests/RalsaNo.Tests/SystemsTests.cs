using System.Linq;
using Infrastructure;
using RalsaNo;
using Xunit;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Global storage and healing, run through the game's own systems on a new game
    /// started by NewGameStarter. They need the game's data set ("commandcenter", "citytile"
    /// and "roadtile") and the stand-in runtime that lets SystemsManager start outside Unity.
    /// </summary>
    public class SystemsTests
    {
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
        public void MusicPlayedOnceReportsToItsOwnCallback()
        {
            GameSceneRun.StartGameScene();
            var music = AudioManager.Instance.MusicManager;
            bool? firstEnded = null, secondEnded = null;

            music.PlayOnce("first", ended => firstEnded = ended);
            music.PlayOnce("second", ended => secondEnded = ended);
            Assert.False(firstEnded);
            Assert.Null(secondEnded);

            // The blank clip has no length, so it has ended by the next frame.
            GameSceneRun.RunFrames(2);
            Assert.True(secondEnded);
        }

        [Fact]
        public void MirroredItemsFollowAmountsOfItemsHeldBeforeTheFirstSubscriber()
        {
            GameSceneRun.StartGameScene();
            var ore = TypesManager.Instance.GetByKey<ItemType>("ore");
            var store = new Inventory();
            store.AddItem(ore, 2);
            var mirror = new ItemContainerWithMonitoring(store, new[] { ore });

            mirror.onItemAdded += (key, item) => { };
            store.AddItem(ore, 3);

            Assert.Equal(5, mirror.Single().Amount);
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
