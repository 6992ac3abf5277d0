/*
 * Root component of the displayed game map. CreateMap makes an empty GameObject at the origin, and
 * Initialize must then be called with the map and systems manager. Initialize builds the terrains
 * and the display sub-managers as children, in an order where later managers take earlier ones as
 * inputs. It subscribes to terrain changes so the terrains get rebuilt, and OnDestroy removes that
 * subscription. Simulate passes each frame's time on to five of the managers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Infrastructure;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace RalsaNo
{
    public class MapScript : MonoBehaviour
    {
        /// <summary>
        /// A static slot for the map being shown. Nothing in this class assigns it.
        /// </summary>
        public static MapScript DisplayedMapInstance { get; set; }

        public UnitDisplayManager unitDisplay;
        MapInstance map;

        Transform terrainsParent, objectsParent, bulletsParent;
        public Transform BulletsParent { get { return bulletsParent; } }
        Transform minimapCam;

        AttackDisplayManager attackDisplayManager;
        SystemsManager systemsManager;

        PubsubManager pubsub;

        public MapEntityScriptManager EntityScriptManager { get; private set; }

        public MapEntityDisplayManager MapEntityDisplayManager { get; protected set; }
        public RoadDirectionsDisplayManager RoadDirectionsDisplay { get; private set; }
        public CityEdgesDisplayManager CityEdgesDisplayManager { get; private set; }
        public CityEdgesDistributionManager CityEdgesDistributionManager { get; private set; }
        public TeslaElectricityDisplayManager TeslaDisplay { get; private set; }
        /// <summary>
        /// Forwards to MapEntityDisplayManager, so reading it before Initialize has created that
        /// manager throws.
        /// </summary>
        public PrefabDisplayManager PrefabDisplayManager { get { return this.MapEntityDisplayManager.PrefabDisplayManager; } }
        public InputOutputDisplayManager InputOutputDisplayManager { get; protected set; }
        public CityFlightDisplayManager FlightDisplay { get; private set; }

        public AttackDisplayManager AttackDisplayManager { get { return attackDisplayManager; } }
        public RangeDisplayManager RangeDisplayManager { get; protected set; }
        public HitSignDisplayManager HitSignDisplayManager { get; protected set; }
        public LootDisplayManager LootDisplayManager { get; protected set; }
        public StrategicModeDisplayManager StrategicModeDisplayManager { get; protected set; }

        public MapInstance Map { get { return map; } }

        void OnDestroy()
        {
            // map is still null if Initialize never ran; the check avoids a null dereference when
            // unsubscribing.
            if (map != null)
                map.onTerrainsChanged -= CreateTerrains;
        }

        public static MapScript CreateMap()
        {
            var mapScript = new GameObject("Game Map").AddComponent<MapScript>();
            mapScript.transform.position = Vector3.zero;
            mapScript.transform.localScale = Vector3.one;

            return mapScript;
        }

        /// <summary>
        /// Initialize this object before use.
        /// </summary>
        public void Initialize(MapInstance map, SystemsManager systemsManager)
        {
            this.map = map;
            this.pubsub = systemsManager.PubsubManager;
            this.systemsManager = systemsManager;

            // Puts the root at world position (0,0) at height 0, so children placed in world
            // coordinates line up with grid positions.
            transform.position = new WorldPosition(0, 0)
                .ToVector3(0);

            // Terrains come first because they depend only on map.
            CreateTerrains();

            FlightDisplay = CityFlightDisplayManager.Create(transform, map, this);

            // Must be created before AttackDisplayManager, which takes EntityScriptManager as an
            // argument.
            this.EntityScriptManager = MapEntityScriptManager.Create(transform, map);

            // The camera's vision render texture is passed on so the unit display can read fog of
            // war from it.
            unitDisplay = UnitDisplayManager.Create(transform, map, pubsub, systemsManager.CameraScript.VisionRenderTexture);
            attackDisplayManager = AttackDisplayManager.Create(transform, EntityScriptManager, map.AttackSystem);  


            // The subscription is made after the first build. Each later onTerrainsChanged
            // rebuilds the whole terrain tree through CreateTerrains.
            map.onTerrainsChanged += CreateTerrains;

            // The bullets parent is created only if missing, so a second Initialize reuses the
            // existing one.
            if (bulletsParent == null)
            {
                bulletsParent = new GameObject("Bullets").transform;
                bulletsParent.SetParent(transform);
                bulletsParent.localPosition = Vector3.zero;
                bulletsParent.localScale = Vector3.one;
                bulletsParent.localEulerAngles = Vector3.zero;
            }

            var teslaParent = new GameObject("TeslaEffects").transform;
            teslaParent.SetParent(transform);
            // The chained assignment sets both local position and local rotation to zero.
            teslaParent.localPosition = teslaParent.localEulerAngles = Vector3.zero;
            teslaParent.localScale = Vector3.one;
            TeslaDisplay = TeslaElectricityDisplayManager.Create(teslaParent, map, map.PowerSystem);

            var roadMarkersParent = new GameObject("RoadMarkers").transform;
            roadMarkersParent.SetParent(transform);
            roadMarkersParent.localPosition = roadMarkersParent.localEulerAngles = Vector3.zero;
            roadMarkersParent.localScale = Vector3.one;


            // Must come before CityEdgesDisplayManager, RoadDirectionsDisplay and
            // InputOutputDisplayManager, which all read its PrefabDisplayManager.
            this.MapEntityDisplayManager = MapEntityDisplayManager.Create(transform, map, this);
            this.CityEdgesDistributionManager = CityEdgesDistributionManager.Create(transform, map, map.CityAreaManager);
            this.CityEdgesDisplayManager = CityEdgesDisplayManager.Create(transform, map, this.MapEntityDisplayManager.PrefabDisplayManager);
            this.LootDisplayManager = LootDisplayManager.Create(transform, map);

            RoadDirectionsDisplay = RoadDirectionsDisplayManager.Create(roadMarkersParent, map, this.PrefabDisplayManager);

	        this.InputOutputDisplayManager = InputOutputDisplayManager.Create(transform, map, this.PrefabDisplayManager);

            this.RangeDisplayManager = new RangeDisplayManager(transform);
            this.HitSignDisplayManager = new HitSignDisplayManager(map, this);
            StrategicModeDisplayManager = new StrategicModeDisplayManager(map, this);
        }

        public void CreateTerrains()
        {
            // Destroys the previous terrain tree first, so repeated calls from onTerrainsChanged
            // do not pile up copies.
            if (terrainsParent != null)
                Destroy(terrainsParent.gameObject);

            terrainsParent = new GameObject("Terrains").transform;

            var creator = TerrainCreatorTwoTextureBlend.Create(map);
            creator.CreateTerrains().transform.SetParent(terrainsParent);
            TerrainCreatorTwoTextureBlend.creatingMinimapTexture = true;
            // Builds a second terrain set while the static creatingMinimapTexture flag is on.
            // Because the flag is shared static state, it is turned off right after so later
            // terrain creations are unaffected.
            TerrainCreatorTwoTextureBlend.Create(map).CreateTerrains().transform.SetParent(terrainsParent);
            TerrainCreatorTwoTextureBlend.creatingMinimapTexture = false;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // Only these five managers are advanced per frame. The other managers created in
            // Initialize are not ticked here.
            RoadDirectionsDisplay.Simulate(deltaTime, unscaledTime);
            unitDisplay.Simulate(deltaTime, unscaledTime);
            this.MapEntityDisplayManager.Simulate(deltaTime, unscaledTime);
            HitSignDisplayManager.Simulate(deltaTime, unscaledTime);
            LootDisplayManager.Simulate(deltaTime, unscaledTime);
        }

        void CreateMinimap(Transform parent)
        {
        }

        Transform distancesParent;
        /// <summary>
        /// Places one marker per grid cell, showing the distance value of the raid AI flow field at
        /// that cell. It builds the markers only once per MapScript, since later calls find
        /// distancesParent already set.
        /// </summary>
        void ShowDistances()
        {
            var prefab = ResourceLoader<GameObject>.GetResource("Prefabs/Markers/DistancePrefab");

            if (distancesParent == null)
            {
                distancesParent = new GameObject("Distances").transform;
                distancesParent.position = Vector3.zero;

                // The out value is not used. Only the returned flow field is needed.
                var flowField = map.FlowFieldsManager.GetOrCreateFlowField(map.RaidAiSystem.FlowFieldMetadata, out int dummy);

                for (int x = 0; x < map.Size.x; x++)
                {
                    for (int y = 0; y < map.Size.y; y++)
                    {
                        var marker = Instantiate(prefab);
                        marker.transform.SetParent(distancesParent);
                        // Each marker floats 0.5 above its cell's centre.
                        marker.transform.position = new GridPosition(x, y).ToWorldCenter().ToVector3(0.5f);
                        marker.GetComponentInChildren<Text>().text = flowField.GetDistance(x, y).ToString();
                    }
                }
            }
        }
    }
}
