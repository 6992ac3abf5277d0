using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
    /// <summary>
    /// Base of every type defined in the config (map objects, items, research...). TypesManager
    /// creates one per child of the section named by TypeConfigKey, gives it its key, id and
    /// config, then calls LoadFromConfig, which subclasses override and start with
    /// base.LoadFromConfig().
    ///
    /// Texts default to the keys "&lt;TypeConfigKey&gt;.&lt;Key&gt;.name" and ".desc" (for
    /// example "items.fuel.name"), looked up on first read unless a subclass sets Name or
    /// Description itself.
    ///
    /// Components are listed under "components", each child naming its class in "class" (or,
    /// without "class", by its key):
    /// "components": { "storage": { "class": "MapObjectComponentStorage", "allow": ["resource"] } }.
    /// TypeComponent classes are built once into TypeComponents. Any other component is an
    /// instance component: every object of the type gets a fresh state for it from
    /// GetInstanceComponentStates (the state class is the component class name plus "State"),
    /// and its nested ComponentConfigData, if the class has one, is kept in componentsConfigs.
    /// A component may list sub-components under its own "components".
    /// </summary>
    public abstract class TypeBase : ITextSlabContent, IIdentifiable, IHasTags
    {
        /// <summary>
        /// An instance component as configured: its classes and where its config lives.
        /// </summary>
        private class InstanceComponentDef
        {
            public Type stateClass;
            public string configPath;
            public string key;
            public List<InstanceComponentDef> subComponents;
        }

        /// <summary>
        /// Component classes of the game by class name, filled on first use.
        /// </summary>
        private static Dictionary<string, Type> componentClasses;

        protected ConfigEntity configEntity;
        protected string _fullDesc;

        private string name;
        private string description;
        private string hover;
        private List<InstanceComponentDef> instanceComponents = new List<InstanceComponentDef>();

        /// <summary>
        /// The config section holding the entries of this type, e.g. "mapobjects".
        /// </summary>
        protected abstract string TypeConfigKey { get; }

        public string Key { get; private set; }
        public int Id { get; private set; }
        public ConfigEntity Config => configEntity;

        public string Name
        {
            get => name ?? (name = TextUtils.GetName(TextKey));
            protected set => name = value;
        }

        public string Description
        {
            get => description ?? (description = TextUtils.HasDesc(TextKey) ? TextUtils.GetDesc(TextKey) : "");
            protected set => description = value;
        }

        /// <summary>
        /// The description with everything the type adds to it (see GenerateFullDescription);
        /// built on first read unless a subclass sets _fullDesc.
        /// </summary>
        public string FullDescription => _fullDesc ?? (_fullDesc = GenerateFullDescription());

        /// <summary>
        /// Hover text of the type, built once by GenerateHoverText.
        /// </summary>
        public virtual string Hover => hover ?? (hover = GenerateHoverText());

        public virtual string TextSlabText => Name;
        public virtual string TextSlabHover => Hover;

        /// <summary>
        /// Set by "no-analytics": keeps this type out of analytics events.
        /// </summary>
        public bool NoAnaltics { get; protected set; }

        /// <summary>
        /// From the "tags" set; empty when none are given.
        /// </summary>
        public HashSet<string> Tags { get; protected set; }

        public TypeEntity TypeComponents { get; private set; }

        /// <summary>
        /// The parsed config data of the instance components, by component class and component
        /// key.
        /// </summary>
        public Dictionary<Type, Dictionary<string, ComponentConfigDataBase>> componentsConfigs = new Dictionary<Type, Dictionary<string, ComponentConfigDataBase>>();

        /// <summary>
        /// The base key of this type's texts, "&lt;TypeConfigKey&gt;.&lt;Key&gt;".
        /// </summary>
        protected string TextKey => $"{TypeConfigKey}.{Key}";

        /// <summary>
        /// TypeConfigKey for TypesManager.
        /// </summary>
        internal string ConfigSectionKey => TypeConfigKey;

        /// <summary>
        /// Called by TypesManager before LoadFromConfig.
        /// </summary>
        internal void Setup(string key, int id, ConfigEntity config)
        {
            Key = key;
            Id = id;
            configEntity = config;
        }

        public virtual void LoadFromConfig()
        {
            NoAnaltics = configEntity.GetValueOrDefault("no-analytics", false);
            Tags = ConfigUtils.ParseSet(configEntity, InfraConfigConstants.PropertyTags);

            TypeComponents = new TypeEntity(this);
            ConfigEntity components = configEntity.GetChild(InfraConfigConstants.PropertyComponents, false);
            if (components != null)
            {
                foreach (ConfigEntity componentConfig in components.GetChildEntities())
                {
                    Type componentClass = GetComponentClass(componentConfig);
                    if (typeof(TypeComponent).IsAssignableFrom(componentClass))
                    {
                        var component = (TypeComponent)Activator.CreateInstance(componentClass, null, TypeComponents, componentConfig);
                        TypeComponents.AddStatelessComponent(component);
                    }
                    else
                    {
                        instanceComponents.Add(CreateInstanceComponentDef(componentClass, componentConfig, true));
                    }
                }
            }
        }

        public bool HasTag(string tag)
        {
            return Tags.Contains(tag);
        }

        public bool HasAnyTag(HashSet<string> tags)
        {
            return tags.Overlaps(Tags);
        }

        /// <summary>
        /// Fresh states for the instance components of a new object of this type, in config
        /// order.
        /// </summary>
        public List<GameComponentState> GetInstanceComponentStates()
        {
            return CreateStates(instanceComponents);
        }

        /// <summary>
        /// Display data of every component: type components first, then the instance components'
        /// config data.
        /// </summary>
        public IEnumerable<DisplayBuilderWidgetData> GetAllComponentsDisplayBuilderData()
        {
            var result = new List<DisplayBuilderWidgetData>();
            foreach (TypeComponent component in TypeComponents.GetComponentsOfType<TypeComponent>())
            {
                List<DisplayBuilderWidgetData> data = component.GetDisplayBuilderData();
                if (data != null)
                {
                    result.AddRange(data);
                }
            }
            foreach (ComponentConfigDataBase configData in componentsConfigs.Values.SelectMany(x => x.Values))
            {
                configData.AddDisplayBuilderData(result);
            }
            return result;
        }

        /// <summary>
        /// The descriptions of every component, one per line, in the same order as
        /// GetAllComponentsDisplayBuilderData; empty when none has one.
        /// </summary>
        public string GetAllComponentsDescriptions()
        {
            var builder = new MyStringBuilder();
            IEnumerable<string> descriptions = TypeComponents.GetComponentsOfType<TypeComponent>().Select(x => x.DescriptionText)
                .Concat(componentsConfigs.Values.SelectMany(x => x.Values).Select(x => x.GetDescriptionText()));
            foreach (string text in descriptions.Where(x => !string.IsNullOrEmpty(x)))
            {
                builder.AddTextNextLine(text);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The description followed by the component descriptions as a new paragraph.
        /// </summary>
        public virtual string GenerateFullDescription()
        {
            var builder = new MyStringBuilder().AddText(Description);
            string componentsText = GetAllComponentsDescriptions();
            if (!string.IsNullOrEmpty(componentsText))
            {
                builder.AddTextNextParagraph(componentsText);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The full description, with extras (e.g. current counts) as a last paragraph.
        /// </summary>
        public virtual string GenerateHoverText(string extras = null)
        {
            var builder = new MyStringBuilder().AddText(FullDescription);
            if (!string.IsNullOrEmpty(extras))
            {
                builder.AddTextNextParagraph(extras);
            }
            return builder.ToString();
        }

        public virtual string GetDescriptionText()
        {
            return Description;
        }

        public override string ToString()
        {
            return $"{GetType().Name}:{Key}";
        }

        /// <summary>
        /// A type stands for its key where a string is expected, e.g. as a dictionary key.
        /// </summary>
        public static implicit operator string(TypeBase type)
        {
            return type?.Key;
        }

        private InstanceComponentDef CreateInstanceComponentDef(Type componentClass, ConfigEntity componentConfig, bool keepConfigData)
        {
            string stateName = componentClass.Name + "State";
            Type stateClass = componentClass.Assembly.GetTypes()
                .FirstOrDefault(x => x.Name == stateName && typeof(GameComponentState).IsAssignableFrom(x))
                ?? throw new LoggedException("Component {0} in {1} has no state class {2}", componentClass.Name, componentConfig.ConfigPath, stateName);

            if (keepConfigData)
            {
                Type configDataClass = FindConfigDataClass(componentClass);
                if (configDataClass != null)
                {
                    if (!componentsConfigs.TryGetValue(componentClass, out Dictionary<string, ComponentConfigDataBase> configs))
                    {
                        configs = new Dictionary<string, ComponentConfigDataBase>();
                        componentsConfigs[componentClass] = configs;
                    }
                    configs[componentConfig.Key] = (ComponentConfigDataBase)Activator.CreateInstance(configDataClass, componentConfig);
                }
            }

            var subComponents = new List<InstanceComponentDef>();
            ConfigEntity subConfigs = componentConfig.GetChild(InfraConfigConstants.PropertyComponents, false);
            if (subConfigs != null)
            {
                foreach (ConfigEntity subConfig in subConfigs.GetChildEntities())
                {
                    subComponents.Add(CreateInstanceComponentDef(GetComponentClass(subConfig), subConfig, false));
                }
            }

            return new InstanceComponentDef
            {
                stateClass = stateClass,
                configPath = componentConfig.ConfigPath,
                key = componentConfig.Key,
                subComponents = subComponents
            };
        }

        private static List<GameComponentState> CreateStates(List<InstanceComponentDef> defs)
        {
            return defs.Select(def => (GameComponentState)Activator.CreateInstance(def.stateClass, new InstanceComponentData
            {
                configPath = def.configPath,
                key = def.key,
                subComponents = CreateStates(def.subComponents)
            })).ToList();
        }

        /// <summary>
        /// The nested ComponentConfigData class of the component class or of its nearest base
        /// that has one.
        /// </summary>
        private static Type FindConfigDataClass(Type componentClass)
        {
            for (Type current = componentClass; current != null; current = current.BaseType)
            {
                Type nested = current.GetNestedType("ComponentConfigData");
                if (nested != null && typeof(ComponentConfigDataBase).IsAssignableFrom(nested))
                {
                    return nested;
                }
            }
            return null;
        }

        private static Type GetComponentClass(ConfigEntity componentConfig)
        {
            if (componentClasses == null)
            {
                componentClasses = new Dictionary<string, Type>();
                foreach (Type type in typeof(TypeBase).Assembly.GetTypes().Where(x => typeof(GameComponent).IsAssignableFrom(x) && !x.IsAbstract))
                {
                    componentClasses[type.Name] = type;
                }
            }
            string className = componentConfig.GetValueOrDefault(InfraConfigConstants.PropertyClass, componentConfig.Key);
            if (!componentClasses.TryGetValue(className, out Type componentClass))
            {
                throw new LoggedException("Unknown component class {0} in {1}", className, componentConfig.ConfigPath);
            }
            return componentClass;
        }
    }
}
