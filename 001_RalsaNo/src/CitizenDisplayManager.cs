/*
 * Spawns and tracks walking citizen figures on a map, with their number based on the shared
 * "worker" item count. It listens to map object add and remove events and keeps sets of city tiles
 * and blocked tiles, plus a count of neighbouring non-city objects for each tile. A free city tile
 * that borders at least one such object is a valid start or end point. Simulate tops up the
 * citizen count from time to time, using routes found between those points. It then steps every
 * citizen and drops the ones that report false, and listeners hear of each change through
 * onCitizenAdded and onCitizenRemoved.
 */
namespace RalsaNo
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;
    using UnityEngine;

    public class CitizenDisplayManager
    {
        private MapInstance map;

        private int minWalkDistance;
        private int maxWalkDistance;
        private RangeValue speed;
        /// <summary>
        /// Citizens whose appear coroutine is still waiting. They are counted together with the
        /// live ones so that a spawn check does not create extras for them.
        /// </summary>
        private int citizensInAppearAnimation;

        private float populationToCitizenRatio;
        private int maxCitizens;
        private ItemType popItem;
        private RangeValue appearCheckTime;
        private RangeValue maxAppearPerCheck;
        /// <summary>
        /// Seconds until the next spawn check. It starts at zero, so the first Simulate call checks
        /// at once.
        /// </summary>
        private float nextCheckTime;

        private const float hatChance = 0.5f;
        private const int hatNums = 6;
        private const string prefabName = "citizenprop";

        private const string textureName = "citizen1_color";
        private const int texturesCount = 10;

        private bool highlightActive;

        public event Action<IDisplayedEntity> onCitizenAdded;
        public event Action<IDisplayedEntity> onCitizenRemoved;

        /// <summary>
        /// Tiles covered by any non-city object that is not flagged IgnoreCitizens.
        /// </summary>
        private HashSet<GridPosition> blockedPositions = new HashSet<GridPosition>();
        private HashSet<GridPosition> cityPositions = new HashSet<GridPosition>();
        /// <summary>
        /// City tiles that are not in blockedPositions. CheckBlockedAndSetTile keeps this set in
        /// step whenever either of the other two sets changes.
        /// </summary>
        private HashSet<GridPosition> freeCityPositions = new HashSet<GridPosition>();
        /// <summary>
        /// For each tile, how many non-city object footprints it borders, diagonals included.
        /// Entries that reach zero are removed, so Keys holds only tiles that are next to
        /// something.
        /// </summary>
        private Dictionary<GridPosition, int> neighborCounts = new Dictionary<GridPosition, int>();
        private HashSet<CitizenDisplayInstance> citizens = new HashSet<CitizenDisplayInstance>();

        private CitizenDisplayDef displayDef = new CitizenDisplayDef();

        /// <summary>
        /// Lets the first check that finds a shortfall fill all of it, instead of capping it by
        /// maxAppearPerCheck.
        /// </summary>
        private bool firstCheck = true;

        public CitizenDisplayManager(MapInstance map)
        {
            this.map = map;
            this.Register();
            // Objects already on the map go through the same ObjectAdded path as later ones, so
            // the position sets are complete from the start.
            this.CacheExistingObjets();

            this.minWalkDistance = GameConfig.Config.GetValue<int>("display.citizens.min-walk-distance");
            this.maxWalkDistance = GameConfig.Config.GetValue<int>("display.citizens.max-walk-distance");
            this.speed = GameConfig.Config.GetValue<RangeValue>("display.citizens.walk-speed");

            this.populationToCitizenRatio = GameConfig.Config.GetValue<float>("display.citizens.pop-to-char-ratio");
            this.maxCitizens = GameConfig.Config.GetValue<int>("display.citizens.max-chars");
            this.appearCheckTime = GameConfig.Config.GetValue<RangeValue>("display.citizens.appear-check-interval");
            this.maxAppearPerCheck = GameConfig.Config.GetValue<RangeValue>("display.citizens.max-appear-per-check");
            this.popItem = TypesManager.GetByKeyWithNull<ItemType>("worker");
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // The countdown only runs while deltaTime is positive, so a zero delta halts spawn
            // checks. The amount taken off each time is unscaledTime.
            if (deltaTime > 0f)
            {
                this.nextCheckTime -= unscaledTime;
            }

            if (this.nextCheckTime <= 0f)
            {
                int currentCitizens = this.citizens.Count + this.citizensInAppearAnimation;
                // The target is the population share capped by maxCitizens. For example, a ratio
                // of 0.1 with 300 workers gives round(30) = 30; with 25 walking and 2 appearing, 3
                // more are needed.
                int maxCitizens =
                    Mathf.Min(this.maxCitizens, Mathf.RoundToInt(this.populationToCitizenRatio * GameUtils.GetSharedItemCount(this.popItem)));
                int neededCitizens = maxCitizens - currentCitizens;
                // Until the first check finds a positive shortfall, nothing happens and the timer
                // is not reset, so the check repeats on every call. After that, each check resets
                // the timer even when no citizens are needed.
                if (!this.firstCheck || neededCitizens > 0)
                {
                    // Checks after the first cap the shortfall by a random draw from
                    // maxAppearPerCheck, so the population grows over several checks.
                    neededCitizens = this.firstCheck ? 
                        neededCitizens : 
                        Mathf.Min(neededCitizens, this.maxAppearPerCheck.GetRandomInt());
                    if (neededCitizens > 0)
                    {
                        // The valid positions are worked out once and shared by every citizen
                        // created in this batch.
                        HashSet<GridPosition> validStartEndPositions = this.GetValidStartEndPositions();
                        for (int i = 0; i < neededCitizens; i++)
                        {
                            this.CreateCitizen(validStartEndPos: validStartEndPositions);
                        }
                    }
                    this.nextCheckTime = this.appearCheckTime.GetRandomFloat();
                    this.firstCheck = false;
                }                
            }

            // Loops over a copy because RemoveCitizen changes the set during the loop.
            foreach (CitizenDisplayInstance citizen in this.citizens.ToArray())
            {
                if (!citizen.Simulate(deltaTime, unscaledTime))
                {
                    // Despawned.
                    this.RemoveCitizen(citizen);
                }
            }
        }

        /// <summary>
        /// Tries up to texturesCount (10) random start tiles and returns the first route that has
        /// more than one tile. Returns null when every attempt fails.
        /// </summary>
        public List<GridPosition> GetFreeRoute(HashSet<GridPosition> validStartEndPos)
        {
            for (int attemptsCount = 0; attemptsCount < texturesCount; attemptsCount++)
            {
                GridPosition randomValidPosition = validStartEndPos.GetRandomElement();
                List<GridPosition> routeFromStartPosition = this.GetRouteFromStartPosition(randomValidPosition, validStartEndPos);
                // A one-tile route means the start and end are the same tile, so it is rejected.
                if (routeFromStartPosition != null && routeFromStartPosition.Count != 1)
                {
                    return routeFromStartPosition;
                }
            }
            
            return null;
        }

        /// <summary>
        /// With null, the method works out the valid positions itself. If no route is found, it
        /// does nothing. Otherwise the citizen gets a random speed, listeners are told, and then it
        /// joins the simulated set.
        /// </summary>
        public void CreateCitizen(HashSet<GridPosition> validStartEndPos = null)
        {
            if (validStartEndPos == null)
            {
                validStartEndPos = this.GetValidStartEndPositions();
            }

            List<GridPosition> route = this.GetFreeRoute(validStartEndPos);
            if (route == null)
            {
                return;
            }

            CitizenDisplayInstance citizen = new CitizenDisplayInstance(route, this.displayDef, this.speed.GetRandomFloat());
            this.onCitizenAdded?.Invoke(citizen);
            this.citizens.Add(citizen);
        }

        public Material GetRandomMaterial(Renderer renderer)
        {
            // Copies the renderer's shared material so the texture change affects only this copy,
            // not every renderer that shares the material.
            Material newMat = new Material(renderer.sharedMaterial);
            // Adding one makes the texture name suffixes start at 1.
            int skinNum = RandomGenerator.StaticInt(0, texturesCount) + 1;
            newMat.SetTexture(
                "_MainTex",
                ResourceLoader<Texture2D>.GetResource("Prefabs/Citizens/Textures", textureName + skinNum));
            return newMat;
        }

        public GameObject GetRandomHatPrefab()
        {
            // A draw above hatChance (0.5) means no hat, so the caller gets null.
            if (RandomGenerator.StaticRandomValue() > hatChance)
            {
                return null;
            }

            int hatNum = RandomGenerator.StaticInt(0, hatNums) + 1;
            return ResourceLoader<GameObject>.GetResource("Prefabs/Citizens", prefabName + hatNum);
        }

        public void ToggleAvailableTilesHighlight()
        {
            if (this.highlightActive)
            {
                DebugTileMarker.RemoveMarker("people-spawn-tiles");
            }
            else
            {
                // The marker shows the valid positions as they are at toggle time. It does not
                // follow later object changes until it is toggled off and on again.
                DebugTileMarker.Create("people-spawn-tiles", this.map, this.GetValidStartEndPositions());
            }

            this.highlightActive = !this.highlightActive;
        }

        protected void RemoveCitizen(CitizenDisplayInstance citizen)
        {
            this.citizens.Remove(citizen);
            this.onCitizenRemoved?.Invoke(citizen);
        }

        protected void CreatePuff(WorldPosition pos)
        {
            GameObject puffObj = ResourceLoader<GameObject>.GetResource("Prefabs/Effects", "EffectCitizenAppearPrefab");
            GameObject puffInstance = UnityEngine.Object.Instantiate(puffObj);
            puffInstance.transform.position = pos.ToVector3(this.map.FloorHeightManager.GetHeight(pos.ToGridPosition()));
        }

        /// <summary>
        /// Run as a coroutine, this shows the puff at once and raises onCitizenRemoved after 0.3
        /// seconds of scaled time. It leaves the citizens set untouched.
        /// </summary>
        protected IEnumerator DestroyCitizenInSeconds(CitizenDisplayInstance citizen)
        {
            float destroyDelay = 0.3f;
            this.CreatePuff(citizen.CenterPosition);
            yield return new WaitForSeconds(destroyDelay);
            this.onCitizenRemoved?.Invoke(citizen);
        }

        protected IEnumerator AddCitizenInSeconds(CitizenDisplayInstance citizen)
        {
            float addDelay = 0.3f;
            // During the wait the citizen is counted in citizensInAppearAnimation, so Simulate's
            // shortfall already includes it. It moves into the set once the puff is done.
            this.citizensInAppearAnimation++;
            this.CreatePuff(citizen.CenterPosition);
            yield return new WaitForSeconds(addDelay);
            this.citizensInAppearAnimation--;
            this.onCitizenAdded?.Invoke(citizen);
            this.citizens.Add(citizen);
        }

        protected void CacheExistingObjets()
        {
            foreach (MapObject obj in this.map.ObjectsManager.Objects)
            {
                this.ObjectAdded(obj);
            }
        }

        protected void Register()
        {
            this.map.ObjectsManager.onObjectAdded += this.ObjectAdded;
            this.map.ObjectsManager.onObjectRemoved += this.ObjectRemoved;
        }

        protected void ObjectAdded(MapObject obj)
        {
            // Objects flagged IgnoreCitizens neither block tiles nor count as neighbours.
            if (obj.Type.IgnoreCitizens)
            {
                return;
            }

            // Non-city objects block their own tiles and raise the neighbour counts around them.
            // City tile objects only add walkable city positions.
            if (obj.Type.Key != ConfigConstants.ObjectCityTile)
            {
                foreach (GridPosition pos in obj.Positions)
                {
                    this.blockedPositions.Add(pos);
                    this.CheckBlockedAndSetTile(pos);
                }

                this.ModifyNeighborCount(obj, 1);
            }
            else
            {
                foreach (GridPosition pos in obj.Positions)
                {
                    this.AddCityTile(pos);
                }
            }
        }

        protected void ObjectRemoved(MapObject obj)
        {
            if (obj.Type.IgnoreCitizens)
            {
                return;
            }

            if (obj.Type.Key != ConfigConstants.ObjectCityTile)
            {
                foreach (GridPosition pos in obj.Positions)
                {
                    this.blockedPositions.Remove(pos);
                    this.CheckBlockedAndSetTile(pos);
                }

                this.ModifyNeighborCount(obj, -1);
            }
            else
            {
                foreach (GridPosition pos in obj.Positions)
                {
                    this.RemoveCityTile(pos);
                }
            }
        }

        protected void AddCityTile(GridPosition pos)
        {
            this.cityPositions.Add(pos);
            this.CheckBlockedAndSetTile(pos);
        }

        protected void RemoveCityTile(GridPosition pos)
        {
            // Removing a city tile also drops it from the free set. blockedPositions stays as it
            // is, because it tracks other objects.
            this.cityPositions.Remove(pos);
            this.freeCityPositions.Remove(pos);
        }

        /// <summary>
        /// Works out from the two sets whether a city tile is free. Tiles that are not city tiles
        /// are ignored here; AddCityTile runs this check again once a tile becomes a city tile.
        /// </summary>
        protected void CheckBlockedAndSetTile(GridPosition pos)
        {
            if (this.cityPositions.Contains(pos))
            {
                // Only do logic if this is a city position.
                if (!this.blockedPositions.Contains(pos))
                {
                    this.freeCityPositions.Add(pos);
                }
                else
                {
                    this.freeCityPositions.Remove(pos);
                }
            }
        }

        /// <summary>
        /// Moves are orthogonal only, and the search only passes through tiles in validStartEndPos,
        /// so the whole walk stays on valid tiles. The end is picked at random among connected
        /// tiles between minWalkDistance and maxWalkDistance away, and a BFS route to it is
        /// returned.
        /// </summary>
        protected List<GridPosition> GetRouteFromStartPosition(GridPosition startPos, HashSet<GridPosition> validStartEndPos)
        {
            MapSearcher searcher = new MapSearcher(this.map.Size);
            searcher
                .SetAllowDiagonal(false)
                .SetSearchDistance(this.minWalkDistance, this.maxWalkDistance)
                .SetValidFunc((x, y) => validStartEndPos.Contains(new GridPosition(x, y)));

            List<GridPosition> possibleOptions = searcher.GetConnectedNeighbors(startPos);
            GridPosition selectedEndOption = possibleOptions.GetRandomElement();
            if (selectedEndOption == null)
            {
                return null;
            }

            return searcher.GetBFSRoute(startPos, x => x == selectedEndOption);
        }

        /// <summary>
        /// Called with +1 when an object is added and with -1 when the same object is removed, so
        /// its contributions cancel out. Every tile one step from the object's footprint, diagonals
        /// included, is adjusted.
        /// </summary>
        protected void ModifyNeighborCount(MapObject obj, int delta)
        {
            MapSearcher neighborFinder = new MapSearcher(this.map.Size);
            neighborFinder
                .SetAllowDiagonal(true)
                .SetSearchDistance(1, 1);
            
            foreach (GridPosition pos in neighborFinder.GetConnectedNeighbors(obj.Positions))
            {
                int curValue = this.neighborCounts.GetOrDefault(pos) + delta;
                // A count that drops to zero or below is deleted rather than stored.
                if (curValue <= 0)
                {
                    this.neighborCounts.Remove(pos);
                }
                else
                {
                    this.neighborCounts[pos] = curValue;
                }
            }
        }

        /// <summary>
        /// Valid start and end tiles are free city tiles that border at least one non-city object.
        /// A new set is returned on each call.
        /// </summary>
        protected HashSet<GridPosition> GetValidStartEndPositions()
        {
            return new HashSet<GridPosition>(this.neighborCounts.Keys.Where(x => this.freeCityPositions.Contains(x)));
        }
    }
}
