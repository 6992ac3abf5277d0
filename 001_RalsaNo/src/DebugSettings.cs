/*
 * Holds developer toggles and a seed on one component cloned from a prefab loaded through
 * ResourceLoader on first use, and kept across scene loads. The Instance getter creates the copy
 * lazily. Unless the prefab has allowDefaultOnInBuild set, the getter clears the cheat flags and
 * the seed right after cloning, so those fields keep their prefab values only when that flag is
 * on. ResetDebugSettings drops the copy, so the next Instance read clones the prefab again.
 */
using Infrastructure;
using UnityEngine;

namespace RalsaNo {
    public class DebugSettings : MonoBehaviour {
        private static DebugSettings _instance;

        public string scriptPlayerName = "default";
        public bool allowDefaultOnInBuild;
        public bool disableAllOnStart;
        public bool debugStart;
        public bool freeBuildings;
        public bool unlockAllBuildings;
        public bool ignoreUpkeep;
        public bool ignoreAssignments;
        public bool infiniteResources;
        public bool noAbilityCooldown;
        public bool pauseThreatTime;
        public bool removeFogOfWar;
        public bool revealMap;
        public bool autoLoad;
        public bool enableDebugTools;
        public bool instantResearch;
        public bool freeCamera;
        public bool disableAutosave;
        public bool disableTutorial;
        public bool showAttackBar;
        public bool unscaledTimeIsScaled;
        public int seed = 0;

        public static DebugSettings Instance {
            get {
                // Unity's overloaded == also treats a destroyed instance as null, so a copy
                // removed by ResetDebugSettings or by teardown is recreated here.
                if (_instance == null) {
                    _instance = Instantiate(ResourceLoader<DebugSettings>.GetResource("Data", "DebugSettingsPrefab"));
                    DontDestroyOnLoad(_instance);
                    if (!_instance.allowDefaultOnInBuild) {
                        _instance.DisableAll();
                    }
                }
                return _instance;
            }
        }

        public static void ResetDebugSettings() {
            if (_instance != null) {
                Destroy(_instance.gameObject);
                _instance = null;
            }
        }

        /// <summary>
        /// Leaves scriptPlayerName, allowDefaultOnInBuild, disableAllOnStart and
        /// unscaledTimeIsScaled at their prefab values; every other flag becomes false and seed
        /// becomes 0.
        /// </summary>
        private void DisableAll() {
            debugStart = false;
            freeBuildings = false;
            unlockAllBuildings = false;
            ignoreUpkeep = false;
            ignoreAssignments = false;
            infiniteResources = false;
            noAbilityCooldown = false;
            pauseThreatTime = false;
            removeFogOfWar = false;
            revealMap = false;
            autoLoad = false;
            enableDebugTools = false;
            instantResearch = false;
            freeCamera = false;
            disableAutosave = false;
            disableTutorial = false;
            showAttackBar = false;
            seed = 0;
        }
    }
}
