using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Infrastructure
{
    /// <summary>
    /// Registry of every type defined in the config. Each concrete TypeBase subclass is found by
    /// reflection; its TypeConfigKey names a config section, and every child of that section
    /// becomes one type with the child's key, config and an id from TypeIdsManager. A missing
    /// section gives no types.
    ///
    /// Types are created in the constructor but load their config (LoadFromConfig) only when
    /// first looked up, so a type may refer to others while loading, whatever their order in the
    /// data. A type whose loading throws is logged and left out, as if the data lacked it.
    /// Loading runs game code that uses the static Instance, so SetInstance must be called before
    /// the first lookup.
    /// </summary>
    public class TypesManager
    {
        /// <summary>
        /// The types of one section, in file order.
        /// </summary>
        private class Section
        {
            public Type typeClass;
            public string configKey;
            public List<TypeBase> types = new List<TypeBase>();
            public Dictionary<string, TypeBase> byKey = new Dictionary<string, TypeBase>();
            public Dictionary<int, TypeBase> byId = new Dictionary<int, TypeBase>();
        }

        public static TypesManager Instance { get; private set; }

        public static void SetInstance(TypesManager typesManager)
        {
            Instance = typesManager;
        }

        private readonly TypeIdsManager typeIdsManager;
        private readonly List<Section> sections = new List<Section>();
        private readonly HashSet<TypeBase> loaded = new HashSet<TypeBase>();
        private readonly HashSet<TypeBase> loading = new HashSet<TypeBase>();

        public TypesManager(TypeIdsManager typeIdsManager)
        {
            this.typeIdsManager = typeIdsManager;
            ConfigEntity root = GameSpecificConnector.GameConfig.ConfigManager.config;

            IEnumerable<Type> typeClasses = typeof(TypeBase).Assembly.GetTypes()
                .Where(x => typeof(TypeBase).IsAssignableFrom(x) && !x.IsAbstract && x.GetConstructor(Type.EmptyTypes) != null);
            foreach (Type typeClass in typeClasses)
            {
                var section = new Section
                {
                    typeClass = typeClass,
                    configKey = ((TypeBase)Activator.CreateInstance(typeClass)).ConfigSectionKey
                };
                sections.Add(section);

                ConfigEntity sectionConfig = root.GetChild(section.configKey, false);
                if (sectionConfig == null)
                {
                    continue;
                }
                foreach (ConfigEntity typeConfig in sectionConfig.GetChildEntities())
                {
                    var type = (TypeBase)Activator.CreateInstance(typeClass);
                    type.Setup(typeConfig.Key, typeIdsManager.GetId(section.configKey, typeConfig.Key), typeConfig);
                    section.types.Add(type);
                    section.byKey[type.Key] = type;
                    section.byId[type.Id] = type;
                }
            }
        }

        /// <summary>
        /// The type with the key; throws when there is none.
        /// </summary>
        public T GetByKey<T>(string key) where T : TypeBase
        {
            return (T)GetByKey(typeof(T), key);
        }

        /// <summary>
        /// GetByKey for a type class known only at run time (used by the config conversion).
        /// </summary>
        public TypeBase GetByKey(Type typeClass, string key)
        {
            return FindByKey(typeClass, key) ?? throw new LoggedException("No {0} with key {1}", typeClass.Name, key);
        }

        /// <summary>
        /// The type with the key, or null when there is none (or key is null).
        /// </summary>
        public static T GetByKeyWithNull<T>(string key) where T : TypeBase
        {
            return (T)Instance.FindByKey(typeof(T), key);
        }

        /// <summary>
        /// The type with the id; throws when there is none.
        /// </summary>
        public T GetById<T>(int id) where T : TypeBase
        {
            return (T)FindById(typeof(T), id) ?? throw new LoggedException("No {0} with id {1}", typeof(T).Name, id);
        }

        /// <summary>
        /// The type with the id, or null when the id names no loaded type, e.g. an id from a save
        /// whose key has left the data.
        /// </summary>
        public static T GetByIdWithNull<T>(int id) where T : TypeBase
        {
            return (T)Instance.FindById(typeof(T), id);
        }

        /// <summary>
        /// Every type of class T (subclasses included), in file order.
        /// </summary>
        public IEnumerable<T> GetAllEntities<T>() where T : TypeBase
        {
            var result = new List<T>();
            foreach (Section section in SectionsOf(typeof(T)))
            {
                // Copied because a type that fails to load is removed from the list.
                foreach (TypeBase type in section.types.ToArray())
                {
                    if (EnsureLoaded(section, type))
                    {
                        result.Add((T)type);
                    }
                }
            }
            return result;
        }

        public bool HasEntity<T>(string key) where T : TypeBase
        {
            return FindByKey(typeof(T), key) != null;
        }

        /// <summary>
        /// The key the id was given to, from the saved ids, so it works for keys that have left
        /// the data (check those with HasEntity).
        /// </summary>
        public string GetKeyFromId<T>(int id) where T : TypeBase
        {
            return SectionsOf(typeof(T)).Select(x => typeIdsManager.GetKey(x.configKey, id)).FirstOrDefault(x => x != null);
        }

        /// <summary>
        /// The type with the key in the section named typeConfigKey (e.g. "productions"), or null
        /// when the section or key is unknown or the type is not a T.
        /// </summary>
        public static T GetByClassAndKey<T>(string typeConfigKey, string key) where T : TypeBase
        {
            Section section = Instance.sections.FirstOrDefault(x => x.configKey == typeConfigKey);
            if (section == null || !section.byKey.TryGetValue(key, out TypeBase type) || !Instance.EnsureLoaded(section, type))
            {
                return null;
            }
            return type as T;
        }

        private IEnumerable<Section> SectionsOf(Type typeClass)
        {
            return sections.Where(x => typeClass.IsAssignableFrom(x.typeClass));
        }

        private TypeBase FindByKey(Type typeClass, string key)
        {
            if (key == null)
            {
                return null;
            }
            foreach (Section section in SectionsOf(typeClass))
            {
                if (section.byKey.TryGetValue(key, out TypeBase type) && EnsureLoaded(section, type))
                {
                    return type;
                }
            }
            return null;
        }

        private TypeBase FindById(Type typeClass, int id)
        {
            foreach (Section section in SectionsOf(typeClass))
            {
                if (section.byId.TryGetValue(id, out TypeBase type) && EnsureLoaded(section, type))
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads the type's config on first use. A type asked for again while it is still loading
        /// (two types referring to each other) is returned as loaded so far. Returns false when
        /// loading failed; the type is then removed from its section.
        /// </summary>
        private bool EnsureLoaded(Section section, TypeBase type)
        {
            if (loaded.Contains(type) || loading.Contains(type))
            {
                return true;
            }
            loading.Add(type);
            try
            {
                type.LoadFromConfig();
                loaded.Add(type);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError($"Type {type.Key} in {section.configKey} failed to load and is left out");
                Debug.LogException(e);
                section.types.Remove(type);
                section.byKey.Remove(type.Key);
                section.byId.Remove(type.Id);
                return false;
            }
            finally
            {
                loading.Remove(type);
            }
        }
    }

    /// <summary>
    /// String form of TypesManager.GetByKeyWithNull: itemKey.GetByKeyWithNull&lt;ItemType&gt;().
    /// </summary>
    public static class TypesManagerExtensions
    {
        public static T GetByKeyWithNull<T>(this string key) where T : TypeBase
        {
            return TypesManager.GetByKeyWithNull<T>(key);
        }
    }
}
