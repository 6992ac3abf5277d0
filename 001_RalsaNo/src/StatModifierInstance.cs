/*
 * Describes one stat change: a stat type, a value, an optional specifier and a global flag. Its
 * identifier string alone decides equality and hashing. Lists are built recursively from a config
 * "stats" block, or copied with a longer identifier prefix so the same modifiers can exist
 * separately per owner.
 */
using Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo {
    public class StatModifierInstance : IModifierInstance {
        public StatModifierType stat;
        public float value;
        public string identifier;
        public string specifier;
        public string text;
        public bool IsGlobal { get; protected set; }

        public const string SpecifierNone = "";

        public static bool IsNone(string specifier) {
            // Both null and SpecifierNone count as no specifier.
            return string.IsNullOrEmpty(specifier);
        }

        public static List<StatModifierInstance> CreateStatsSetFromConfig(ConfigEntity config, string idPrefix) {
            // The "~global" and "~spec" keys are read at each level; a nested block does not
            // inherit its parent's values and falls back to false and SpecifierNone.
            var isGlobal = config.GetValueOrDefault<bool>("~global", false);
            var specifier = config.GetValueOrDefault<string>("~spec", SpecifierNone);

            var res = new List<StatModifierInstance>();
            foreach (var key in config.ChildNames) {
                // Keys starting with ~ are settings, not stats.
                if (key.StartsWith("~")) {
                    continue;
                }
                if (config.HasConfigEntityChild(key)) {
                    res.AddRange(CreateStatsSetFromConfig(config.GetChild(key), idPrefix + "-" + key));
                } else {
                    var val = config.GetValue<float>(key);
                    // Prefix "p", specifier "wood" and key "speed" give identifier "p-wood-speed";
                    // nested blocks first add "-" and their key to the prefix.
                    res.Add(new StatModifierInstance(TypesManager.Instance.GetByKey<StatModifierType>(key), val, specifier, idPrefix + "-" + specifier + "-" + key, isGlobal));
                }
            }
            return res;
        }

        public static List<StatModifierInstance> CopyWithAddedPrefix(IEnumerable<StatModifierInstance> orig, string prefix) {
            if (orig == null) {
                return null;
            }
            return orig.Select(x => new StatModifierInstance(x.stat, x.value, x.specifier, prefix + "-" + x.identifier, x.IsGlobal)).ToList();
        }

        protected static List<StatModifierInstance> CreateSpecificFromConfig(ConfigEntity config, string specifier, string idPrefix, bool isGlobal) {
            var res = new List<StatModifierInstance>();
            foreach (var entry in ConfigUtils.ParseDictionary<float>(config)) {
                res.Add(new StatModifierInstance(TypesManager.Instance.GetByKey<StatModifierType>(entry.Key), entry.Value, specifier, idPrefix + "-" + specifier + "-" + entry.Key, isGlobal));
            }
            return res;
        }

        protected StatModifierInstance(StatModifierType stat, float value, string specifier, string identifier, bool isGlobal) {
            this.stat = stat;
            this.value = value;
            this.specifier = specifier;
            this.identifier = identifier;
            this.IsGlobal = isGlobal;
            // The display text is computed once here from the stat type.
            this.text = this.stat.GetStatText(this);
        }

        public override bool Equals(object obj) {
            if (obj is StatModifierInstance m) {
                return Equals(m);
            }
            return false;
        }
        public bool Equals(StatModifierInstance other) {
            // Only the identifier counts, so two modifiers with the same identifier but different
            // values are equal, and a HashSet keeps just one.
            return this.identifier.Equals(other.identifier);
        }

        public override int GetHashCode() {
            return this.identifier.GetHashCode();
        }
    }
}
