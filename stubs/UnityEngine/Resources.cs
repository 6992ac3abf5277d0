// Stand-in of the Unity engine (not the engine): Resources. Text assets come from the Resources folder; other assets are blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>An asynchronous engine operation; here every one is done at once.</summary>
    public class AsyncOperation : YieldInstruction
    {
    }

    /// <summary>
    /// Loads assets by path from the game's Resources folder (StandIn.Engine.ResourcesPath, by default the
    /// "Resources" folder beside the running program).
    /// A TextAsset is read from the file path + ".json", ".txt", ".bytes" (or other text extensions), or the exact name;
    /// null when there is no such file. Every other asset is missing art here: a blank placeholder of the asked type
    /// (numbered variants aside, see IsNumberedVariant),
    /// the same object for the same path; for a component type, a prefab game object holding that component.
    /// </summary>
    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv", ".yaml", ".html", ".htm", ".fnt", "" };

        private static readonly Dictionary<string, TextAsset> textAssets = new Dictionary<string, TextAsset>();
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<(string, Type), Object> otherAssets = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (systemTypeInstance != typeof(TextAsset) && IsNumberedVariant(path))
            {
                return null;
            }
            if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object))
            {
                TextAsset text = LoadText(path);
                if (text != null || systemTypeInstance == typeof(TextAsset))
                {
                    return text;
                }
            }
            if (systemTypeInstance == typeof(GameObject) || systemTypeInstance == typeof(Object))
            {
                return LoadPrefab(path);
            }
            if (typeof(Component).IsAssignableFrom(systemTypeInstance))
            {
                GameObject prefab = LoadPrefab(path);
                Component component = prefab.GetComponent(systemTypeInstance);
                if (component == null)
                {
                    component = Engine.AddPlaceholderComponent(prefab, systemTypeInstance);
                }
                return component;
            }
            return LoadOtherAsset(path, systemTypeInstance);
        }

        /// <summary>
        /// The stand-in holds one asset per name: a name that ends in a number of 2 or more right after a letter
        /// ("edge2") is a further variant of an asset, which the missing art does not have, so such a load finds
        /// nothing, as code probing for variants expects.
        /// </summary>
        private static bool IsNumberedVariant(string path)
        {
            string name = Path.GetFileName(path);
            int digits = name.Length;
            while (digits > 0 && char.IsDigit(name[digits - 1]))
            {
                digits--;
            }
            return digits > 0 && digits < name.Length && char.IsLetter(name[digits - 1])
                && int.TryParse(name.Substring(digits), out int number) && number >= 2;
        }

        private static TextAsset LoadText(string path)
        {
            if (textAssets.TryGetValue(path, out TextAsset cached))
            {
                return cached;
            }
            string basePath = Path.Combine(Engine.ResourcesPath, path);
            foreach (string extension in TextExtensions)
            {
                string file = basePath + extension;
                if (File.Exists(file))
                {
                    var asset = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                    textAssets[path] = asset;
                    return asset;
                }
            }
            return null;
        }

        private static GameObject LoadPrefab(string path)
        {
            if (!prefabs.TryGetValue(path, out GameObject prefab) || prefab == null)
            {
                prefab = Engine.CreatePlaceholderPrefab(Path.GetFileName(path));
                prefabs[path] = prefab;
            }
            return prefab;
        }

        private static Object LoadOtherAsset(string path, Type type)
        {
            if (type.IsAbstract || type.IsInterface)
            {
                Debug.LogWarning($"Resources.Load: no placeholder can be made of the abstract type {type.Name} ({path})");
                return null;
            }
            if (!otherAssets.TryGetValue((path, type), out Object asset) || asset == null)
            {
                asset = Engine.CreatePlaceholderAsset(type, Path.GetFileName(path));
                otherAssets[(path, type)] = asset;
            }
            return asset;
        }

        /// <summary>Nothing is held that could be unloaded; finished at once.</summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}
