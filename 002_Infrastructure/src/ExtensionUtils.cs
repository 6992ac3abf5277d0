using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Infrastructure
{
    /// <summary>
    /// Small extension methods on .NET collections and Unity objects used all over the game.
    /// (Random picks from collections are in Utils.)
    /// </summary>
    public static class ExtensionUtils
    {
        /// <summary>
        /// The value stored under key, or defaultValue when there is none. Does not add the key.
        /// </summary>
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default)
        {
            return dict.TryGetValue(key, out TValue value) ? value : defaultValue;
        }

        /// <summary>
        /// The value stored under key, or the result of getDefault when there is none (not added).
        /// </summary>
        public static TValue GetOrDefaultFunc<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, Func<TValue> getDefault)
        {
            return dict.TryGetValue(key, out TValue value) ? value : getDefault();
        }

        /// <summary>
        /// The value stored under key; when there is none, a new TValue is stored and returned.
        /// </summary>
        public static TValue GetOrAddNew<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key) where TValue : new()
        {
            if (!dict.TryGetValue(key, out TValue value))
            {
                value = new TValue();
                dict[key] = value;
            }
            return value;
        }

        /// <summary>
        /// The value stored under key; when there is none, valueToAdd is stored and returned.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue valueToAdd)
        {
            if (!dict.TryGetValue(key, out TValue value))
            {
                value = valueToAdd;
                dict[key] = value;
            }
            return value;
        }

        /// <summary>
        /// The value stored under key; when there is none, the result of create is stored and
        /// returned (create runs only then).
        /// </summary>
        public static TValue GetOrAddFunc<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, Func<TValue> create)
        {
            if (!dict.TryGetValue(key, out TValue value))
            {
                value = create();
                dict[key] = value;
            }
            return value;
        }

        /// <summary>
        /// For a dictionary of sets: removes val from the set under key, and removes the key too
        /// once its set is empty. Returns whether val was found.
        /// </summary>
        public static bool RemoveByKeyAndValWithCleanup<TKey, TValue>(this IDictionary<TKey, HashSet<TValue>> dict, TKey key, TValue val)
        {
            if (!dict.TryGetValue(key, out HashSet<TValue> set))
            {
                return false;
            }
            bool removed = set.Remove(val);
            if (set.Count == 0)
            {
                dict.Remove(key);
            }
            return removed;
        }

        /// <summary>
        /// Splits a dictionary into parallel key and value arrays (for saving); ArraysToDict joins
        /// them again.
        /// </summary>
        public static void ToArrays<TKey, TValue>(this IDictionary<TKey, TValue> dict, out TKey[] keys, out TValue[] values)
        {
            keys = dict.Keys.ToArray();
            values = new TValue[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                values[i] = dict[keys[i]];
            }
        }

        public static Dictionary<TKey, TValue> ArraysToDict<TKey, TValue>(this TKey[] keys, TValue[] values)
        {
            var dict = new Dictionary<TKey, TValue>(keys.Length);
            for (int i = 0; i < keys.Length; i++)
            {
                dict[keys[i]] = values[i];
            }
            return dict;
        }

        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        /// <summary>
        /// Whether the sequence holds exactly one element.
        /// </summary>
        public static bool IsSingle<T>(this IEnumerable<T> source)
        {
            using (var enumerator = source.GetEnumerator())
            {
                return enumerator.MoveNext() && !enumerator.MoveNext();
            }
        }

        /// <summary>
        /// Runs action on every element.
        /// </summary>
        public static void Iterate<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>
        /// A copy of the set, safe to iterate while the original changes.
        /// </summary>
        public static HashSet<T> GetCopy<T>(this HashSet<T> set)
        {
            return new HashSet<T>(set, set.Comparer);
        }

        /// <summary>
        /// Length of the first dimension (x).
        /// </summary>
        public static int SizeX<T>(this T[,] array)
        {
            return array.GetLength(0);
        }

        /// <summary>
        /// Length of the second dimension (y).
        /// </summary>
        public static int SizeY<T>(this T[,] array)
        {
            return array.GetLength(1);
        }

        public static bool IsInBounds<T>(this T[,] array, int x, int y)
        {
            return x >= 0 && y >= 0 && x < array.GetLength(0) && y < array.GetLength(1);
        }

        /// <summary>
        /// Whether two floats differ by no more than epsilon.
        /// </summary>
        public static bool FloatEqual(this float a, float b, float epsilon = 1e-5f)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        /// <summary>
        /// Whether any component is NaN (NaN marks a value left unset in config).
        /// </summary>
        public static bool IsNan(this Vector2 vector)
        {
            return float.IsNaN(vector.x) || float.IsNaN(vector.y);
        }

        public static bool IsNan(this Vector3 vector)
        {
            return float.IsNaN(vector.x) || float.IsNaN(vector.y) || float.IsNaN(vector.z);
        }

        /// <summary>
        /// Destroys every child object of the transform.
        /// </summary>
        public static void DestroyChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Makes action the button's only click handler.
        /// </summary>
        public static void SetOnClick(this Button button, UnityAction action)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(action);
        }

        /// <summary>
        /// Makes action the slider's only value-changed handler.
        /// </summary>
        public static void SetOnValueChanged(this Slider slider, UnityAction<float> action)
        {
            slider.onValueChanged.RemoveAllListeners();
            slider.onValueChanged.AddListener(action);
        }

        /// <summary>
        /// Makes action the toggle's only value-changed handler; a null action leaves it none.
        /// </summary>
        public static void SetOnValueChanged(this Toggle toggle, UnityAction<bool> action)
        {
            toggle.onValueChanged.RemoveAllListeners();
            if (action != null)
            {
                toggle.onValueChanged.AddListener(action);
            }
        }

        public static void SetOnValueChanged(this TMP_InputField inputField, UnityAction<string> action)
        {
            inputField.onValueChanged.RemoveAllListeners();
            inputField.onValueChanged.AddListener(action);
        }

        /// <summary>
        /// Fades a UI object through a CanvasGroup: the given one, else the object's own (added if
        /// it has none).
        /// </summary>
        public static void SetAlpha(this GameObject gameObject, float alpha, CanvasGroup canvasGroup = null)
        {
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            canvasGroup.alpha = alpha;
        }
    }
}
