/*
 * Maps logical KeyIds to Unity KeyCodes, starting from a built-in default table and overlaying
 * bindings saved in PlayerPrefs under keys made of _KEY_ plus the KeyId name. The merged table is
 * built on first use and cached. SetKeycode changes both the cache and PlayerPrefs, and ResetKeys
 * clears the saved entries and restores the defaults. InputManager reads bindings through
 * GetKeycode, while the display and configurability helpers describe each binding.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Infrastructure;

namespace RalsaNo {
    public static class KeyBindingUtils {
        private static readonly string KeyBindingIdFormat = "_KEY_{0}";
        private static Dictionary<KeyId, KeyCode> _keyBindings = null;
        private static Dictionary<KeyId, KeyCode> KeyBindings => _keyBindings ??= GetKeyBindings();
        private static HashSet<KeyId> nonConfigurableKeys = new HashSet<KeyId>() { KeyId.Cancel, KeyId.Pause };

        public static KeyCode GetKeycode(KeyId keyId) {
            // A KeyId with neither a default nor a saved binding returns JoystickButton15 instead
            // of throwing.
            return KeyBindings.GetOrDefault(keyId, KeyCode.JoystickButton15);
        }
        public static void SetKeycode(KeyId keyId, KeyCode keyCode) {
            KeyBindings[keyId] = keyCode;
            PlayerPrefs.SetString(string.Format(KeyBindingIdFormat, keyId.ToString()), keyCode.ToString());
        }
        public static void ResetKeys() {
            foreach (var keyId in (KeyId[])Enum.GetValues(typeof(KeyId))) {
                string id = string.Format(KeyBindingIdFormat, keyId.ToString());
                if (PlayerPrefs.HasKey(id)) {
                    PlayerPrefs.DeleteKey(id);
                }
            }
            // The cache is replaced directly rather than nulled, so PlayerPrefs, whose entries
            // were just deleted, is not read again.
            _keyBindings = GetDefaultBindings();
        }
        public static string GetKeyDisplayStr(KeyId key) {
            KeyCode code = GetKeycode(key);
            string str = code.ToString();
            // Example: Alpha1 displays as 1. LeftShift looks up the localised text for
            // keymapping.keys.leftshift and falls back to LeftShift if there is none.
            if (str.StartsWith("Alpha")) {
                return str.Substring("Alpha".Length);
            }
            else {
                string lowerStr = str.ToLower();
                if (TextUtils.HasKeyAndId("keymapping.keys.{0}", lowerStr)) {
                    return TextUtils.GetTextFromKeyAndId("keymapping.keys.{0}", lowerStr);
                }
                return str;
            }
        }
        public static bool IsConfigurable(KeyId keyId) {
            // Cancel and Pause have bindings but always report false, as does any KeyId absent
            // from the table.
            return KeyBindings.ContainsKey(keyId) && !nonConfigurableKeys.Contains(keyId);
        }

        /// <summary>
        /// Built from a fresh default table, so it lists only KeyIds that have a default binding
        /// and ignores entries that exist only in PlayerPrefs.
        /// </summary>
        public static IEnumerable<KeyId> KeysByOrder => GetDefaultBindings().Keys;
        private static Dictionary<KeyId, KeyCode> GetDefaultBindings() {
            // LeftShift is the default for both TransferAll and AddToQueue, so one press matches
            // both.
            return new Dictionary<KeyId, KeyCode>() {
                {KeyId.Up, KeyCode.W},
                {KeyId.Left, KeyCode.A},
                {KeyId.Right , KeyCode.D},
                {KeyId.Down, KeyCode.S},

                {KeyId.Interact, KeyCode.E},
                {KeyId.StrategicView, KeyCode.Space},
                {KeyId.Cancel, KeyCode.Escape},
                {KeyId.Pause, KeyCode.Pause},

                {KeyId.Build, KeyCode.B},
                {KeyId.CopyBuilding, KeyCode.V},
                {KeyId.BuildRails, KeyCode.Y},
                {KeyId.Bulldoze, KeyCode.Delete},
                {KeyId.Move, KeyCode.M},
                {KeyId.EnableDisableBuilding, KeyCode.O},
                {KeyId.PickCarts, KeyCode.P },

                {KeyId.Inventory, KeyCode.I},
                {KeyId.Research, KeyCode.R},
                {KeyId.Crafting, KeyCode.C},
                {KeyId.UsableStorage, KeyCode.T},

                {KeyId.Skills, KeyCode.K},
                {KeyId.Journal, KeyCode.J},
                {KeyId.Gamepedia, KeyCode.Tab},

                {KeyId.Transfer10, KeyCode.LeftControl},
                {KeyId.TransferAll, KeyCode.LeftShift},
                {KeyId.RotateRight, KeyCode.RightBracket},
                {KeyId.RotateLeft, KeyCode.LeftBracket},

                {KeyId.AddToQueue, KeyCode.LeftShift},

                {KeyId.QuickSave, KeyCode.F5},
                {KeyId.QuickLoad, KeyCode.F9},
            };
        }
        private static Dictionary<KeyId, KeyCode> GetKeyBindings() {
            Dictionary<KeyId, KeyCode> keyBindings = GetDefaultBindings();
            foreach (var keyId in (KeyId[])Enum.GetValues(typeof(KeyId))) {
                string id = string.Format(KeyBindingIdFormat, keyId.ToString());
                if (PlayerPrefs.HasKey(id)) {
                    // Enum.Parse throws if the saved text is not a KeyCode name, which aborts
                    // building the whole table.
                    keyBindings[keyId] = (KeyCode)Enum.Parse(typeof(KeyCode), PlayerPrefs.GetString(id));
                }
            }
            return keyBindings;
        }
    }
}
