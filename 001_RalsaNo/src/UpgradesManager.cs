/*
 * Records which building upgrades each map object owns, keyed by the object's EntityId, and keeps
 * their modifiers applied through ModifiersManager while the object exists. Global modifiers apply
 * only while the object is enabled; non-global ones apply whenever it is on the map.
 * disabledObjects remembers objects whose global part is withdrawn, so enable and disable events
 * add or remove it exactly once. ObjectsCached must run after map objects are loaded: it reapplies
 * saved upgrades and only then subscribes to object and disable events.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo {
	public class UpgradesManager {
		[Serializable]
		public class State {
			public Dictionary<uint, HashSet<int>> purchasedUpgrades;

			public State() {
				this.purchasedUpgrades = new Dictionary<uint, HashSet<int>>();
			}
		}

		protected State state;

		protected MapInstance map;

		protected DisabledObjectsSystem disabledSystem;

		/// <summary>
		/// Objects whose upgrades' global modifiers are currently not applied.
		/// </summary>
		protected HashSet<MapObject> disabledObjects = new HashSet<MapObject>();

		public UpgradesManager(MapInstance map, State state) {
			this.state = state;

			this.map = map;
			this.disabledSystem = map.DisableSystem;
		}

		public void ObjectsCached() {
			foreach (var entry in this.state.purchasedUpgrades) {
				var obj = this.map.ObjectsManager.GetObjectById(entry.Key);
				if (obj == null) {
					Utils.LogException($"Couldn't find object with Id {entry.Key} that had an entry in upgrades manager");
					continue;
				}

				var isEnabled = this.disabledSystem.IsObjectEnabled(obj);
				// Disabled objects get only their non-global modifiers and are marked, so a later
				// enable adds the global part.
				this.HandleObjCacheAndDisableStatus(obj, true, isEnabled, true, !isEnabled);
			}

			this.Register();
		}
		public bool IsUpgradeOwned(BuildingUpgradeType upgrade, MapObject obj) {
			return this.state.purchasedUpgrades.GetOrDefault(obj.EntityId)?.Contains(upgrade.Id) ?? false;
		}

		public bool IsAvailable(BuildingUpgradeType upgrade, MapObject obj) {
			return upgrade.IsUnlocked && (upgrade.Prereq == null || this.IsUpgradeOwned(upgrade.Prereq, obj));
		}

		public bool PurchaseUpgrade(BuildingUpgradeType upgrade, MapObject obj) {
			// With the freeBuildings debug setting no cost is taken; otherwise a failed payment
			// returns false and changes nothing.
			if (!DebugSettings.Instance.freeBuildings && !GameUtils.RemoveCostsOrShowError(upgrade.Costs, true)) {
				return false;
			}

			this.AddUpgrade(upgrade, obj);
			SystemsManager.Instance.GameState.gameStats.buildingsUpgraded += 1;
			return true;
		}

		public void AddUpgrade(BuildingUpgradeType upgrade, MapObject obj) {
			var objectWasEnabled = this.disabledSystem.IsObjectEnabled(obj);
			if (!this.state.purchasedUpgrades.ContainsKey(obj.EntityId)) {
				this.state.purchasedUpgrades[obj.EntityId] = new HashSet<int>();
				// A disabled object is marked on its first upgrade, so its global parts stay off
				// until it is enabled.
				if (!objectWasEnabled) {
					this.disabledObjects.Add(obj);
				}
			}
			this.state.purchasedUpgrades[obj.EntityId].Add(upgrade.Id);

			// Only the new upgrade is applied, its global part only if the object is enabled.
			this.CacheUpgrade(upgrade, obj, objectWasEnabled, true);
		}

		public IEnumerable<BuildingUpgradeType> GetAvailableUpgrades(MapObject obj) {
			return TypesManager.Instance.GetAllEntities<BuildingUpgradeType>().Where(x => !this.IsUpgradeOwned(x, obj) && this.IsAvailable(x, obj));
		}

		public IEnumerable<BuildingUpgradeType> GetOwnedUpgrades(MapObject obj) {
			return this.state.purchasedUpgrades.GetOrDefault(obj.EntityId)?.Select(x => TypesManager.GetByIdWithNull<BuildingUpgradeType>(x)) ?? new BuildingUpgradeType[0];
		}

		protected void Register() {
			this.map.ObjectsManager.onObjectRemoved += OnObjectRemoved;
			this.map.ObjectsManager.onObjectAdded += OnObjectAdded;
			this.map.DisableSystem.onObjectEnabled += OnObjectEnabled;
			this.map.DisableSystem.onObjectDisabled += OnObjectDisabled;
		}

		protected void CacheUpgrade(BuildingUpgradeType upgrade, MapObject obj, bool handleGlobal, bool handleNonGlobal) {
			if (upgrade.Modifiers != null) {
				// Cache and uncache pass the same EntityId string, so the sets applied and
				// withdrawn are built alike.
				ModifiersManager.Instance.SetModifiers(obj, upgrade.GetModifiersWithAddedPrefix(obj.EntityId.ToString()), handleGlobal, handleNonGlobal);
			}
		}

		protected void UncacheUpgrade(BuildingUpgradeType upgrade, MapObject obj, bool handleGlobal, bool handleNonGlobal) {
			if (upgrade.Modifiers != null) {
				ModifiersManager.Instance.RemoveModifiers(obj, upgrade.GetModifiersWithAddedPrefix(obj.EntityId.ToString()), handleGlobal, handleNonGlobal);
			}
		}

		protected void OnObjectRemoved(MapObject obj) {
			// Global parts are withdrawn only if they were applied, and the mark is cleared.
			this.HandleObjCacheAndDisableStatus(obj, false, !this.IsObjMarkedDisabled(obj), true, false);
			if (this.map.ObjectsManager.IsMoving) { // keep upgrades until move is over
				return;
			}
			this.state.purchasedUpgrades.Remove(obj.EntityId);
		}

		protected void OnObjectAdded(MapObject obj) {
			// Only objects that still have an entry, such as one being moved, are reapplied.
			if (!this.DoesObjHaveUpgrades(obj)) {
				return;
			}
			var isEnabled = this.disabledSystem.IsObjectEnabled(obj);
			this.HandleObjCacheAndDisableStatus(obj, true, isEnabled, true, !isEnabled);
		}

		protected void OnObjectEnabled(MapObject obj) {
			// Adds just the global parts, and only if the object was marked, then clears the mark;
			// a repeated enable adds nothing.
			HandleObjCacheAndDisableStatus(obj, true, this.IsObjMarkedDisabled(obj), false, false);
		}

		protected void OnObjectDisabled(MapObject obj) {
			// Withdraws just the global parts unless already marked, then marks, so a repeated
			// disable withdraws nothing.
			HandleObjCacheAndDisableStatus(obj, false, !this.IsObjMarkedDisabled(obj), false, true);
		}

		protected bool DoesObjHaveUpgrades(MapObject obj) {
			return this.state.purchasedUpgrades.ContainsKey(obj.EntityId);
		}

		protected bool IsObjMarkedDisabled(MapObject obj) {
			return this.disabledObjects.Contains(obj);
		}

		protected void HandleObjCacheAndDisableStatus(MapObject obj, bool isCache, bool handleGlobal, bool handleNonGlobal, bool shouldBeInDisabledList) {
			if (this.DoesObjHaveUpgrades(obj)) {
				foreach (var upgrade in this.state.purchasedUpgrades[obj.EntityId].Select(x => TypesManager.GetByIdWithNull<BuildingUpgradeType>(x))) {
					if (isCache) {
						this.CacheUpgrade(upgrade, obj, handleGlobal, handleNonGlobal);
					} else {
						this.UncacheUpgrade(upgrade, obj, handleGlobal, handleNonGlobal);
					}
				}
			}
			// The mark is updated even for objects without upgrades.
			if (shouldBeInDisabledList) {
				this.disabledObjects.Add(obj);
			} else {
				this.disabledObjects.Remove(obj);
			}
		}
	}
}
