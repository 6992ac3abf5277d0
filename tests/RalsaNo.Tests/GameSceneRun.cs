using System.Linq;
using Infrastructure;
using RalsaNo.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

// The game keeps its systems in singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalsaNo.Tests
{
    /// <summary>
    /// Starts a scene through the host's own scene builders, as `dotnet run --project host` does,
    /// and plays a player's input into it.
    /// </summary>
    public static class GameSceneRun
    {
        /// <summary>
        /// Loads GameScene on a fresh stand-in runtime and runs frames until the new game's systems
        /// are initialized; returns the game's SystemsManager.
        /// </summary>
        public static SystemsManager StartGameScene()
        {
            Load("GameScene");
            for (int i = 0; i < 30 && SystemsManager.Instance?.MapManager?.CityMap == null; i++)
            {
                Engine.Frame();
            }
            Assert.NotNull(SystemsManager.Instance.MapManager.CityMap);
            return SystemsManager.Instance;
        }

        /// <summary>
        /// Starts a new game and lets the camera come to rest over the city, so that a screen
        /// point found for a map position still shows it when the click is handled.
        /// </summary>
        public static SystemsManager StartGame()
        {
            var systems = StartGameScene();
            WaitForCameraToRest();
            return systems;
        }

        public static void Load(string scene)
        {
            Engine.Reset();
            // Static state as a new player process has it (a menu start sets the first two; the title
            // screen leaves an input manager behind).
            GameSceneStartScript.launchedFromMenu = false;
            NewGameWindowScript.CurrentNewGameData = null;
            InputManager.ClearInstance();
            Scenes.Register();
            Engine.RunInitializeOnLoadMethods(typeof(SystemsManager).Assembly);
            Engine.LoadScene(scene);
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
            }
        }

        /// <summary>Holds the keys down for one frame, then lets them go for the next.</summary>
        public static void PressKeys(params KeyCode[] keys)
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

        /// <summary>Presses the mouse at one map position, moves it to another and lets go.</summary>
        public static void DragMap(WorldPosition from, WorldPosition to)
        {
            PointAt(from);
            Engine.Frame();
            PointAt(from);
            Input.SetMouseButton(0, true);
            Engine.Frame();
            PointAt(to);
            Engine.Frame();
            PointAt(to);
            Input.SetMouseButton(0, false);
            Engine.Frame();
        }

        /// <summary>
        /// Walks the mech with the movement keys until it stands at the position, lets go of them
        /// and lets it come to a stop.
        /// </summary>
        public static void WalkTo(WorldPosition target)
        {
            var player = PlayerCharacter.Instance;
            for (int i = 0; i < 3600; i++)
            {
                var delta = target - player.Position;
                if (Mathf.Abs(delta.x) < 0.1f && Mathf.Abs(delta.y) < 0.1f)
                {
                    break;
                }
                Input.SetKey(KeyCode.D, delta.x >= 0.1f);
                Input.SetKey(KeyCode.A, delta.x <= -0.1f);
                Input.SetKey(KeyCode.W, delta.y >= 0.1f);
                Input.SetKey(KeyCode.S, delta.y <= -0.1f);
                Engine.Frame();
            }
            Input.ReleaseAll();
            RunFrames(10);
            Assert.True(MapUtils.GetDistanceSquared(player.Position, target) < 0.25f);
        }

        public static MapObject CommandCenter(MapInstance map) =>
            map.ObjectsManager.GetObjectsOfType(TypesManager.Instance.GetByKey<MapObjectType>(ConfigConstants.ObjectCommandCenter)).First();

        /// <summary>
        /// Walks the mech up beside the map object, half a tile from its edge on its side (within
        /// the map) farthest from the command center; returns the way out from the object on that side.
        /// </summary>
        public static WorldPosition WalkBeside(MapObject mapObject)
        {
            var map = SystemsManager.Instance.MapManager.CityMap;
            var commandCenter = CommandCenter(map);
            float reach = mapObject.Type.Size.x / 2f + 0.5f;
            var side = new[] { new WorldPosition(1f, 0f), new WorldPosition(-1f, 0f), new WorldPosition(0f, 1f), new WorldPosition(0f, -1f) }
                .Where(x => map.IsInBounds((mapObject.CenterPosition + x * reach).ToGridPosition()))
                .OrderByDescending(x => MapUtils.GetDistanceSquared(mapObject.CenterPosition + x, commandCenter.CenterPosition)).First();
            WalkTo(mapObject.CenterPosition + side * reach);
            return side;
        }

        /// <summary>
        /// Walks the mech up beside the building and presses E, which opens the building's panel;
        /// returns the way out from the building on the mech's side.
        /// </summary>
        public static WorldPosition OpenPanelBeside(MapObject building)
        {
            var side = WalkBeside(building);
            PressKeys(KeyCode.E);
            var panel = SelectedObjectPanelScript.Instance;
            for (int i = 0; i < 120 && !panel.IsOpen; i++)
            {
                Engine.Frame();
            }
            RunFrames(3);
            Assert.Same(building, panel.SelectedObject);
            return side;
        }

        /// <summary>The script T of the one active scene object holding one (an open window's).</summary>
        public static T Shown<T>() where T : Component =>
            Engine.SceneGameObjects.Select(x => x.GetComponent<T>()).Single(x => x != null && x.gameObject.activeInHierarchy);

        /// <summary>The slab of an item's entry in the lists under the window, checked to be shown in its list.</summary>
        public static IconTextSlabBase ItemSlab(Component window, ItemType item)
        {
            var list = window.GetComponentsInChildren<IconTextAutoListScript>().Single(x => x.GetAllSlabs() != null && x.AllItems.Any(entry => entry.Key == item.Key));
            var slab = list.GetSlab(list.AllItems.Single(x => x.Key == item.Key));
            Assert.Contains(slab, list.GetComponentsInChildren<IconTextSlabBase>());
            return slab;
        }

        /// <summary>A left click on the UI element, as the event system sends it.</summary>
        public static void Click(Component target)
        {
            var click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
            ((IPointerClickHandler)target).OnPointerClick(click);
        }

        /// <summary>
        /// Runs frames until the camera comes to rest, so that a screen point found for a map
        /// position still shows it when a click there is handled.
        /// </summary>
        public static void WaitForCameraToRest()
        {
            var camera = Camera.main.transform;
            var last = camera.position + Vector3.one;
            for (int i = 0; i < 600 && (camera.position - last).sqrMagnitude > 1e-8f; i++)
            {
                last = camera.position;
                Engine.Frame();
            }
        }

        /// <summary>Moves the mouse over a map position.</summary>
        public static void PointAt(WorldPosition pos)
        {
            Input.SetMousePosition(Camera.main.WorldToScreenPoint(pos.ToVector3()));
        }

        /// <summary>Moves the mouse over a map position and clicks there.</summary>
        public static void ClickMap(WorldPosition pos, int button = 0)
        {
            PointAt(pos);
            Engine.Frame();
            PointAt(pos);
            Input.SetMouseButton(button, true);
            Engine.Frame();
            Input.SetMouseButton(button, false);
            Engine.Frame();
        }

        /// <summary>
        /// Chooses a construction as the player does: B opens the build menu, then a click on the
        /// construction's category and one on its button.
        /// </summary>
        public static void ChooseFromBuildMenu(ConstructionType construction)
        {
            PressKeys(KeyCode.B);
            ClickMenuButton(BuildMenu("buildCategoriesButtons"), construction.Category.Icon);
            ClickMenuButton(BuildMenu("buildOptionsButtons"), construction.Icon);
        }

        /// <summary>The build menu's row of category buttons or of construction buttons.</summary>
        public static ButtonsPanelScript BuildMenu(string row)
        {
            return SystemsManager.Instance.Hud.transform.Find("bottomLeftScript/constructionHud/" + row).GetComponent<ButtonsPanelScript>();
        }

        /// <summary>
        /// Chooses the construction in the build menu, clicks the place nearest to the tile where it
        /// may be built to build it there, and right clicks to leave build mode. Returns the building.
        /// </summary>
        public static MapObject BuildFromMenu(string constructionKey, GridPosition near)
        {
            var construction = TypesManager.Instance.GetByKey<ConstructionType>(constructionKey);
            var map = SystemsManager.Instance.MapManager.CityMap;
            var size = construction.ConstructedObject.Size;
            WaitForCameraToRest();
            var position = Enumerable.Range(-8, 17).SelectMany(x => Enumerable.Range(-8, 17).Select(y => near + new GridPosition(x, y))).Where(map.IsInBounds)
                .Select(tile => new WorldPosition(tile.x + size.x / 2f, tile.y + size.y / 2f))
                .Where(pos => SystemsManager.Instance.BuildManager.IsMatchBuildLimits(construction, map, pos, 0, out _))
                .OrderBy(pos => MapUtils.GetDistanceSquared(pos, near.ToWorldCenter())).First();
            ChooseFromBuildMenu(construction);
            ClickMap(position);
            ClickMap(position, 1);
            var built = map.ObjectsManager.GetObjectsInTile(position.ToGridPosition()).FirstOrDefault(x => x.Type == construction.ConstructedObject);
            Assert.NotNull(built);
            return built;
        }

        /// <summary>Clicks the button of the menu row that shows the icon.</summary>
        private static void ClickMenuButton(ButtonsPanelScript row, Sprite icon)
        {
            var button = row.AllButtons.Select(x => x.Value).Single(x => x.Data.sprite == icon);
            Click(button.GetComponentInChildren<Button>());
        }
    }
}
