using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Travel, guidance, view and debug jobs (JOBS.md 30-35, 39): launching the city, picking a
    /// destination and landing on the next map, missions and milestones, journal and Gamepedia,
    /// HUD warnings and messages, the camera, and the debug hotkeys.
    /// </summary>
    public class TravelAndGuidanceJobsTests
    {
        private static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
            }
        }

        private static void PressKeys(params KeyCode[] keys)
        {
            foreach (var key in keys)
            {
                Input.SetKey(key, true);
            }
            Engine.Frame();
            foreach (var key in keys)
            {
                Input.SetKey(key, false);
            }
            Engine.Frame();
        }

        /// <summary>Launches the city and runs frames until the destination window is open.</summary>
        private static DestinationSelectWindowScript LaunchAndWaitForDestinations(SystemsManager systems)
        {
            systems.MapManager.CityMap.TakeoffManager.StartLaunch();
            for (int i = 0; i < 1200 && !(systems.PanelManager.CurrentOpenPanel is DestinationSelectWindowScript); i++)
            {
                Engine.Frame();
            }
            return Assert.IsType<DestinationSelectWindowScript>(systems.PanelManager.CurrentOpenPanel);
        }

        [Fact]
        public void LaunchPaysFuelLiftsCityAndOpensDestinationSelect()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            var takeoff = map.TakeoffManager;
            Engine.Frame();
            var fuelBefore = TakeoffManager.GetFuelHave();
            Assert.True(takeoff.TakeoffCosts > 0 && takeoff.TotalWeight <= takeoff.CarryWeight);

            takeoff.StartLaunch();
            var blocker = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectEnemyBlocker);
            for (int i = 0; i < 1200 && map.ObjectsManager.GetObjectsOfType(blocker).IsEmpty(); i++)
            {
                Engine.Frame();
            }

            // In the air, fuel paid, city tiles closed to enemies.
            Assert.True(takeoff.IsInAir);
            Assert.Equal(fuelBefore - takeoff.TakeoffCosts, TakeoffManager.GetFuelHave());
            Assert.Equal(map.CityAreaManager.CityTiles.Count(), map.ObjectsManager.GetObjectsOfType(blocker).Count());

            // The flight display reports the finished takeoff: blockers go, the destinations open.
            for (int i = 0; i < 600 && !(systems.PanelManager.CurrentOpenPanel is DestinationSelectWindowScript); i++)
            {
                Engine.Frame();
            }
            Assert.IsType<DestinationSelectWindowScript>(systems.PanelManager.CurrentOpenPanel);
            Assert.Empty(map.ObjectsManager.GetObjectsOfType(blocker));
        }

        [Fact]
        public void LaunchRefusedWithoutEnoughFuel()
        {
            var systems = GameSceneRun.StartGameScene();
            var takeoff = systems.MapManager.CityMap.TakeoffManager;
            Engine.Frame();
            TakeoffManager.ConsumeFuel(TakeoffManager.GetFuelHave() - (takeoff.TakeoffCosts - 1));

            takeoff.StartLaunch();
            RunFrames(10);

            Assert.False(takeoff.IsTakeoffCountdownStarted);
            Assert.Equal(0f, takeoff.TakeoffProgress);
            Assert.Equal(takeoff.TakeoffCosts - 1, TakeoffManager.GetFuelHave());
        }

        [Fact]
        public void CancelledLaunchRefundsHalfTheFuel()
        {
            var systems = GameSceneRun.StartGameScene();
            var takeoff = systems.MapManager.CityMap.TakeoffManager;
            Engine.Frame();
            var fuelBefore = TakeoffManager.GetFuelHave();

            takeoff.StartLaunch();
            RunFrames(10);
            takeoff.CancelLaunch();

            Assert.False(takeoff.IsTakeoffCountdownStarted);
            Assert.Equal(0f, takeoff.TakeoffProgress);
            Assert.Equal(fuelBefore - takeoff.TakeoffCosts + takeoff.TakeoffCosts / 2, TakeoffManager.GetFuelHave());
        }

        [Fact]
        public void ChosenDestinationLandsCityOnNextMap()
        {
            var systems = GameSceneRun.StartGameScene();
            var mapNumber = systems.MapManager.MapNumber;
            var window = LaunchAndWaitForDestinations(systems);
            var destination = DestinationSelectWindowScript.GetRandomDestOptions()
                .First(x => x.mapDifficulty <= systems.MapManager.WorldDifficulty);

            // What a destination slab's click does for a destination no harder than the world.
            typeof(DestinationSelectWindowScript).GetMethod("LoadNewMap", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(window, new object[] { destination });
            for (int i = 0; i < 60 && (SystemsManager.Instance == systems || SystemsManager.Instance.MapManager?.CityMap == null); i++)
            {
                Engine.Frame();
            }

            var landed = SystemsManager.Instance;
            Assert.NotSame(systems, landed);
            Assert.Equal(mapNumber + 1, landed.MapManager.MapNumber);
            Assert.Equal(destination.biome.Key, landed.MapManager.CityMap.GenParams.biome.Key);
            var commandCenter = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
            Assert.Single(landed.MapManager.CityMap.ObjectsManager.GetObjectsOfType(commandCenter));
            Assert.False(landed.MapManager.CityMap.TakeoffManager.IsInAir);
        }
    }
}
