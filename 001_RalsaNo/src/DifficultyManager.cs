/*
 * Turns the difficulty section of the game config into selectable settings and applies the chosen
 * ones to a game. DifficultySetting reads one setting's possible values and its default.
 * DifficultySettingValue carries the modifiers, score points and starting items of one choice.
 * DifficultyManager resolves the saved State, which maps each setting id to a chosen value key,
 * into those values. It activates their modifiers on construction, computes the score multiplier,
 * and later hands out starting items once through ActivateDifficultyPostInitialization.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo {
    public class DifficultySetting : ICreateFromConfig {
        public Dictionary<string, DifficultySettingValue> possibleValues;
        public string defaultValue;

        public DifficultySetting(ConfigEntity config) {
            // Each child of "values" becomes one option, keyed by its config key.
            this.possibleValues = config.GetChild("values").GetChildEntities().ToDictionary(x => x.Key, x => new DifficultySettingValue(x));
            this.defaultValue = GetDefaultFromDifficultyConfig(config);
        }

        public static string GetDefaultFromDifficultyConfig(ConfigEntity config) {
            // Falls back to "normal" when the setting has no "default" entry.
            return config.GetValueOrDefault("default", "normal");
        }
    }

    public class DifficultySettingValue : ICreateFromConfig {
        public ModifierSet modifiers;
        public float scorePoints;
        public Inventory startItems;
        public string valueKey;

        public DifficultySettingValue(ConfigEntity config) {
            this.valueKey = config.Key;
            // With allowNull the option may have no modifiers, leaving this field null; GetHover
            // checks for that.
            this.modifiers = ModifierSet.CreateFromParentConfig(config, config.ConfigPath, allowNull: true);
            this.scorePoints = config.GetValue<float>("score-points");
            this.startItems = GameUtils.ParseInventory(config, "start-items");
        }

        public string GetHover(string settingId) {
            var str = new MyStringBuilder();

            // For setting "ironman" and value "hard" the key is
            // "difficulty.settings.ironman.options-desc.hard"; its text is shown only if that key
            // exists.
            var additionalText = "difficulty.settings." + settingId + ".options-desc." + this.valueKey;
            if (TextUtils.HasKey(additionalText)) {
                str.AddTextNextParagraph(TextUtils.GetText(additionalText));
            }

            if (this.modifiers != null) {
                str.AddTextNextParagraph(this.modifiers.DescWithUnlocks);
            }

            if (this.startItems.TypesCount > 0) {
                str.AddTextNextParagraph(TextUtils.GetText("difficulty.start-items"));
                str.AddTextNextLine(this.startItems.ToString());
            }

            return str.ToString();
        }
    }

    public class DifficultyManager {
        [Serializable]
        public class State {
            public Dictionary<string, string> difficultySettings = new Dictionary<string, string>();
            /// <summary>
            /// Saved flag so starting items are granted only once per game, even across reloads.
            /// </summary>
            public bool gaveStartingItems;

            public bool IsIronman => this.difficultySettings.GetOrDefault("ironman") == "hard";
        }

        public static DifficultyManager Instance { get; protected set; }

        public float Multiplier { get; protected set; }

        protected State state;

        protected ModifiersManager modifiersManager;

        protected Dictionary<string, DifficultySettingValue> difficultySettings;

        public DifficultyManager(State state, ModifiersManager modifiersManager) {
            this.state = state;
            this.modifiersManager = modifiersManager;

            this.difficultySettings = GetSelectedDifficulties(state);
            this.ActivateDifficultyModifiers();

            this.Multiplier = GetScoreMultiplier(this.difficultySettings);
        }

        public static State CreateDefaultState() {
            var res = new State();
            // Every setting in config gets its default value, so a fresh state names each setting
            // exactly once.
            foreach (var child in GameConfig.Config.GetChild("difficulty.settings").GetChildEntities()) {
                var key = child.Key;
                var value = DifficultySetting.GetDefaultFromDifficultyConfig(child);
                res.difficultySettings[key] = value;
            }
            return res;
        }

        public static Dictionary<string, DifficultySettingValue> GetSelectedDifficulties(State state) {
            var difficulties = GetAllDifficulties();
            // A saved setting id or value key missing from config makes the dictionary indexer
            // throw KeyNotFoundException.
            return state.difficultySettings.ToDictionary(x => x.Key, x => difficulties[x.Key].possibleValues[x.Value]);
        }

        public static Dictionary<string, DifficultySetting> GetAllDifficulties() {
            return GameConfig.Config.GetChild("difficulty.settings").GetChildEntities().ToDictionary(x => x.Key, x => new DifficultySetting(x));
        }

        public static float GetScoreMultiplier(State state) {
            return GetScoreMultiplier(GetSelectedDifficulties(state));
        }

        public static float GetScoreMultiplier(Dictionary<string, DifficultySettingValue> settings) {
            // Score points of all chosen options are summed and the sum is looked up in the
            // "difficulty.score-modifiers" ranges; for example options worth 1 and 2 give the
            // multiplier defined for 3.
            var sum = 0f;
            foreach (var entry in settings) {
                sum += entry.Value.scorePoints;
            }
            var mult = new RangeDefintions<float>(GameConfig.Config.GetChild("difficulty.score-modifiers"));
            return mult.GetValue(sum);
        }

        public void ActivateDifficultyPostInitialization() {
            if (!this.state.gaveStartingItems) {
                // The flag is set before handing out items; each chosen option's items are given
                // with a notification.
                this.state.gaveStartingItems = true;
                foreach (var entry in this.difficultySettings) {
                    GameUtils.GivePlayerItems(entry.Value.startItems, showNotification: true);
                }
            }
        }

        private void ActivateDifficultyModifiers() {
            foreach (var setting in this.difficultySettings) {
                // A null entity with both flags passes every part of the option's modifiers to
                // ModifiersManager, which ignores null modifier sets.
                this.modifiersManager.SetModifiers(null, setting.Value.modifiers, handleGlobal: true, handleNonGlobal: true);
                UnityEngine.Debug.LogFormat("Set difficulty {0} to {1}", setting.Value, setting.Value.valueKey);
            }
        }
    }
}
