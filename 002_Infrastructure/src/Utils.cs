using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Infrastructure
{
    /// <summary>
    /// General helpers: logging, random picks by weight, creating objects (by class name, from
    /// prefabs), sprites, small math and collection helpers.
    /// All randomness goes through RandomGenerator's shared source, so it follows the game seed.
    /// </summary>
    public static class Utils
    {
        private static readonly Dictionary<string, Stopwatch> profilers = new Dictionary<string, Stopwatch>();

        private static readonly Dictionary<string, Type> classesByName = new Dictionary<string, Type>();

        /// <summary>
        /// Logs an error with a stack trace without stopping the game. With args, message is a
        /// format string as in string.Format.
        /// </summary>
        public static void LogException(string message, params object[] args)
        {
            Debug.LogException(new LoggedException(message, args));
        }

        /// <summary>
        /// Logs the message with the time since start, for timing things during debugging.
        /// </summary>
        public static void DebugTime(string message)
        {
            Debug.Log($"[{Time.realtimeSinceStartup:0.000}s] {message}");
        }

        /// <summary>
        /// Starts timing a named section; EndProfiler with the same name logs how long it took.
        /// </summary>
        public static void StartProfiler(string name)
        {
            profilers[name] = Stopwatch.StartNew();
        }

        public static void EndProfiler(string name)
        {
            if (profilers.TryGetValue(name, out Stopwatch stopwatch))
            {
                stopwatch.Stop();
                profilers.Remove(name);
                Debug.Log($"{name}: {stopwatch.Elapsed.TotalMilliseconds:0.0} ms");
            }
        }

        /// <summary>
        /// Logs every UI object under the mouse cursor, top first.
        /// </summary>
        public static void DebugUiUnderMouse()
        {
            var pointerData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);
            foreach (var result in results)
            {
                Debug.Log("UI under mouse: " + result.gameObject.name);
            }
        }

        /// <summary>
        /// Wraps a key handler so it does nothing while Control is held (Control+key belongs to
        /// other bindings).
        /// </summary>
        public static Action GetActionIfNotControl(Action action)
        {
            return () =>
            {
                if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
                {
                    action();
                }
            };
        }

        /// <summary>
        /// Runs action once, on the next frame.
        /// </summary>
        public static void RunNextFrame(Action action)
        {
            CoroutineRunner.Instance.StartCoroutine(RunNextFrameRoutine(action));
        }

        private static IEnumerator RunNextFrameRoutine(Action action)
        {
            yield return null;
            action();
        }

        /// <summary>
        /// Places a hover window at the mouse cursor, below and to the right of it, flipping to
        /// the other side where it would leave the screen.
        /// </summary>
        public static void SetHoverPosition(RectTransform rect)
        {
            Vector3 mouse = Input.mousePosition;
            Vector2 size = rect.rect.size * (Vector2)rect.lossyScale;
            float pivotX = mouse.x + size.x > Screen.width ? 1f : 0f;
            float pivotY = mouse.y - size.y < 0f ? 0f : 1f;
            rect.pivot = new Vector2(pivotX, pivotY);
            rect.position = mouse;
        }

        /// <summary>
        /// The heading, in degrees around the vertical axis, of a direction on the ground: 0 for
        /// +z, 90 for +x (the y angle of Unity's euler angles).
        /// </summary>
        public static float AngleFromVector(Vector3 direction)
        {
            return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Interpolates euler angles per axis along the shorter way round.
        /// </summary>
        public static Vector3 LerpEuler(Vector3 from, Vector3 to, float t)
        {
            return new Vector3(Mathf.LerpAngle(from.x, to.x, t), Mathf.LerpAngle(from.y, to.y, t), Mathf.LerpAngle(from.z, to.z, t));
        }

        /// <summary>
        /// Whether two points are the same up to float rounding.
        /// </summary>
        public static bool VectorsEqual(Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude < 1e-8f;
        }

        /// <summary>
        /// Keeps the candidate with the smallest value: replaces best and bestValue when value is
        /// lower.
        /// </summary>
        public static void UpdateMin<T>(T candidate, float value, ref T best, ref float bestValue)
        {
            if (value < bestValue)
            {
                best = candidate;
                bestValue = value;
            }
        }

        /// <summary>
        /// Rounds up with a chance equal to the fraction, so the average result equals value
        /// (2.3 gives 3 three times in ten, else 2).
        /// </summary>
        public static int RoundToRandomInt(float value)
        {
            int floor = Mathf.FloorToInt(value);
            return RandomGenerator.StaticRandomValue() < value - floor ? floor + 1 : floor;
        }

        public static int ParseInt(string text)
        {
            return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Replaces characters that may not appear in a file name with '_'.
        /// </summary>
        public static string MakeValidFilename(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        public static T[] MakeArray<T>(params T[] items)
        {
            return items;
        }

        public static List<T> MakeList<T>(params T[] items)
        {
            return new List<T>(items);
        }

        public static HashSet<T> MakeHashset<T>(params T[] items)
        {
            return new HashSet<T>(items);
        }

        /// <summary>
        /// Whether both dictionaries hold the same keys with equal values.
        /// </summary>
        public static bool AreDictEqual<TKey, TValue>(Dictionary<TKey, TValue> a, Dictionary<TKey, TValue> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }
            var comparer = EqualityComparer<TValue>.Default;
            foreach (var pair in a)
            {
                if (!b.TryGetValue(pair.Key, out TValue other) || !comparer.Equals(pair.Value, other))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The direction index (0-3, as in MapSearcher: up, right, down, left) that leads from source to the
        /// orthogonally adjacent dest, or -1 if they are not adjacent that way.
        /// </summary>
        public static int GetConnectedDirectionFromPositions(GridPosition source, GridPosition dest)
        {
            var offset = dest - source;
            for (int i = 0; i < 4; i++)
            {
                if (MapSearcher.directionOffsets[i] == offset)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The neighbour of pos in direction index (0-3 direct sides, 4-7 diagonals).
        /// </summary>
        public static GridPosition GetPositionFromDirectionIndex(GridPosition pos, int directionIndex)
        {
            return pos + MapSearcher.directionOffsets[directionIndex];
        }

        /// <summary>
        /// A uniformly random element, or defaultValue when there are none.
        /// </summary>
        public static T GetRandomElement<T>(this IEnumerable<T> source, T defaultValue = default)
        {
            var list = source as IList<T> ?? source.ToList();
            if (list.Count == 0)
            {
                return defaultValue;
            }
            return list[RandomGenerator.StaticInt(0, list.Count)];
        }

        /// <summary>
        /// Picks a key with probability proportional to its chance. Keys with chance 0 or less
        /// are never picked; returns default when no key has a positive chance.
        /// chancePower raises every chance to that power first (1 keeps them as they are).
        /// </summary>
        public static T GetRandomByChances<T>(this IDictionary<T, float> chances, float chancePower = 1f)
        {
            if (chancePower == 1f)
            {
                return PickByWeight(chances.Keys, key => chances[key]);
            }
            return PickByWeight(chances.Keys, key => Mathf.Pow(chances[key], chancePower));
        }

        /// <summary>
        /// Picks an element with probability proportional to getChance(element); default when no
        /// element has a positive chance.
        /// </summary>
        public static T GetRandomByChances<T>(this IEnumerable<T> source, Func<T, float> getChance)
        {
            return PickByWeight(source, getChance);
        }

        private static T PickByWeight<T>(IEnumerable<T> source, Func<T, float> getChance)
        {
            var candidates = new List<KeyValuePair<T, float>>();
            float total = 0f;
            foreach (var item in source)
            {
                float chance = getChance(item);
                if (chance > 0f)
                {
                    candidates.Add(new KeyValuePair<T, float>(item, chance));
                    total += chance;
                }
            }
            if (candidates.Count == 0)
            {
                return default;
            }

            float roll = RandomGenerator.StaticFloat(0f, total);
            foreach (var candidate in candidates)
            {
                roll -= candidate.Value;
                if (roll < 0f)
                {
                    return candidate.Key;
                }
            }
            // Float rounding can leave the roll at the very top of the range.
            return candidates[candidates.Count - 1].Key;
        }

        /// <summary>
        /// count picks by chance, where a key can be picked again.
        /// </summary>
        public static List<T> GetMultiByChancesRecurring<T>(IDictionary<T, float> chances, int count)
        {
            var result = new List<T>(count);
            for (int i = 0; i < count; i++)
            {
                result.Add(GetRandomByChances(chances));
            }
            return result;
        }

        /// <summary>
        /// Up to count different keys picked by chance one after another; each picked key leaves
        /// the draw. Fewer when fewer keys have a positive chance.
        /// </summary>
        public static List<T> GetMultiNonRecurringByChances<T>(this IDictionary<T, float> chances, int count)
        {
            var remaining = chances.Where(x => x.Value > 0f).ToDictionary(x => x.Key, x => x.Value);
            var result = new List<T>(count);
            while (result.Count < count && remaining.Count > 0)
            {
                T picked = GetRandomByChances(remaining);
                result.Add(picked);
                remaining.Remove(picked);
            }
            return result;
        }

        /// <summary>
        /// Up to count different elements in random order.
        /// </summary>
        public static List<T> GetMultiNonRecurringRandom<T>(this List<T> list, int count)
        {
            var copy = new List<T>(list);
            copy.RandomizeOrder();
            if (copy.Count > count)
            {
                copy.RemoveRange(count, copy.Count - count);
            }
            return copy;
        }

        /// <summary>
        /// Shuffles the list in place.
        /// </summary>
        public static void RandomizeOrder<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = RandomGenerator.StaticInt(0, i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }

        /// <summary>
        /// Loads Resources/folder/name as a sprite. A missing sprite is logged unless optional,
        /// and gives null.
        /// </summary>
        public static Sprite GetSprite(string folder, string name, bool optional = false)
        {
            return ResourceLoader<Sprite>.GetResource(folder, name, optional);
        }

        /// <summary>
        /// The sprite folder/name; when it is missing, the fallback sprite (from fallbackFolder,
        /// or the same folder). A missing sprite is logged as a warning unless hidden (hidden
        /// entries are never shown, so they need no sprite).
        /// </summary>
        public static Sprite GetSpriteWithFallback(string folder, string name, string fallbackName, string fallbackFolder = null, bool hidden = false)
        {
            Sprite sprite = GetSprite(folder, name, true);
            if (sprite != null)
            {
                return sprite;
            }
            if (!hidden)
            {
                Debug.LogWarning($"Missing sprite {folder}/{name}, using {fallbackName}");
            }
            return GetSprite(fallbackFolder ?? folder, fallbackName);
        }

        /// <summary>
        /// Creates a copy of prefab under parent (at the scene root when parent is null), keeping
        /// the prefab's local position, rotation and scale.
        /// </summary>
        public static T InstantiateChild<T>(this T prefab, Transform parent = null) where T : Object
        {
            return Object.Instantiate(prefab, parent);
        }

        /// <summary>
        /// Adds an image child that covers parent completely, drawn on top of it and letting clicks
        /// through.
        /// </summary>
        public static Image CreateOntopImage(this Transform parent, Sprite sprite, string name = "OnTopImage")
        {
            var imageObject = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)imageObject.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            rect.SetAsLastSibling();

            var image = imageObject.AddComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// Creates an object of the class named className (a class name from config, with or
        /// without namespace) that derives from baseType, passing args to its constructor.
        /// An unknown class is logged and gives default.
        /// </summary>
        public static T InstantiateByClass<T>(string className, Type baseType, params object[] args)
        {
            return InstantiateByClass<T>(className, baseType, args, null, null);
        }

        /// <summary>
        /// As above. When the class is unknown, createDefault (if given) makes the object instead,
        /// without logging. constructorTypes picks the constructor by its parameter types; when
        /// null it is chosen from the arguments.
        /// </summary>
        public static T InstantiateByClass<T>(string className, Type baseType, object[] args, Func<T> createDefault, Type[] constructorTypes)
        {
            Type type = FindClass(className, baseType);
            if (type == null)
            {
                if (createDefault != null)
                {
                    return createDefault();
                }
                LogException("Class {0} deriving from {1} not found", className, baseType.Name);
                return default;
            }

            try
            {
                if (constructorTypes != null)
                {
                    return (T)type.GetConstructor(constructorTypes).Invoke(args);
                }
                return (T)Activator.CreateInstance(type, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows what the constructor itself threw rather than the reflection wrapper.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        private static Type FindClass(string className, Type baseType)
        {
            if (string.IsNullOrEmpty(className))
            {
                return null;
            }
            string cacheKey = baseType.FullName + "|" + className;
            if (classesByName.TryGetValue(cacheKey, out Type cached))
            {
                return cached;
            }

            Type found = null;
            foreach (var assembly in new[] { baseType.Assembly, typeof(Utils).Assembly }.Distinct())
            {
                found = assembly.GetTypes().FirstOrDefault(t =>
                    (t.Name == className || t.FullName == className) && !t.IsAbstract && baseType.IsAssignableFrom(t));
                if (found != null)
                {
                    break;
                }
            }
            classesByName[cacheKey] = found;
            return found;
        }
    }
}
