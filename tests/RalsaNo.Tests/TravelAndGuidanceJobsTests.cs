/*
 * Integration tests that start a fresh game scene with GameSceneRun.StartGameScene, drive it one
 * frame at a time with Engine.Frame or RunFrames, send input through the statically imported Click
 * and PressKeys helpers, and then assert on managers, panels and HUD parts. Long waits poll a
 * condition, and each poll loop has a frame cap so a stalled scene fails an assertion rather than
 * hanging. The landing test finishes on a new SystemsManager.Instance, so it reads the landed
 * state from that instance and not from the one it started with. HudPart and one minimap lookup
 * use reflection to read private fields by name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Infrastructure;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;
using static RalsaNo.Tests.GameSceneRun;

namespace RalsaNo.Tests
{
    /// <summary>
    /// Travel, guidance, view and debug jobs: launching the city, picking a
    /// destination and landing on the next map, missions and milestones, journal and Gamepedia,
    /// HUD warnings and messages, the camera, and the debug hotkeys.
    /// </summary>
    public class TravelAndGuidanceJobsTests
    {
        /// <summary>Launches the city and runs frames until the destination window is open.</summary>
        private static DestinationSelectWindowScript LaunchAndWaitForDestinations(SystemsManager systems)
        {
            // StartLaunch begins the takeoff; the loop stops as soon as the destination window is
            // the open panel, or after 1200 frames, and in that case the IsType check below fails.
            systems.MapManager.CityMap.TakeoffManager.StartLaunch();
            for (int i = 0; i < 1200 && !(systems.PanelManager.CurrentOpenPanel is DestinationSelectWindowScript); i++)
            {
                Engine.Frame();
            }
            // Assert.IsType checks the panel's type and returns it already cast, so callers get
            // the window without their own cast.
            return Assert.IsType<DestinationSelectWindowScript>(systems.PanelManager.CurrentOpenPanel);
        }

        [Fact]
        public void LaunchPaysFuelLiftsCityAndOpensDestinationSelect()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            var takeoff = map.TakeoffManager;
            Engine.Frame();
            // Fuel is read through the static TakeoffManager accessor before the click, so the
            // fuel paid can be compared after takeoff.
            var fuelBefore = TakeoffManager.GetFuelHave();
            // Precondition: the launch has a positive cost and the city is within its carry
            // weight, so this launch is expected to go ahead.
            Assert.True(takeoff.TakeoffCosts > 0 && takeoff.TotalWeight <= takeoff.CarryWeight);

            // The HUD launch panel's "Launch" button.
            Click(systems.Hud.transform.Find("launchUi/launchButton").GetComponent<TextButtonSlabScript>());
            Assert.True(takeoff.IsTakeoffCountdownStarted);
            var blocker = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectEnemyBlocker);
            // Blockers are created once the city is in the air, so the loop waits for the first
            // blocker to appear, with a cap of 1200 frames.
            for (int i = 0; i < 1200 && map.ObjectsManager.GetObjectsOfType(blocker).IsEmpty(); i++)
            {
                Engine.Frame();
            }

            // In the air, fuel paid, city tiles closed to enemies.
            Assert.True(takeoff.IsInAir);
            Assert.Equal(fuelBefore - takeoff.TakeoffCosts, TakeoffManager.GetFuelHave());
            // The count expects one blocker per city tile, e.g. a city of 20 tiles gives 20
            // blockers.
            Assert.Equal(map.CityAreaManager.CityTiles.Count(), map.ObjectsManager.GetObjectsOfType(blocker).Count());

            // The flight display reports the finished takeoff: blockers go, the destinations open.
            for (int i = 0; i < 600 && !(systems.PanelManager.CurrentOpenPanel is DestinationSelectWindowScript); i++)
            {
                Engine.Frame();
            }
            // The blocker check comes after the window opens because the finished takeoff removes
            // the blockers again.
            Assert.IsType<DestinationSelectWindowScript>(systems.PanelManager.CurrentOpenPanel);
            Assert.Empty(map.ObjectsManager.GetObjectsOfType(blocker));
        }

        [Fact]
        public void LaunchRefusedWithoutEnoughFuel()
        {
            var systems = GameSceneRun.StartGameScene();
            var takeoff = systems.MapManager.CityMap.TakeoffManager;
            Engine.Frame();
            // The amount consumed leaves exactly one unit less than the cost, e.g. 50 fuel with a
            // cost of 10 consumes 41 and leaves 9.
            TakeoffManager.ConsumeFuel(TakeoffManager.GetFuelHave() - (takeoff.TakeoffCosts - 1));

            takeoff.StartLaunch();
            // Ten frames give a launch enough time to start its countdown, so a countdown still
            // off afterwards shows the launch was refused.
            RunFrames(10);

            Assert.False(takeoff.IsTakeoffCountdownStarted);
            Assert.Equal(0f, takeoff.TakeoffProgress);
            // The fuel is unchanged, so a refused launch takes nothing.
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
            // The launch pays the full cost and the cancel gives half back, e.g. 100 fuel with a
            // cost of 20 gives 100 - 20 + 10 = 90.
            Assert.Equal(fuelBefore - takeoff.TakeoffCosts + takeoff.TakeoffCosts / 2, TakeoffManager.GetFuelHave());
        }

        [Fact]
        public void ChosenDestinationLandsCityOnNextMap()
        {
            var systems = GameSceneRun.StartGameScene();
            var mapNumber = systems.MapManager.MapNumber;
            var window = LaunchAndWaitForDestinations(systems);

            // A few frames later, the card of a destination no harder than the world is clicked.
            RunFrames(3);
            // The test uses the first list holding any destination at or below the world
            // difficulty, then the first such destination in that list.
            var list = window.GetComponentsInChildren<DestinationSelectionAutoListScript>()
                .First(x => x.AllItems.Any(destination => destination.mapDifficulty <= systems.MapManager.WorldDifficulty));
            var destination = list.AllItems.First(x => x.mapDifficulty <= systems.MapManager.WorldDifficulty);
            // The slab must be among the window's child slabs, so the click goes to a card that is
            // actually shown.
            Assert.Contains(list.GetSlab(destination), window.GetComponentsInChildren<DestinationSelectionSlabScript>());
            Click(list.GetSlab(destination));
            // Landing replaces SystemsManager.Instance. The loop waits until the instance differs
            // and its city map exists, and the ?. covers a MapManager that is still null while the
            // new scene loads.
            for (int i = 0; i < 60 && (SystemsManager.Instance == systems || SystemsManager.Instance.MapManager?.CityMap == null); i++)
            {
                Engine.Frame();
            }

            var landed = SystemsManager.Instance;
            Assert.NotSame(systems, landed);
            // Landing advances the map number by exactly one, and the new map takes its biome and
            // difficulty from the chosen destination.
            Assert.Equal(mapNumber + 1, landed.MapManager.MapNumber);
            Assert.Equal(destination.biome.Key, landed.MapManager.CityMap.GenParams.biome.Key);
            Assert.Equal(destination.mapDifficulty, landed.MapManager.CityMap.GenParams.mapDifficulty);
            var commandCenter = TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter);
            Assert.Single(landed.MapManager.CityMap.ObjectsManager.GetObjectsOfType(commandCenter));
            Assert.False(landed.MapManager.CityMap.TakeoffManager.IsInAir);
            // The "islands-travel" steps replace the old map's objects with new ones.
            var landedObjects = landed.MapManager.CityMap.ObjectsManager.MapObjects.ToList();
            Assert.Equal(2, landedObjects.Count(x => x.Type.Key == "ore-deposit"));
            Assert.Equal(2, landedObjects.Count(x => x.Type.Key == "scrap-pile"));
            Assert.Single(landedObjects, x => x.Type.Key == "ruins");
            Assert.Single(landedObjects, x => x.Type.Key == "enemy-nest");
            Assert.Contains(landedObjects, x => x.Type.Key == "rock");
            // The landing counts for the first-landing milestone.
            RunFrames(5);
            Assert.True(landed.PlayerMissionsSystem.IsMissionComplete("first-landing"));
        }

        [Fact]
        public void StartingMissionCompletesOnceLaunchStarts()
        {
            var systems = GameSceneRun.StartGameScene();
            var missions = systems.PlayerMissionsSystem;
            var firstLaunch = TypesManager.Instance.GetByKey<PlayerMissionType>("first-launch");
            RunFrames(5);
            // At the start the first-launch mission is active and the tutorial is not finished.
            Assert.Contains(firstLaunch, missions.ActiveMissions);
            Assert.False(systems.GameState.tutorialFinished);

            systems.MapManager.CityMap.TakeoffManager.StartLaunch();
            RunFrames(10);

            // Starting the launch is enough to finish the mission and the tutorial, and the city
            // does not need to reach the air.
            Assert.True(missions.IsMissionComplete(firstLaunch));
            Assert.DoesNotContain(firstLaunch, missions.ActiveMissions);
            Assert.True(systems.GameState.tutorialFinished);
        }

        [Fact]
        public void FindObjectiveCompletesNearAnObjectPlacedBeforeIt()
        {
            var systems = GameSceneRun.StartGameScene();
            // The mech lands by the command center, which the new map already holds.
            var config = new ConfigEntity("find-center", "playermissions.find.objectives.find-center");
            config.SetChild(ConfigConstants.PropertyMapObject, ConfigConstants.ObjectCommandCenter);
            var objective = new MissionObjectiveFindObject(config);
            // Two frames let the new map place its objects and the mech before the objective is
            // checked.
            RunFrames(2);

            Assert.True(objective.IsObjectiveComplete(0f, 0f));
        }

        [Fact]
        public void MilestoneRewardIsGivenWithoutPopup()
        {
            var systems = GameSceneRun.StartGameScene();
            var milestone = TypesManager.Instance.GetByKey<PlayerMissionType>("first-landing");
            RunFrames(5);
            Assert.Contains(milestone, systems.PlayerMissionsSystem.ActiveMissions);
            // Fuel is noted here so the milestone's fuel reward can be measured.
            var fuelBefore = TakeoffManager.GetFuelHave();

            // The objective counts landings by map number.
            systems.MapManager.IncreaseMapNumber();
            RunFrames(5);

            Assert.True(systems.PlayerMissionsSystem.IsMissionComplete(milestone));
            // Fuel rises by exactly the reward's fuel count, e.g. 200 with a reward of 50 becomes
            // 250.
            Assert.Equal(fuelBefore + milestone.Rewards.GetItemCount(TypesManager.Instance.GetByKey<ItemType>("fuel")), TakeoffManager.GetFuelHave());
            // The reward is paid with no tutorial window opening.
            Assert.False(systems.PanelManager.TutorialWindow.IsOpen);
        }

        [Fact]
        public void TutorialPopupPausesUntilClosedAndIsSkippedWhenTutorialsAreOff()
        {
            var systems = GameSceneRun.StartGameScene();
            var missions = systems.PlayerMissionsSystem;
            var popupMission = TypesManager.Instance.GetByKey<PlayerMissionType>("destination-select");

            // A popup mission opens the tutorial window and pauses time, and it stays incomplete
            // until the window is closed.
            missions.EnqueueMission(popupMission);
            RunFrames(5);
            Assert.True(systems.PanelManager.TutorialWindow.IsOpen);
            Assert.True(systems.TimeManager.IsPaused);
            Assert.False(missions.IsMissionComplete(popupMission));

            // The continue button's onClick is invoked directly, so closing the popup does not
            // depend on pointer input.
            systems.PanelManager.TutorialWindow.transform.Find("continueButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            RunFrames(5);
            Assert.False(systems.PanelManager.TutorialWindow.IsOpen);
            Assert.False(systems.TimeManager.IsPaused);
            Assert.True(missions.IsMissionComplete(popupMission));
            // The milestone tracker, refreshed after the completion, stays hidden while the
            // tutorial runs.
            RunFrames(90);
            Assert.False(HudPart<HudActiveMissionScript>(systems, "milestonesDisplay").gameObject.activeSelf);

            // With tutorials disabled, an enqueued mission is dropped: it is neither active nor
            // completed.
            systems.GameState.tutorialsDisabled = true;
            var skipped = TypesManager.Instance.GetByKey<PlayerMissionType>("reorganizing");
            missions.EnqueueMission(skipped);
            RunFrames(5);
            Assert.DoesNotContain(skipped, missions.ActiveMissions);
            Assert.False(missions.IsMissionComplete(skipped));
        }

        [Fact]
        public void JournalShowsMissionsAndGamepediaRemembersSeenEntries()
        {
            var systems = GameSceneRun.StartGameScene();
            RunFrames(5);
            var firstLaunch = TypesManager.Instance.GetByKey<PlayerMissionType>("first-launch");

            // The HUD mission tracker's click.
            systems.PlayerMissionsSystem.OpenMissionWindow(firstLaunch);
            // Opening the mission window opens the journal with that mission already selected.
            var journal = Assert.IsType<JournalWindowScript>(systems.PanelManager.CurrentOpenPanel);
            Assert.Same(firstLaunch, journal.SelectedMission);
            // J works as a toggle, so pressing it while the journal is open closes all panels.
            PressKeys(KeyCode.J);
            Assert.Null(systems.PanelManager.CurrentOpenPanel);

            // J, the milestones tab, and frames later a click on the milestone: its details list its rewards.
            PressKeys(KeyCode.J);
            journal = Assert.IsType<JournalWindowScript>(systems.PanelManager.CurrentOpenPanel);
            // Tab index 1 is the milestones tab.
            Click(journal.GetComponentsInChildren<TabButtonSlabScript>()[1]);
            RunFrames(3);
            var milestone = TypesManager.Instance.GetByKey<PlayerMissionType>("first-landing");
            var missionsList = journal.GetComponentInChildren<TextButtonAutoListScript>();
            Assert.Contains(missionsList.GetSlab(milestone), journal.GetComponentsInChildren<TextButtonSlabScript>());
            Click(missionsList.GetSlab(milestone));
            Assert.Same(milestone, journal.SelectedMission);
            RunFrames(3);
            var rewards = journal.GetComponentInChildren<TutorialWindowScript>().GetComponentInChildren<IconTextAutoListScript>();
            // The rewards list shows one slab per reward type, so its length equals TypesCount and
            // not the total item count.
            Assert.Equal(milestone.Rewards.TypesCount, rewards.GetComponentsInChildren<IconTextSlabScript>().Length);
            PressKeys(KeyCode.J);

            // Tab opens the Gamepedia, which starts on its unseen tab.
            PressKeys(KeyCode.Tab);
            var gamepedia = Assert.IsType<GamepediaWindowScript>(systems.PanelManager.CurrentOpenPanel);
            // The unseen tab, open first, lists the one entry shown as new; a click on it sees it.
            Click(Assert.Single(gamepedia.GetComponentsInChildren<GamepediaSlabScript>()));

            // Seen state is keyed by the type's full name and holds the Ids of the entries seen
            // for that type.
            var seen = systems.GameState.gamepediaSeenState.seenPerType[typeof(ConstructionType).FullName];
            // The single clicked entry, the workshop, is now the only seen construction.
            Assert.Equal(new[] { TypesManager.Instance.GetByKey<ConstructionType>("workshop").Id }, seen);
            // The unseen tab lists it no more.
            Click(gamepedia.GetComponentsInChildren<TabButtonSlabScript>()[0]);
            Engine.Frame();
            Assert.Empty(gamepedia.GetComponentsInChildren<GamepediaSlabScript>());
        }

        [Fact]
        public void TakeoffWaitsForMechWithGoToCitySplash()
        {
            var systems = GameSceneRun.StartGameScene();
            var map = systems.MapManager.CityMap;
            var takeoff = map.TakeoffManager;
            Engine.Frame();
            // Each city tile is shifted 12 rows, and the first shifted tile that falls outside the
            // city becomes the mech's position.
            var outside = map.CityAreaManager.CityTiles.Select(x => x + new GridPosition(0, 12)).First(x => !map.CityAreaManager.IsCityTile(x));
            PlayerCharacter.Instance.SetPosition(outside.ToWorldCenter());

            takeoff.StartLaunch();
            // The loop waits until the takeoff progress reaches 1, and the extra 60 frames show
            // that the city still does not lift off.
            for (int i = 0; i < 1200 && takeoff.TakeoffProgress < 1; i++)
            {
                Engine.Frame();
            }
            RunFrames(60);

            // With the mech outside the city, the takeoff waits and a splash message tells the
            // player to return.
            Assert.False(takeoff.IsInAir);
            Assert.NotEmpty(SplashMessageSystem.Instance.GetComponentsInChildren<SplashMessageScript>());

            // Once the mech is back at its start point, the waiting takeoff lifts off within ten
            // frames.
            PlayerCharacter.Instance.MoveBackToStartPoint();
            RunFrames(10);
            Assert.True(takeoff.IsInAir);
        }

        // The HUD counts the items config.hud.itemcount names, as the city's stock changes.
        [Fact]
        public void HudCountsTheCityItems()
        {
            var systems = GameSceneRun.StartGameScene();
            var funds = TypesManager.Instance.GetByKey<ItemType>("funds");
            Engine.Frame();
            var counters = systems.Hud.GetComponentsInChildren<ItemCountSlabScript>();
            // Two counters are expected, and the first one is read as funds, so the test depends
            // on the configured order.
            Assert.Equal(2, counters.Length);
            var fundsText = counters[0].transform.Find("displayText").GetComponent<TMPro.TextMeshProUGUI>();
            int total = systems.TotalInventory.TotalInventory.GetItemCount(funds);
            // The counter text is the count followed by one space, e.g. 120 shows as "120 ".
            Assert.Equal(total + " ", fundsText.text);

            // RemoveSharedCosts takes 10 funds from the city stock, and one frame refreshes the
            // counter.
            GameUtils.RemoveSharedCosts(funds, 10);
            Engine.Frame();
            Assert.Equal(total - 10 + " ", fundsText.text);
        }

        [Fact]
        public void ErrorMessagesAreCappedAndExpire()
        {
            var systems = GameSceneRun.StartGameScene();
            var max = GameConfig.Config.GetValue<int>("display.error-messages.max-messages");

            // The loop runs max + 1 times, one message over the cap, e.g. a cap of 5 sends 6
            // messages and leaves 5 slabs.
            for (int i = 0; i <= max; i++)
            {
                GameUtils.ShowErrorMessageWithSound("error " + i);
            }
            Engine.Frame();
            Assert.Equal(max, systems.GetComponentsInChildren<MessageSlabScript>().Length);

            // The frame count is ceil(display time / frame step) + 5, e.g. 3 s at a 1/60 s step
            // gives 180 + 5 = 185 frames.
            RunFrames(Mathf.CeilToInt(GameConfig.Config.GetValue<float>("display.error-messages.display-time") / Engine.FrameStep) + 5);
            Assert.Empty(systems.GetComponentsInChildren<MessageSlabScript>());
        }

        /// <summary>
        /// GetField looks up a private instance field by its exact name and returns null when no
        /// field matches, and the GetValue call then throws.
        /// </summary>
        private static T HudPart<T>(SystemsManager systems, string field) =>
            (T)typeof(HudScript).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(systems.Hud);

        // Space toggles strategic view; a left click on the minimap moves the camera there.
        [Fact]
        public void StrategicViewTogglesWithSpaceAndMinimapClickMovesCamera()
        {
            var systems = GameSceneRun.StartGameScene();
            var camera = systems.CameraScript;
            // An unpowered smelter, which can be upgraded, shows a warning marker.
            var smelter = BuildFromMenu("smelter", CommandCenter(systems.MapManager.CityMap).PositionCalculator.botLeft);
            RunFrames(60);
            var smelterScript = MapScript.DisplayedMapInstance.EntityScriptManager.GetMapEntityScript(smelter).MonoBehaviour;
            // Passing true to GetComponentInChildren also finds an inactive marker, so activeSelf
            // can report whether it is shown.
            bool MarkerShown() => smelterScript.GetComponentInChildren<MapObjectWarningAreaScript>(true).gameObject.activeSelf;
            Assert.True(MarkerShown());
            var zoom = camera.Zoom;
            var maxZoom = GameConfig.Config.GetValue<float>("display.camera.max-zoom");

            PressKeys(KeyCode.Space);
            RunFrames(60);
            Assert.True(camera.isStrategicView);
            // The precision argument compares the zoom to two decimal places.
            Assert.Equal(maxZoom, camera.Zoom, 2);
            // The level badges take the place of the warnings.
            Assert.False(MarkerShown());
            // Locked: zooming is ignored while in strategic view.
            camera.SetZoom(zoom);
            RunFrames(30);
            Assert.Equal(maxZoom, camera.Zoom, 2);

            PressKeys(KeyCode.Space);
            RunFrames(60);
            Assert.False(camera.isStrategicView);
            // Leaving strategic view restores the zoom that was in use before it, along with the
            // warning marker.
            Assert.Equal(zoom, camera.Zoom, 2);
            Assert.True(MarkerShown());

            // A quarter of the image right of its centre is three quarters across the map.
            var minimap = HudPart<MinimapPanelScript>(systems, "minimapScript");
            // The minimap image is a private field of MinimapPanelScript, so it is read by
            // reflection to get its RectTransform.
            var image = ((Component)typeof(MinimapPanelScript).GetField("minimapImage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(minimap)).GetComponent<RectTransform>();
            // The click lands a quarter of the image width right of the image's position, e.g. 50
            // px for an image 200 px wide.
            var point = (Vector2)image.position + new Vector2(image.rect.width / 4f, 0f);
            minimap.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = point });
            var mapSize = systems.MapManager.CityMap.Size.ToWorldTopRight();
            // The minimap's horizontal axis maps to world x and its vertical axis to world z, so a
            // click at mid-height gives half the map's depth.
            Assert.Equal(0.75f * mapSize.x, camera.GroundPosition.x, 2);
            Assert.Equal(0.5f * mapSize.y, camera.GroundPosition.z, 2);
        }

        [Fact]
        public void ScreenshotsAreNumberedInsideTheScreenshotsFolder()
        {
            GameSceneRun.StartGameScene();
            // The game writes into the working folder; here that is an empty temporary one.
            var workingFolder = Environment.CurrentDirectory;
            // CreateTempSubdirectory makes a new, uniquely named empty folder with the given
            // prefix.
            var folder = Directory.CreateTempSubdirectory("RalsaNo.Tests-").FullName;
            try
            {
                // The screenshots go into the current directory, so it is switched to the
                // temporary folder and restored in finally.
                Environment.CurrentDirectory = folder;
                PressKeys(KeyCode.LeftControl, KeyCode.F12);
                PressKeys(KeyCode.LeftControl, KeyCode.F12);

                // Two captures are numbered 1 and 2, and the names are sorted so the comparison
                // does not depend on file listing order.
                Assert.Equal(new[] { "Screenshot1.jpg", "Screenshot2.jpg" },
                    Directory.GetFiles(Path.Combine(folder, "Screenshots")).Select(Path.GetFileName).OrderBy(x => x));
                // The working folder holds only the Screenshots subfolder, so no screenshot is
                // written beside it.
                Assert.Equal(new[] { "Screenshots" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName));
            }
            finally
            {
                Environment.CurrentDirectory = workingFolder;
                // The recursive delete removes the Screenshots folder and its files together with
                // the temporary folder.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DebugHotkeysGiveItemsAndPlayScript()
        {
            var systems = GameSceneRun.StartGameScene();
            var fuelBefore = TakeoffManager.GetFuelHave();
            try
            {
                // Ctrl+BackQuote turns the debug tools on, and finally switches them off so the
                // setting does not stay on for later code that reads the same instance.
                PressKeys(KeyCode.LeftControl, KeyCode.BackQuote);
                Assert.True(DebugSettings.Instance.enableDebugTools);

                PressKeys(KeyCode.LeftShift, KeyCode.G);
                // Shift+G adds exactly 1000 fuel.
                Assert.Equal(fuelBefore + 1000, TakeoffManager.GetFuelHave());

                // F3 hides the UI and shows it again.
                PressKeys(KeyCode.F3);
                // The check uses activeInHierarchy, so the HUD counts as hidden whether it or a
                // parent was deactivated.
                Assert.False(systems.Hud.gameObject.activeInHierarchy);
                PressKeys(KeyCode.F3);
                Assert.True(systems.Hud.gameObject.activeInHierarchy);

                // F4 plays script-player.default: its camera step sets the zoom.
                PressKeys(KeyCode.F4);
                RunFrames(60);
                // Sixty frames let the script's camera step finish, after which the zoom equals
                // the configured overview zoom.
                Assert.Equal(GameConfig.Config.GetValue<float>("script-player.default.overview.zoom"), systems.CameraScript.Zoom, 2);
            }
            finally
            {
                DebugSettings.Instance.enableDebugTools = false;
            }
        }

    }
}
