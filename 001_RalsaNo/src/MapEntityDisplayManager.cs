/*
 * Creates and removes the visual GameObjects for map objects, units, transport carts and citizens
 * in response to the map's add and remove events. DisplayEntity chooses a container type by the
 * entity and its active display definition. Connected displays go to the roads or wall manager,
 * and all others go through PrefabDisplayManager. Two dictionaries link each entity to its primary
 * display and back, and HideEntity uses them to undo a display. AddEntityGameObj then decorates
 * the created object with scripts, random-texture materials, minimap markers and colliders. Hide
 * tags can suppress or restore displays per tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using JetBrains.Annotations;
using UnityEngine;
using Logger = Infrastructure.Logger;
using Random = UnityEngine.Random;
using Utils = Infrastructure.Utils;

namespace RalsaNo
{
    public class MapEntityDisplayManager : MonoBehaviour
    {
        [CanBeNull] public PrefabDisplayManager PrefabDisplayManager { get; protected set; }

        [CanBeNull] public ConnectedPrefabDisplayManager RoadsDisplayManager { get; protected set; }
        [CanBeNull] public WallConnectedPrefabDisplayManager WallDisplayManager { get; protected set; }

        public Transform CitizensParent => citizensParent;

        protected MapInstance map;
        protected MapScript mapDisplay;

        protected Transform cityTilesParent;
        protected Transform envParent;
        protected Transform unitsParent;
        protected Transform cartsParent;
        protected Transform citizensParent;

        protected MapEntityScriptManager scriptsManager;

        /// <summary>
        /// Primary display per entity. An entry exists only while the entity is shown, and
        /// DisplayEntity and HideTagsChanged rely on this to detect an entity that is already
        /// displayed.
        /// </summary>
        protected Dictionary<IDisplayedEntity, IDisplayInstance> entityToDisplay =
            new Dictionary<IDisplayedEntity, IDisplayInstance>();

        /// <summary>
        /// Reverse of entityToDisplay, used to find the owning entity when only a display instance
        /// is at hand.
        /// </summary>
        protected Dictionary<IDisplayInstance, IDisplayedEntity> displayToEntity =
            new Dictionary<IDisplayInstance, IDisplayedEntity>();

        /// <summary>
        /// Material cache keyed first by prefab name and then by texture name, so each prefab and
        /// texture pair creates one Material.
        /// </summary>
        protected Dictionary<string, Dictionary<string, Material>> materials =
            new Dictionary<string, Dictionary<string, Material>>();
        
        void OnDestroy()
        {
            // Guards against destruction before Initialize, when map is still null and nothing was
            // subscribed.
            if (map != null)
            {
                map.ObjectsManager.onEntityAdded -= EntityAdded;
                map.ObjectsManager.onEntityRemoved -= EntityRemoved;
                map.UnitsManager.onEntityAdded -= EntityAdded;
                map.UnitsManager.onEntityRemoved -= EntityRemoved;
                map.TransportSystem.onCartAdded -= EntityAdded;
                map.TransportSystem.onCartRemoved -= EntityRemoved;
                map.CitizenDisplayManager.onCitizenAdded -= EntityAdded;
                map.CitizenDisplayManager.onCitizenRemoved -= EntityRemoved;
                map.HideDisplayByTagsManager.onHideTagsChanged -= HideTagsChanged;
            }
        }

        public static MapEntityDisplayManager Create(Transform parent, MapInstance map, MapScript mapDisplay)
        {
            GameObject displayManagerObj = new GameObject("MapEntityDisplayManager");
            MapEntityDisplayManager displayer = displayManagerObj.AddComponent<MapEntityDisplayManager>();
            displayer.transform.SetParent(parent);
            displayer.Initialize(map, mapDisplay);
            return displayer;
        }

        /// <summary>
        /// The order matters. Parent transforms and the three display managers must exist before
        /// CreateObjects, because EntityAdded places objects under those parents and hands displays
        /// to those managers.
        /// </summary>
        public virtual void Initialize(MapInstance map, MapScript mapDisplay)
        {
            cityTilesParent = CreateParentTransform("CityTiles");
            envParent = CreateParentTransform("EnvironmentObjects");
            unitsParent = CreateParentTransform("Units");
            cartsParent = CreateParentTransform("Carts");
            citizensParent = CreateParentTransform("Citizens");
            this.map = map;
            this.mapDisplay = mapDisplay;
            scriptsManager = mapDisplay.EntityScriptManager;
            map.ObjectsManager.onEntityAdded += EntityAdded;
            map.ObjectsManager.onEntityRemoved += EntityRemoved;
            map.UnitsManager.onEntityAdded += EntityAdded;
            map.UnitsManager.onEntityRemoved += EntityRemoved;
            map.TransportSystem.onCartAdded += EntityAdded;
            map.TransportSystem.onCartRemoved += EntityRemoved;
            map.CitizenDisplayManager.onCitizenAdded += EntityAdded;
            map.CitizenDisplayManager.onCitizenRemoved += EntityRemoved;
            // PrefabDisplayManager is created as a child of this manager, so displays given a null
            // parent land under it.
            PrefabDisplayManager = RalsaNo.PrefabDisplayManager.Create(transform);
            map.HideDisplayByTagsManager.onHideTagsChanged += HideTagsChanged;
            RoadsDisplayManager = ConnectedPrefabDisplayManager.Create(transform, "RoadsDisplayManager", this,
                map.TransportGraphManager.RailConnectionsManager);
            WallDisplayManager = WallConnectedPrefabDisplayManager.Create(transform, "WallDisplayManager", this,
                map.WallsConnectionManager);

            // Replays the objects, units and carts that already exist, since the add events only
            // report later additions.
            CreateObjects();
        }

        /// <summary>
        /// Only the two connected managers need per-frame updates. Both are created in Initialize,
        /// which therefore has to run first.
        /// </summary>
        public void Simulate(float deltaTime, float unscaledTime)
        {
            RoadsDisplayManager.Simulate(deltaTime, unscaledTime);
            WallDisplayManager.Simulate(deltaTime, unscaledTime);
        }



        /// <summary>
        /// Add display for entity from another Instance.
        /// </summary>
        public GameObject AddSecondaryPrefabDisplay(IDisplayInstance origDisplay, IDisplayInstance prefabDisplay,
            Transform parent = null)
        {
            // Throws if origDisplay was never linked as a primary display. The new prefabDisplay
            // is not linked, so it stays invisible to HideEntity and must be removed through
            // RemovePrefabDisplay.
            var entity = displayToEntity[origDisplay];
            var obj = PrefabDisplayManager.AddDisplay(prefabDisplay, parent);
            // Runs the same decoration as a primary display, so the extra object also gets
            // scripts, materials, minimap markers and colliders.
            AddEntityGameObj(entity, prefabDisplay, obj);
            return obj;
        }

        /// <summary>
        /// Add display with specified prefab display
        /// </summary>
        public GameObject AddPrimarePrefabDisplay(IDisplayedEntity entity, IDisplayInstance displayInstance, Transform parent = null)
        {
            // The link is made before the object is created, so the entity is already known
            // through displayToEntity while the display is built.
            LinkEntityToDisplay(entity, displayInstance);

            var obj = PrefabDisplayManager.AddDisplay(displayInstance, parent);
            AddEntityGameObj(entity, displayInstance, obj);

            return obj;
        }


        /// <summary>
        /// Hides prefab display. Should be called only for additional displays!
        /// </summary>
        public void RemovePrefabDisplay(IDisplayInstance origDisplay, IDisplayInstance prefabDisplay)
        {
            // The entity is resolved from the primary display only to notify the script manager.
            // The primary display and its links stay in place.
            var entity = displayToEntity[origDisplay];
            PrefabDisplayManager.RemoveDisplay(prefabDisplay);
            RemoveEntityGameObj(entity);
        }


        protected Transform CreateParentTransform(string name)
        {
            // Each category gets its own child with an identity local transform, so child local
            // positions equal positions relative to this manager.
            Transform parent = new GameObject(name).transform;
            parent.SetParent(transform);
            parent.localPosition = Vector3.zero;
            parent.localScale = Vector3.one;
            parent.localEulerAngles = Vector3.zero;
            return parent;
        }

        protected void CreateObjects()
        {
            foreach (MapEntity entity in map.ObjectsManager.Objects)
            {
                EntityAdded(entity);
            }

            foreach (MapEntity entity in map.UnitsManager.Objects)
            {
                EntityAdded(entity);
            }

            foreach (MapEntity entity in map.TransportSystem.Carts)
            {
                EntityAdded(entity);
            }
        }

        protected void EntityAdded(IDisplayedEntity entity)
        {
            // Entities whose tags are hidden on their center tile are skipped. HideTagsChanged can
            // show them later when the tag is lifted on that tile.
            if (map.HideDisplayByTagsManager.IsShouldHideByTags(entity.Tags, entity.CenterPosition.ToGridPosition()))
            {
                return;
            }

            DisplayEntity(entity);
        }

        protected void EntityRemoved(IDisplayedEntity entity)
        {
            HideEntity(entity);
        }

        protected void DisplayEntity(IDisplayedEntity entity)
        {
            var display = entity.Display;
            var activeDisplay = display?.GetActiveDisplay(entity);
            // An entity without a display definition, or without an active one, gets no visual and
            // no dictionary entry.
            if (activeDisplay == null) return;
            // The earlier visual is removed first, so the two dictionaries never hold two displays
            // for one entity.
            if (entityToDisplay.ContainsKey(entity))
            {
                Debug.LogException(new LoggedException("Trying to re-display entity: " + entity +
                                                       ". will hide previous obj and then display"));
                HideEntity(entity); //Will not raise exception
            }


            if (entity is Unit unit)
            {
                if (activeDisplay is IUnitDisplayDefinition unitDisplay)
                {
                    // The position getter runs on every read. With IsOnFloor the floor height of
                    // the unit's current tile is added each time, so the height follows the unit
                    // as it moves.
                    UnitDisplayContainer display2 = new UnitDisplayContainer(unitDisplay.GetPrefabName(unit), () =>
                            {
                                float heightOffset = unitDisplay.IsOnFloor
                                    ? map.FloorHeightManager.GetHeight(entity.CenterPosition.ToGridPosition())
                                    : 0;
                                return unitDisplay.GetPrefabPosition(unit) + Vector3.up * heightOffset;
                            }, unitDisplay.IsOnFloor,
                            unitDisplay.GetObjectName(unit), unit);

                    // GetComponent is used without a null check, so unit prefabs must carry a
                    // UnitScript.
                    UnitScript script = AddPrimarePrefabDisplay(unit, display2, unitsParent)
                        .GetComponent<UnitScript>();
                    script.Initialize(display2, unit, mapDisplay.unitDisplay);
                    mapDisplay.unitDisplay.UnitAdded(unit, script);
                    return;
                }
            }


            if (entity is MapObject mapObject)
            {
                if (activeDisplay is IConnectedObjectDisplayDefinition connectedDisplay)
                {
                    // The height is sampled once at the entity's center tile. Connected objects
                    // are treated as stationary.
                    float heightOffset = connectedDisplay.IsOnFloor
                        ? map.FloorHeightManager.GetHeight(entity.CenterPosition.ToGridPosition())
                        : 0;

                    var connectedDisplayObject =
                        new ConnectedPrefabDisplayContainer(connectedDisplay, mapObject, heightOffset);
                    // Connected displays are linked here, but the roads or wall manager builds the
                    // GameObject instead of PrefabDisplayManager.
                    LinkEntityToDisplay(entity, connectedDisplayObject);
                    // The display definition type decides the manager: wall definitions go to
                    // WallDisplayManager and every other connected definition goes to
                    // RoadsDisplayManager.
                    if (activeDisplay is MapObjectWallDisplay)
                    {
                        WallDisplayManager.AddDisplay(connectedDisplayObject);
                    } else
                    {
                        RoadsDisplayManager.AddDisplay(connectedDisplayObject);
                    }

                    return;
                }
            }



            if (entity is NewTransportCart cart)
            {
                if (activeDisplay is TransportCartPrefabDisplay transportDisplay)
                {
                    MovablePrefabDisplayContainer container = new MovablePrefabDisplayContainer(
                        transportDisplay.GetPrefabName(cart), () =>
                        {
                            Vector3 pos = transportDisplay.GetPrefabPosition(cart);
                            // The height is looked up at the grid cell under the cart's current
                            // position each time, so a cart crossing tiles of different height
                            // follows the floor.
                            float heightOffset = map.FloorHeightManager.GetHeight(WorldPosition.FromVector3(pos).ToGridPosition());
                            return pos + Vector3.up * heightOffset;
                        }, () => { return transportDisplay.GetEulerAngles(cart); },
                        transportDisplay.GetObjectName(cart),
                        cart);


                    GameObject obj = AddPrimarePrefabDisplay(entity, container, cartsParent);
                    TransportCartScript script =
                        obj.GetComponent<TransportCartScript>() ?? obj.AddComponent<TransportCartScript>();
                    script.Initialize(container, cart);

                    return;
                }
            }

            if (activeDisplay != null)
            {
                float heightOffset =
                    activeDisplay.IsOnFloor ? map.FloorHeightManager.GetHeight(entity.CenterPosition.ToGridPosition()) : 0;
                var pos = activeDisplay.GetPrefabPosition(entity) + Vector3.up * heightOffset;
                var euler = activeDisplay.GetEulerAngles(entity);
                // Entities that provide position changes get a container that reads live values
                // from them and raises updates. Others get a fixed snapshot of position and
                // angles.
                PrefabDisplayContainer display2 = entity is IPositionChangeAndProvider changeProvider ? new MovingPrefabDisplayContainer(
                    activeDisplay.GetPrefabName(entity),
                    pos, euler,
                    activeDisplay.GetObjectName(entity),
                    changeProvider): new PrefabDisplayContainer(activeDisplay.GetPrefabName(entity),
                            pos, euler, activeDisplay.GetObjectName(entity));
                var mapEntityType = (entity as TypedMapEntity)?.MapEntityType;
                Transform parent = null;
                // Parent choice example: a type keyed "citytile" goes under CityTiles, and a
                // citizen display goes under Citizens. A type that is not a city object, including
                // an untyped entity, goes under EnvironmentObjects. City objects keep a null
                // parent, which PrefabDisplayManager replaces with its own transform.
                if (mapEntityType?.Key == "citytile")
                {
                    parent = cityTilesParent;
                } else if (activeDisplay is CitizenDisplayDef)
                {
                    parent = citizensParent;
                } else if ((mapEntityType as MapObjectType)?.IsCity != true)
                {
                    parent = envParent;
                }
                AddPrimarePrefabDisplay(entity, display2, parent);
                    
            }
        }

        protected void HideEntity(IDisplayedEntity entity)
        {
            var display = entity.Display;
            var oldDisplay = display?.GetActiveDisplay(entity);
            // Hiding an entity that has no active display or no recorded visual returns early and
            // changes nothing.
            if (oldDisplay == null) return;
            var oldVisual = entityToDisplay.GetOrDefault(entity);
            if (oldVisual == null) return;

            // Removal is routed by entity kind and current definition. Units also notify the unit
            // display, and connected objects are routed by whether the object has wall components.
            if (entity is Unit unit && oldDisplay is IUnitDisplayDefinition)
            {
                PrefabDisplayManager.RemoveDisplay(oldVisual);
                mapDisplay.unitDisplay.UnitRemoved(unit);
            }
            else if (entity is MapObject && oldDisplay is IConnectedObjectDisplayDefinition)
            {
                if (((MapObject) entity).GetComponentsOfType<MapObjectComponentWall>().IsEmpty())
                {
                    RoadsDisplayManager.RemoveDisplay((IConnectedDisplayInstance) oldVisual);
                }
                else
                {
                    WallDisplayManager.RemoveDisplay((IConnectedDisplayInstance)oldVisual);
                }
            }
            else if (oldDisplay != null)
            {
                PrefabDisplayManager.RemoveDisplay(oldVisual);
            }

            // Both links are cleared and the script manager is told, so a later DisplayEntity
            // starts from a clean state.
            entityToDisplay.Remove(entity);
            displayToEntity.Remove(oldVisual);
            RemoveEntityGameObj(entity);
        }


        protected void LinkEntityToDisplay(IDisplayedEntity entity, IDisplayInstance display)
        {
            // Overwrites any earlier links for either key. It does not remove the stale reverse
            // entry of a replaced display.
            entityToDisplay[entity] = display;
            displayToEntity[display] = entity;
        }

        protected void AddEntityGameObj(IDisplayedEntity entity, IDisplayInstance display, GameObject displayObj)
        {
            // The active display is read again here, so this method needs entity.Display to be
            // set.
            var activeDisplay = entity.Display.GetActiveDisplay(entity);
            IMapEntityScript script = displayObj.GetComponent<IMapEntityScript>();
            // A script already on the prefab is kept. A generic one is added only when the
            // definition asks for it: MapObjectScript for map objects, MapEntityScript for
            // anything else.
            if (script == null && activeDisplay.IsNeedsScript)
            {
                if (entity is MapObject)
                {
                    script = displayObj.AddComponent<MapObjectScript>();
                }
                else
                {
                    script = displayObj.AddComponent<MapEntityScript>();
                }

                // Only scripts created here are initialized by this method.
                if (script != null)
                {
                    script.Initialize(display, entity);
                }
            }

            if (script != null)
            {
                scriptsManager.EntityScriptAdded(entity, script);
            }

            // A randomized material is applied only when the prefab has MapEntityRendererRefs.
            // Otherwise the prefab keeps its own material.
            if (activeDisplay is IEntityRandomTextureDisplay randomTextureDisplay)
            {
                MapEntityRendererRefs rendererRefs = displayObj.GetComponent<MapEntityRendererRefs>();
                if (rendererRefs != null)
                    rendererRefs.Renderer.material = GetMaterial(randomTextureDisplay, entity);
            }

            if (entity is TypedMapEntity typedEntity)
            {
                MapEntityType type = typedEntity.MapEntityType;
                if (!string.IsNullOrEmpty(type.MinimapColor))
                {
                    // The color sprite is scaled to the type's MinimapColorSize, while the icon
                    // below keeps the icon prefab's own scale.
                    Color col = ConfigUtils.ParseColor(type.MinimapColor);
                    SpriteRenderer renderer =
                        Utils.InstantiateChild<SpriteRenderer>(
                            ResourceLoader<SpriteRenderer>.GetResource("Prefabs/Minimap",
                                "MinimapIconColorPrefab"), displayObj.transform);
                    renderer.color = col;
                    renderer.transform.localScale = type.MinimapColorSize;
                }

                if (type.MinimapIcon != null)
                {
                    Transform prefab =
                        ResourceLoader<Transform>.GetResource("Prefabs/Minimap", "MinimapIconPrefab");
                    Transform icon = Utils.InstantiateChild<Transform>(
                        prefab, displayObj.transform);
                    icon.GetComponentInChildren<SpriteRenderer>().sprite = type.MinimapIcon;
                    icon.transform.localScale = prefab.transform.localScale;
                }
            }


            if (entity is MapObject mapObject)
            {
                if (mapObject.Type.AddCollider)
                {
                    // The collider covers the type's footprint: Size.x along x, Size.y along z,
                    // and a fixed thickness of 0.2. For a size of (2, 3) this gives a 2 by 0.2 by
                    // 3 box.
                    BoxCollider boxCollider = displayObj.AddComponent<BoxCollider>();
                    boxCollider.size = new Vector3(mapObject.Type.Size.x, 0.2f, mapObject.Type.Size.y);
                }
            }
        }

        protected void RemoveEntityGameObj(IDisplayedEntity entity)
        {
            // Only the script manager is notified. Destroying the GameObject is left to the
            // display manager that owns it.
            scriptsManager.EntityScriptRemoved(entity);
        }

        protected Material GetMaterial(IEntityRandomTextureDisplay randomTextureDisplay, IDisplayedEntity entity)
        {
            string prefabName = randomTextureDisplay.GetPrefabName(entity);
            string textureName = randomTextureDisplay.GetTextureName(entity);
            // Entities that share both prefab and texture get the same Material instance, so only
            // the first request builds one.
            return materials.GetOrAddNew(prefabName).GetOrAddFunc(textureName,
                () => CreateMaterial(prefabName, textureName));
        }

        protected Material CreateMaterial(string prefabName, string textureName)
        {
            // A new Material is built from the prefab renderer's shared material, so the asset and
            // other entities keep their texture when _MainTex is replaced.
            Material mat = new Material(ResourceLoader<MapEntityRendererRefs>.GetResource("Prefabs", prefabName)
                .Renderer.sharedMaterial);
            Texture2D tex =
                ResourceLoader<Texture2D>.GetResource("Textures/MapEntities", textureName);
            mat.SetTexture("_MainTex", tex);
            return mat;
        }

        protected void HideTagsChanged(string tag, GridPosition pos, bool isHidden)
        {
            // Only map objects on the given tile are revisited. Units, carts and citizens are not
            // affected by tag changes here.
            foreach (var entity in map.ObjectsManager.GetObjectsInTile(pos))
            {
                // Entities with a null Tags list are not skipped, because null == false is false.
                // Only entities whose tags lack the changed tag are passed over.
                if (entity.Tags?.Contains(tag) == false) continue;
                if (isHidden)
                {
                    HideEntity(entity);
                }
                else
                {
                    // Already visible entities are skipped, which avoids the re-display path that
                    // logs an exception.
                    if (entityToDisplay.ContainsKey(entity)) continue;
                    DisplayEntity(entity);
                }
            }
        }
    }
}
