/*
 * Runs the city's takeoff sequence. It keeps the total weight of map objects on city tiles, plus
 * the carry capacity and fuel cost summed over launcher components, and recomputes them lazily in
 * Simulate when dirty flags are set by object, launcher or modifier changes. StartLaunch checks
 * weight and pays fuel, and Simulate advances takeoffProgress. At full progress it waits for the
 * player to be inside the city, autosaves, then StartTakeoff moves enemies out, covers city tiles
 * with blockers and animates. TakeoffComplete later clears those blockers and opens flight;
 * Simulate does nothing while saving or in the air.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;

namespace RalsaNo
{
    public class TakeoffManager
    {
        [Serializable]
        public class State
        {
            public float takeoffProgress;
            public bool startedLaunch;
            /// <summary>
            /// This is set before AutoSave runs, so a state saved during takeoff can carry it.
            /// Simulate then takes the framesSinceLoad branch and starts takeoff without saving
            /// again.
            /// </summary>
            public bool hasSavedThisFrame;
            public float waitForPlayerTime;
        }
        
        public float TakeoffProgress => state.takeoffProgress;
        public float TakeoffTime { get; protected set; }
        /// <summary>
        /// Compared against accumulated deltaTime, so it is in the same units.
        /// </summary>
        public float WaitForPlayerMaxTime => 10f;
        public int TakeoffCosts { get; protected set; }
        public bool IsTakeoffCountdownStarted => state.startedLaunch;
        public bool IsInAir { get; protected set; }
        /// <summary>
        /// This returns false whenever the systems manager, the city map or its takeoff manager is
        /// missing.
        /// </summary>
        public static bool IsCityInAir
        {
            get
            {
                var system = SystemsManager.Instance;
                return system != null && system.MapManager?.CityMap?.TakeoffManager?.IsInAir == true;
            }
        }

        public int TotalWeight { get; protected set; }
        public int CarryWeight { get; protected set; }

        public static int GetFuelHave()
        {
            return GameUtils.GetSharedItemCount(TypesManager.GetByKeyWithNull<ItemType>("fuel"));
        }
        public static bool ConsumeFuel(int amount)
        {
            return GameUtils.RemoveSharedCosts(TypesManager.GetByKeyWithNull<ItemType>("fuel"), amount);
        }
        public static void GiveFuel(int amount)
        {
            GameUtils.GivePlayerItems(TypesManager.GetByKeyWithNull<ItemType>("fuel"), amount, false, null);
        }

        protected State state;
        protected MapInstance map;
        
        protected HashSet<MapObjectComponentLauncher> launchers = new HashSet<MapObjectComponentLauncher>();
        protected HashSet<MapObject> cityObjects = new HashSet<MapObject>();
        
        protected bool weightDirty = true;
        protected bool carryDirty = true;
        
        protected StatModifierType buildingWeightModifier;
        protected StatModifierType carryWeightModifier;
        protected StatModifierType launchCostsModifier;

        protected DelayedAddRegister<MapObject> delayedObjAdder;

        protected float CarryDifferenceForTutorial;

        protected bool isGoBackMessageShown = false;
        protected bool isSaving = false;

        /// <summary>
        /// Counts Simulate calls made in the post-load branch, not rendered frames.
        /// </summary>
        protected float framesSinceLoad = 0;
        protected float minTimeInMap;
        
        public TakeoffManager(State state, MapInstance map)
        {

            this.state = state;
            this.map = map;

            IsInAir = false;
            TakeoffTime = GameConfig.Config.GetValue<float>("city.flight.takeoff-charge-time");
            minTimeInMap = GameConfig.Config.GetValue<float>("city.flight.takeoff-min-time-in-map");
            CarryDifferenceForTutorial = GameConfig.Config.GetValue<float>("city.flight.carry-diff-tutorial");

            buildingWeightModifier = TypesManager.GetByKeyWithNull<StatModifierType>("building-weight");
            carryWeightModifier = TypesManager.GetByKeyWithNull<StatModifierType>("carry-weight");
            launchCostsModifier = TypesManager.GetByKeyWithNull<StatModifierType>("launch-costs");

            TakeoffCosts = 0;

            // Object additions and removals are buffered and only handled when Simulate calls
            // CallHandlers.
            delayedObjAdder = new DelayedAddRegister<MapObject>(OnObjectAdded, OnObjectRemoved);
            map.ObjectsManager.onObjectAdded += delayedObjAdder.ObjectAdded;
            map.ObjectsManager.onObjectRemoved += delayedObjAdder.ObjectRemoved;

            map.ObjectsManager.RegisterComponentHandler<MapObjectComponentLauncher>(AddLauncher, RemoveLauncher);

            StatModifiersManager.Instance.onModifierChanged += OnModifierChanged;
        }

        public void Simulate(float deltaTime, float unscaledTime)
        {
            // While an autosave is pending or the city is in the air, even the dirty weight
            // recalculations are skipped.
            if (isSaving || IsInAir)
            {
                return;
            }

            delayedObjAdder.CallHandlers();
            
            if (state.startedLaunch && deltaTime > 0)
            {
                var timeInMap = SystemsManager.Instance.TimeManager.TimeInMap;
                var progRemain = 1f - state.takeoffProgress;
                // The remaining time is the larger of the remaining charge time and the time left
                // until minTimeInMap. For example, with TakeoffTime 10, progress 0.5, timeInMap 2
                // and minTimeInMap 20, it is max(7, 20) - 2 = 18.
                var timeRemaining = Mathf.Max(timeInMap + progRemain * TakeoffTime, minTimeInMap) - timeInMap;

                if (progRemain > 0 && timeRemaining > 0)
                {
                    var progressIncrease = deltaTime / timeRemaining;
                    // Progress grows by deltaTime × progRemain / timeRemaining. This makes
                    // progress reach 1 exactly when the remaining time runs out. Normally that is
                    // a linear rate of deltaTime / TakeoffTime; when the minimum time dominates,
                    // the rate stretches out to fill it.
                    state.takeoffProgress += progressIncrease * progRemain;
                }
            }
            
            // Save and Takeoff
            if (state.takeoffProgress >= 1)
            {
                // While the player is outside the city, the warning appears only once, and waiting
                // time accumulates. After WaitForPlayerMaxTime the player unit is removed from its
                // map, the timer resets and the check repeats.
                if (!CheckPlayerInCity())
                {
                    state.waitForPlayerTime += deltaTime;
                    if (state.waitForPlayerTime >= WaitForPlayerMaxTime)
                    {
                        PlayerCharacter.Instance.PlayerUnit.MapInstance.RemoveUnit(PlayerCharacter.Instance.PlayerUnit);
                        state.waitForPlayerTime = 0f;
                    }
                }
                else if (!state.hasSavedThisFrame)
                {
                    state.hasSavedThisFrame = true;
                    isSaving = true;
                    // The takeoff itself runs in the save callback. IsInAir and isSaving are set
                    // first, so Simulate returns early until the callback clears isSaving and
                    // calls StartTakeoff.
                    SystemsManager.Instance.SaveSystem.AutoSave(true, () =>
                    {
                        state.hasSavedThisFrame = false;
                        isSaving = false;
                        StartTakeoff();
                    });
                    IsInAir = true;
                }
                else if (framesSinceLoad >= 1)
                {
                    state.hasSavedThisFrame = false;
                    
                    StartTakeoff();
                    framesSinceLoad = 0;
                }
                else
                {
                    ++framesSinceLoad;
                }
            }
            
            if (weightDirty)
                RecalcWeight();
            
            if (carryDirty)
                RecalcCarryWeight();
        }
        
        /// <summary>
        /// This skips the weight check and the fuel payment. Full progress sends the next Simulate
        /// straight to the player check and save.
        /// </summary>
        public void ForceImmediateLaunch()
        {
            if (state.startedLaunch)
                return;
           
            state.startedLaunch = true;
            state.takeoffProgress = 1;
        }
        public void CancelLaunch()
        {
            state.startedLaunch = false;
            state.takeoffProgress = 0;
            
            // Half the current TakeoffCosts is refunded, using integer division: a cost of 7
            // refunds 3.
            GiveFuel(TakeoffCosts / 2);
        }

        public void StartLaunch()
        {
            if (state.startedLaunch)
                return;

            // This compares the cached values, which only refresh when Simulate handles the dirty
            // flags.
            if (TotalWeight > CarryWeight)
            {
                GameUtils.ShowErrorMessageWithSound(TextUtils.GetText("messages.error.tooheavy"), "error");
                return;
            }

            // When there is not enough fuel, this returns without showing any message.
            if (!ConsumeFuel(TakeoffCosts))
            {
                return;
            }

            state.startedLaunch = true;
            state.takeoffProgress = 0;
        }

        public float GetObjWeight(MapObject obj)
        {
            return StatModifiersManager.Instance.ApplyModifiers(obj.Type.Weight, obj, buildingWeightModifier, obj.Type.ModifierSpecifiers);
        }
        
        public float GetCarryCapacity(MapObjectComponentLauncher launcher)
        {
            return StatModifiersManager.Instance.ApplyModifiers(launcher.CarryWeightBase, launcher.MapObject, carryWeightModifier, launcher.MapObject.Type.ModifierSpecifiers);
        }

        public int GetLaunchCosts(MapObjectComponentLauncher launcher)
        {
            // The modified cost is rounded for each launcher here, before RecalcCarryWeight sums
            // it.
            return Mathf.RoundToInt(StatModifiersManager.Instance.ApplyModifiers(launcher.TakeoffCosts, launcher.MapObject, launchCostsModifier, launcher.MapObject.Type.ModifierSpecifiers) );
        }

        public void TakeoffComplete()
        {
            // remove enemy-blockers
            var blockerType = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectEnemyBlocker);
            // The objects are copied to an array first, because removing them changes the
            // collection that is being read.
            foreach (var blocker in map.ObjectsManager.GetObjectsOfType(blockerType).ToArray())
            {
                map.RemoveMapObject(blocker);
            }
            
            DestinationSelectWindowScript.StartFlightProcedure();
        }

        #region protected

        protected void AddLauncher(MapObjectComponentLauncher component)
        {
            launchers.Add(component);
            carryDirty = true;
        }
        protected void RemoveLauncher(MapObjectComponentLauncher component)
        {
            launchers.Remove(component);
            carryDirty = true;
        }


        protected void StartTakeoff()
        {
            isGoBackMessageShown = false;
            state.takeoffProgress = 0;
            state.startedLaunch = false;
            state.waitForPlayerTime = 0;

            // remove enemies
            var enemiesInCity = new HashSet<Unit>();
            foreach (var enemy in map.UnitsManager.Units)
                if (enemy.Type.IsEnemy && map.CityAreaManager.IsCityTile(enemy.GridPosition))
                    enemiesInCity.Add(enemy);
            // The search moves in four directions only and accepts any tile outside the city area.
            var searcher = new MapSearcher(map.Size).SetAllowDiagonal(false).SetValidFunc((x, y) => !map.CityAreaManager.IsCityTile(x, y));
            foreach (var ene in enemiesInCity)
            {
                // Each enemy on a city tile is moved to the nearest non-city tile.
                ene.SetPosition(searcher.GetClosestValidNeighbor(ene.GridPosition).ToWorldCenter());
            }
            
            // create enemy blockers
            var blockerType = TypesManager.GetByKeyWithNull<MapObjectType>(ConfigConstants.ObjectEnemyBlocker);
            foreach (var pos in map.CityAreaManager.CityTiles)
            {
                // A blocker object is placed on every city tile; TakeoffComplete removes them all
                // by type.
                map.ObjectsManager.AddObject(blockerType.CreateObjectState(pos.ToWorldCenter(), 0));
            }
            
            SystemsManager.Instance.MapManager.DisplayedMapScript.FlightDisplay.AnimateTakeoff();
            IsInAir = true;
        }

        protected bool CheckPlayerInCity()
        {
            // This uses the city area of the map the player unit is on, tested at the player's
            // grid position.
            if (!PlayerCharacter.Instance.PlayerUnit.MapInstance.CityAreaManager.IsCityTile(PlayerCharacter.Instance.Position.ToGridPosition()))
            {
                if (!isGoBackMessageShown)
                {
                    SplashMessageSystem.Instance.ShowWarningSplash(
                        TextUtils.GetText("hud.warnings.go-to-city.title"),
                        TextUtils.GetText("hud.warnings.go-to-city.text"),
                        "go-to-city");
                    isGoBackMessageShown = true;
                }

                return false;
            }
            return true;
        }

        protected void OnObjectAdded(MapObject obj)
        {
            // Whether an object counts toward weight is decided once, from its centre tile at the
            // time it is added.
            if (map.CityAreaManager.IsCityTile(obj.CenterPosition.ToGridPosition()))
            {
                cityObjects.Add(obj);
                weightDirty = true;
            }
        }

        protected void OnObjectRemoved(MapObject obj)
        {
            if (cityObjects.Contains(obj))
            {
                cityObjects.Remove(obj);
                weightDirty = true;
            }
        }

        protected void RecalcWeight()
        {
            float totW = 0;
            foreach (var obj in cityObjects)
            {
                totW += GetObjWeight(obj);
            }
            // The weights are summed as floats and only the total is rounded.
            TotalWeight = Mathf.RoundToInt(totW);
            CheckTutorial();
            weightDirty = false;
        }

        protected void RecalcCarryWeight()
        {
            float totC = 0;
            float totCosts = 0;
            foreach (var l in launchers)
            {
                totC += GetCarryCapacity(l);
                totCosts += GetLaunchCosts(l);
            }
            CarryWeight = Mathf.RoundToInt(totC);
            TakeoffCosts = Mathf.RoundToInt(totCosts);
            CheckTutorial();
            carryDirty = false;
        }
        
        
        protected void CheckTutorial()
        {
            // Carry Capacity Tutorial
            if (CarryWeight > 0 && CarryWeight - TotalWeight < CarryDifferenceForTutorial)
            {
                SystemsManager.Instance.PlayerMissionsSystem.EnqueueMission("carrycapacity");
            }
        }

        /// <summary>
        /// The entity argument is ignored, so any change to one of these modifier types marks the
        /// matching totals dirty.
        /// </summary>
        protected void OnModifierChanged(StatModifierType modifier, MapEntity entity)
        {
            if (modifier == buildingWeightModifier)
            {
                weightDirty = true;
            }
            if (modifier == carryWeightModifier || modifier == launchCostsModifier)
            {
                carryDirty = true;
            }
        }
        #endregion
    }
}
