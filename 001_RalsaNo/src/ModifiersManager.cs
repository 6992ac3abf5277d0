/*
 * Central entry point that applies and withdraws ModifierSet objects. Stat modifiers go to its own
 * StatModifiersManager, global capacity to the global storage system, unlocks to its
 * UnlocksManager, and skill points into a pending count. DoUpgradePointsAdding later settles that
 * count, and the running total granted so far is saved in State. Per-entity capacity is also
 * recorded so callers can ask what one entity contributes. SetModifiers and RemoveModifiers must
 * be called with matching sets and flags for the totals to return to where they were.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalsaNo {
    public class ModifiersManager {
        [Serializable]
        public class State {
            /// <summary>
            /// Net upgrade points already granted by modifiers, persisted across saves.
            /// </summary>
            public int extraUpgradePoints;

            public State() {
            }
        }

        public static ModifiersManager Instance { get; protected set; }

        public int UpgradePointsToAdd { get; protected set; }

        protected State state;

        protected StatModifiersManager statsManager;

        protected UnlocksManager unlocksManager;

        protected Dictionary<MapEntity, Inventory> globalCapacityPerEntity;

        public ModifiersManager(State state) {
            this.state = state;

            this.statsManager = new StatModifiersManager();
            this.unlocksManager = new UnlocksManager();
            this.globalCapacityPerEntity = new Dictionary<MapEntity, Inventory>();

            ModifiersManager.Instance = this;

            // Starts negative because loading reapplies every modifier set, adding its skill
            // points again. With 3 saved and sets worth 3 reapplied, the pending count ends at 0;
            // sets worth 1 leave -2, so two points are removed.
            this.UpgradePointsToAdd = 0 - state.extraUpgradePoints;
        }

        public void DoUpgradePointsAdding(SkillsManager skillsManager) {
            if (this.UpgradePointsToAdd != 0) {
                Debug.LogFormat("Adding upgrade points from modifiers: " + this.UpgradePointsToAdd);
                if (this.UpgradePointsToAdd > 0) {
                    for (int i = 0; i < this.UpgradePointsToAdd; i++) {
                        skillsManager.GiveUpgradePoint(increaseLevel: false);
                    }
                } else {
                    // Negative counts remove one point per step, counting i down to the pending
                    // value.
                    for (int i = 0; i > this.UpgradePointsToAdd; i--) {
                        skillsManager.RemoveUpgradePoint();
                    }
                }
                // After settling, 3 saved and -2 pending give a saved total of 1.
                this.state.extraUpgradePoints += this.UpgradePointsToAdd;
                this.UpgradePointsToAdd = 0;
            }
        }

        public void SetModifiers(MapEntity entity, ModifierSet modifiers, bool handleGlobal = true, bool handleNonGlobal = true) {
            if (modifiers == null) {
                return;
            }
            if (modifiers.StatModifiers != null) {
                this.statsManager.SetModifiers(entity, modifiers.StatModifiers, handleGlobal, handleNonGlobal);
            }
            // Only stat modifiers honour handleNonGlobal; capacity, unlocks and skill points
            // change only when handleGlobal is true.
            if (handleGlobal) {
                if (modifiers.GlobalCapacityChange != null) {
                    SystemsManager.Instance.globalStorageSystem.AddGlobalCapacity(modifiers.GlobalCapacityChange);
                    // Capacity from a null entity, such as difficulty settings, is added globally
                    // but not tracked per entity.
                    if (entity != null) {
                        this.globalCapacityPerEntity.GetOrAddNew(entity).AddInventory(modifiers.GlobalCapacityChange);
                    }
                }

                if (modifiers.Unlocks != null) {
                    this.unlocksManager.AddUnlock(modifiers.Unlocks);
                }

                this.UpgradePointsToAdd += modifiers.AddedSkillPoints;
            }
        }

        public void RemoveModifiers(MapEntity entity, ModifierSet modifiers, bool handleGlobal = true, bool handleNonGlobal = true) {
            if (modifiers == null) {
                return;
            }
            if (modifiers.StatModifiers != null) {
                this.statsManager.RemoveModifiers(entity, modifiers.StatModifiers, handleGlobal, handleNonGlobal);
            }
            if (handleGlobal) {
                if (modifiers.GlobalCapacityChange != null) {
                    SystemsManager.Instance.globalStorageSystem.RemoveGlobalCapacity(modifiers.GlobalCapacityChange);
                    if (entity != null) {
                        var inv = this.globalCapacityPerEntity.GetOrDefault(entity);
                        inv?.RemoveInventory(modifiers.GlobalCapacityChange);
                        // An entity's record is dropped once its capacity inventory is empty, so
                        // GetGlobalCapacityForEntity returns the default for it afterwards.
                        if (inv != null && inv.IsEmpty) {
                            this.globalCapacityPerEntity.Remove(entity);
                        }
                    }
                }

                if (modifiers.Unlocks != null) {
                    this.unlocksManager.RemoveUnlock(modifiers.Unlocks);
                }

                this.UpgradePointsToAdd -= modifiers.AddedSkillPoints;
            }
        }

        public void ReplaceEntity(MapEntity src, MapEntity dst) {
            this.statsManager.ReplaceEntity(src, dst);
        }

        public Inventory GetGlobalCapacityForEntity(MapEntity entity) {
            return this.globalCapacityPerEntity.GetOrDefault(entity);
        }
    }
}
