// Stand-in of the Unity engine (not the engine): the runtime that does the engine's part — frames, messages, destroy, scenes, instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

// FieldInfo.IsNotSerialized and TypeAttributes.Serializable read [NonSerialized] and [Serializable], which decide
// what Unity serializes; the obsolescence is about the binary formatter.
#pragma warning disable SYSLIB0050

namespace UnityEngine.StandIn
{
    /// <summary>
    /// The stand-in's runtime, and the API a host program uses in place of the Unity player:
    /// register scene builders, make scene root objects, load a scene, run frames.
    /// <para>
    /// A frame: a requested scene load is done; Time advances by <see cref="FrameStep"/>; Start runs on scripts that
    /// have not started; trigger contacts send their messages (<see cref="Physics"/>); Update; coroutines whose wait
    /// is over resume; LateUpdate; coroutines waiting for the end of the frame resume; destroyed objects go (OnDisable,
    /// OnDestroy); a scene load requested in the frame is done.
    /// </para>
    /// <para>
    /// Messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are methods of those names without
    /// parameters, of any visibility, found on the script's class or its bases. An exception thrown by one is logged
    /// and the frame goes on, as in Unity.
    /// </para>
    /// </summary>
    public static class Engine
    {
        /// <summary>How deep the stand-in fills null serialized references with blank child objects.</summary>
        public const int FillDepth = 6;

        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<(Object target, float time)> delayedDestroy = new List<(Object, float)>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly List<GameObject> builtRoots = new List<GameObject>();
        private static readonly List<MethodInfo> afterSceneLoadMethods = new List<MethodInfo>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageMethods = new Dictionary<(Type, string), MethodInfo>();

        private static readonly object Skip = new object();

        private static string pendingScene;
        private static int suspendMessages;
        private static int prefabDepth;
        private static bool firstSceneLoaded;

        /// <summary>Unscaled length of every frame, in seconds (default 1/60).</summary>
        public static float FrameStep { get; set; } = 1f / 60f;

        /// <summary>Frames run so far.</summary>
        public static int FrameCount { get; private set; }

        /// <summary>True while a frame runs.</summary>
        public static bool InFrame { get; private set; }

        /// <summary>Application.Quit was accepted; Run stops after the current frame.</summary>
        public static bool QuitRequested { get; private set; }

        /// <summary>Name of the scene loaded last (null before the first).</summary>
        public static string ActiveSceneName { get; private set; }

        /// <summary>The folder Resources.Load reads text assets from (default: "Resources" beside the program).</summary>
        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The live scene objects (not prefabs, not destroyed).</summary>
        public static IReadOnlyList<GameObject> SceneGameObjects => sceneObjects;

        internal static GameObject ConstructingOwner { get; private set; }

        internal static bool CreatingPrefab => prefabDepth > 0;

        // ---------------------------------------------------------------- host API

        /// <summary>
        /// Called with each component the stand-in makes for scene or prefab data (a scene root's, or one added to a
        /// placeholder by the reference fill or Resources.Load), before its null references are filled: the host gives
        /// it there what the editor's data gave every component of its kind.
        /// </summary>
        public static Action<Component> DataComponentAdded { get; set; }

        /// <summary>Registers the builder that makes a scene's root objects when the scene loads.</summary>
        public static void RegisterScene(string name, Action build)
        {
            sceneBuilders[name] = build;
        }

        /// <summary>
        /// Makes a scene root object holding the given components (it has a RectTransform). Its serialized reference
        /// fields (public or [SerializeField], of type GameObject, Transform or a component) that are null get blank
        /// child objects holding that type, to <see cref="FillDepth"/> levels; null arrays and lists become empty and null
        /// asset fields (material, sprite...) get blank placeholder assets.
        /// Inside a scene builder, filling, Awake and OnEnable wait until the builder returns, so the builder can set
        /// references between its roots first; outside one they happen at once.
        /// </summary>
        public static GameObject CreateRoot(string name, params Type[] components)
        {
            var root = new GameObject(name, true, true);
            root.SetActiveSelfSilently(false);
            foreach (Type type in components)
            {
                root.AddComponent(type);
            }
            root.SetActiveSelfSilently(true);
            if (suspendMessages > 0)
            {
                builtRoots.Add(root);
            }
            else
            {
                suspendMessages++;
                try
                {
                    FillTree(root);
                }
                finally
                {
                    suspendMessages--;
                }
                ActivateTree(root);
            }
            return root;
        }

        /// <summary>Makes a scene root holding a T (see <see cref="CreateRoot(string, Type[])"/>) and returns the T.</summary>
        public static T CreateRoot<T>(string name) where T : Component => CreateRoot(name, typeof(T)).GetComponent<T>();

        /// <summary>Loads a scene now (outside a frame): what SceneManager.LoadScene does at the end of a frame.</summary>
        public static void LoadScene(string name)
        {
            RequestSceneLoad(name);
            ProcessSceneLoad();
        }

        /// <summary>
        /// Calls the static methods marked [RuntimeInitializeOnLoadMethod] in the assemblies: those of the
        /// AfterSceneLoad kind (the default) after the first scene has loaded, the others now.
        /// </summary>
        public static void RunInitializeOnLoadMethods(params Assembly[] assemblies)
        {
            var now = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type type in types)
                {
                    if (type == null)
                    {
                        continue;
                    }
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute == null)
                        {
                            continue;
                        }
                        if (attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad && !firstSceneLoaded)
                        {
                            afterSceneLoadMethods.Add(method);
                        }
                        else
                        {
                            now.Add((attribute.loadType, method));
                        }
                    }
                }
            }
            now.Sort((a, b) => LoadOrder(a.Item1).CompareTo(LoadOrder(b.Item1)));
            foreach ((RuntimeInitializeLoadType _, MethodInfo method) in now)
            {
                InvokeStatic(method);
            }
        }

        private static int LoadOrder(RuntimeInitializeLoadType type) => type switch
        {
            RuntimeInitializeLoadType.SubsystemRegistration => 0,
            RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
            RuntimeInitializeLoadType.BeforeSplashScreen => 2,
            RuntimeInitializeLoadType.BeforeSceneLoad => 3,
            _ => 4,
        };

        private static void InvokeStatic(MethodInfo method)
        {
            try
            {
                method.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>Runs frames until Application.Quit, or until <paramref name="maxFrames"/> have run; returns the number run.</summary>
        public static int Run(int? maxFrames = null)
        {
            int frames = 0;
            while (!QuitRequested && (maxFrames == null || frames < maxFrames.Value))
            {
                Frame();
                frames++;
            }
            return frames;
        }

        /// <summary>Runs one frame.</summary>
        public static void Frame()
        {
            ProcessSceneLoad();
            InFrame = true;
            FrameCount++;
            Time.BeginFrame(FrameStep);
            try
            {
                RunStarts();
                Physics.SendTriggerMessages();
                RunMessage("Update");
                Coroutines.RunPass();
                RunMessage("LateUpdate");
                Coroutines.RunEndOfFramePass();
                ProcessDestroys();
                ProcessSceneLoad();
            }
            finally
            {
                InFrame = false;
                Input.EndFrame();
                sceneObjects.RemoveAll(go => go.isDestroyed);
                behaviours.RemoveAll(mb => mb.isDestroyed);
            }
        }

        /// <summary>
        /// Destroys every scene object (DontDestroyOnLoad ones too), stops all coroutines and forgets scenes,
        /// pending loads, the quit request and the time scale, so that another run can start in the same process.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (!go.isDestroyed && (object)go.transform.parent == null)
                {
                    DestroyGameObject(go);
                }
            }
            Coroutines.StopAll();
            Physics.ClearContacts();
            sceneObjects.Clear();
            behaviours.Clear();
            startQueue.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            sceneBuilders.Clear();
            builtRoots.Clear();
            afterSceneLoadMethods.Clear();
            pendingScene = null;
            firstSceneLoaded = false;
            QuitRequested = false;
            ActiveSceneName = null;
            Time.timeScale = 1f;
        }

        // ---------------------------------------------------------------- frame phases

        private static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                MonoBehaviour[] due = startQueue.ToArray();
                startQueue.Clear();
                foreach (MonoBehaviour mb in due)
                {
                    if (mb.started || mb.isDestroyed || !mb.enabledNotified)
                    {
                        continue;
                    }
                    mb.started = true;
                    if (Send(mb, "Start") is IEnumerator routine && !mb.isDestroyed && mb.gameObject.activeInHierarchy)
                    {
                        mb.StartCoroutine(routine);
                    }
                }
            }
        }

        private static void RunMessage(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.enabledNotified && !mb.isDestroyed && FindMessage(mb.GetType(), message) != null)
                {
                    Send(mb, message);
                }
            }
        }

        private static void ProcessDestroys()
        {
            for (int i = delayedDestroy.Count - 1; i >= 0; i--)
            {
                if (Time.time >= delayedDestroy[i].time)
                {
                    Object target = delayedDestroy[i].target;
                    delayedDestroy.RemoveAt(i);
                    ScheduleDestroy(target, 0f);
                }
            }
            while (pendingDestroy.Count > 0)
            {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object target in batch)
                {
                    DestroyNow(target);
                }
            }
        }

        // ---------------------------------------------------------------- scenes

        internal static void RequestSceneLoad(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            pendingScene = name;
        }

        private static void ProcessSceneLoad()
        {
            if (pendingScene == null)
            {
                return;
            }
            string name = pendingScene;
            pendingScene = null;

            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (!go.isDestroyed && (object)go.transform.parent == null && !go.dontDestroyOnLoad)
                {
                    DestroyGameObject(go);
                }
            }
            ProcessDestroys();
            // The old scene's objects are gone before the new scene's scripts look for objects.
            sceneObjects.RemoveAll(go => go.isDestroyed);
            behaviours.RemoveAll(mb => mb.isDestroyed);

            Debug.Log($"Loading scene {name}");
            ActiveSceneName = name;
            Time.SceneLoaded();
            builtRoots.Clear();
            suspendMessages++;
            try
            {
                sceneBuilders[name]();
                foreach (GameObject root in builtRoots)
                {
                    FillTree(root);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                suspendMessages--;
                builtRoots.Clear();
            }
            foreach (GameObject go in sceneObjects.ToArray())
            {
                if (!go.isDestroyed && (object)go.transform.parent == null)
                {
                    ActivateTree(go);
                }
            }
            if (!firstSceneLoaded)
            {
                firstSceneLoaded = true;
                foreach (MethodInfo method in afterSceneLoadMethods)
                {
                    InvokeStatic(method);
                }
                afterSceneLoadMethods.Clear();
            }
        }

        internal static void RequestQuit()
        {
            QuitRequested = true;
        }

        // ---------------------------------------------------------------- objects and messages

        internal static void RegisterGameObject(GameObject go)
        {
            sceneObjects.Add(go);
        }

        /// <summary>Makes a component of the type for the owner (its constructor already sees the owner).</summary>
        internal static Component NewComponent(Type type, GameObject owner)
        {
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError($"AddComponent: {type.Name} is not a concrete component type");
                return null;
            }
            GameObject previous = ConstructingOwner;
            ConstructingOwner = owner;
            Component component;
            try
            {
                component = (Component)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                component = (Component)RuntimeHelpers.GetUninitializedObject(type);
                component.EnsureInstanceId();
            }
            finally
            {
                ConstructingOwner = previous;
            }
            component.AttachTo(owner);
            return component;
        }

        internal static void ComponentAdded(Component component)
        {
            GameObject go = component.gameObject;
            if (!(component is MonoBehaviour mb) || !go.inScene)
            {
                return;
            }
            behaviours.Add(mb);
            if (IsLive(go))
            {
                AwakeAndEnable(mb);
            }
        }

        private static bool IsLive(GameObject go) => suspendMessages == 0 && go.inScene && !go.isDestroyed && go.activeInHierarchy;

        internal static void SwapToRectTransform(GameObject go)
        {
            var rectTransform = (RectTransform)NewComponent(typeof(RectTransform), go);
            Transform old = go.transform;
            rectTransform.TakeOver(old);
            go.ReplaceTransform(rectTransform);
            old.isDestroyed = true;
        }

        private static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledNotified && !mb.isDestroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enabledNotified = true;
                if (!mb.started)
                {
                    startQueue.Add(mb);
                }
                Send(mb, "OnEnable");
            }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (mb.enabledNotified)
            {
                mb.enabledNotified = false;
                Send(mb, "OnDisable");
            }
        }

        /// <summary>Awake (first time) and OnEnable for every script that is now active under <paramref name="go"/>.</summary>
        internal static void ActivateTree(GameObject go)
        {
            if (!IsLive(go))
            {
                return;
            }
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour mb && !mb.isDestroyed && go.activeInHierarchy)
                {
                    AwakeAndEnable(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                ActivateTree(child.gameObject);
            }
        }

        /// <summary>OnDisable for every live script under <paramref name="go"/>; their coroutines stop.</summary>
        private static void DeactivateTree(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour mb)
                {
                    Disable(mb);
                    Coroutines.StopAll(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                DeactivateTree(child.gameObject);
            }
        }

        internal static void ActiveInHierarchyChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive || suspendMessages > 0 || !go.inScene || go.isDestroyed)
            {
                return;
            }
            if (isActive)
            {
                ActivateTree(go);
            }
            else
            {
                DeactivateTree(go);
            }
        }

        internal static void ParentChanged(GameObject go, bool wasActive) => ActiveInHierarchyChanged(go, wasActive);

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || behaviour.gameObject == null || !IsLive(behaviour.gameObject))
            {
                return;
            }
            if (mb.enabled)
            {
                AwakeAndEnable(mb);
            }
            else
            {
                Disable(mb);
            }
        }

        /// <summary>Calls a message method if the script's class has one; returns what it returned.</summary>
        private static object Send(MonoBehaviour mb, string message)
        {
            MethodInfo method = FindMessage(mb.GetType(), message);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>
        /// Calls a contact message method taking the other collider (OnTriggerEnter(Collider)...) on each script of the
        /// object, enabled or not, as the physics engine does; an exception thrown by one is logged.
        /// </summary>
        internal static void SendContactMessage(GameObject go, string message, Collider other)
        {
            foreach (Component component in go.components.ToArray())
            {
                MethodInfo method = component is MonoBehaviour mb && !mb.isDestroyed ? FindMessage(mb.GetType(), message, typeof(Collider)) : null;
                try
                {
                    method?.Invoke(component, new object[] { other });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static MethodInfo FindMessage(Type type, string message, Type parameter = null)
        {
            if (messageMethods.TryGetValue((type, message), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, parameter == null ? Type.EmptyTypes : new[] { parameter }, null);
                if (found != null)
                {
                    break;
                }
            }
            messageMethods[(type, message)] = found;
            return found;
        }

        // ---------------------------------------------------------------- destroy

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if ((object)target == null || target.isDestroyed)
            {
                return;
            }
            if (delay > 0f)
            {
                delayedDestroy.Add((target, Time.time + delay));
                return;
            }
            if (target is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (target is GameObject go)
            {
                if (go.pendingDestroy)
                {
                    return;
                }
                go.pendingDestroy = true;
            }
            pendingDestroy.Add(target);
        }

        internal static void DestroyNow(Object target)
        {
            if ((object)target == null || target.isDestroyed)
            {
                return;
            }
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component component:
                    DestroyComponent(component);
                    break;
                default:
                    target.isDestroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.isDestroyed)
            {
                return;
            }
            if (go.inScene && go.activeInHierarchy)
            {
                DeactivateTree(go);
            }
            SendOnDestroy(go);
            go.transform.SetParentRaw(null);
            MarkDestroyed(go);
        }

        private static void SendOnDestroy(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour mb && mb.awoken && !mb.isDestroyed)
                {
                    Send(mb, "OnDestroy");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                SendOnDestroy(child.gameObject);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.isDestroyed = true;
            foreach (Component component in go.components)
            {
                component.isDestroyed = true;
                if (component is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                MarkDestroyed(child.gameObject);
            }
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                if (IsLive(mb.gameObject))
                {
                    Disable(mb);
                }
                if (mb.awoken)
                {
                    Send(mb, "OnDestroy");
                }
                Coroutines.StopAll(mb);
            }
            component.gameObject.components.Remove(component);
            component.isDestroyed = true;
        }

        internal static void MarkDontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if ((object)go == null)
            {
                return;
            }
            if ((object)go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.dontDestroyOnLoad = true;
        }

        // ---------------------------------------------------------------- placeholders and filled references

        /// <summary>A blank prefab: a game object outside the scene (no messages until it is instantiated).</summary>
        internal static GameObject CreatePlaceholderPrefab(string name)
        {
            prefabDepth++;
            try
            {
                return new GameObject(name, true, false);
            }
            finally
            {
                prefabDepth--;
            }
        }

        /// <summary>Adds a component to a placeholder object and fills its null references.</summary>
        internal static Component AddPlaceholderComponent(GameObject go, Type type) => AddPlaceholderComponent(go, type, 0);

        private static Component AddPlaceholderComponent(GameObject go, Type type, int depth)
        {
            if (type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                Debug.LogWarning($"No placeholder can be made of the abstract type {type.Name} ({go.name})");
                return null;
            }
            prefabDepth += go.inScene ? 0 : 1;
            suspendMessages++;
            try
            {
                Component component = go.AddComponent(type);
                if (component != null)
                {
                    DataComponentAdded?.Invoke(component);
                    FillReferences(component, depth);
                }
                return component;
            }
            finally
            {
                suspendMessages--;
                prefabDepth -= go.inScene ? 0 : 1;
            }
        }

        /// <summary>A blank asset of a non-component type (sprite, texture, clip...), named after its path.</summary>
        internal static Object CreatePlaceholderAsset(Type type, string name)
        {
            Object asset;
            try
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                asset = (Object)RuntimeHelpers.GetUninitializedObject(type);
                asset.EnsureInstanceId();
            }
            asset.name = name;
            return asset;
        }

        private static void FillTree(GameObject root)
        {
            foreach (Component component in root.components.ToArray())
            {
                if (!(component is Transform))
                {
                    DataComponentAdded?.Invoke(component);
                    FillReferences(component, 0);
                }
            }
        }

        /// <summary>
        /// Gives each null serialized reference field of the component (GameObject, Transform or a concrete component type,
        /// declared in the game's classes) a blank child object holding that type; a field whose name says "prefab" gets a
        /// blank prefab instead. The new components are filled the same way, down to <see cref="FillDepth"/> levels.
        /// A null serialized array or list becomes an empty one, as Unity's deserialization leaves it, and a null
        /// serialized asset field (material, sprite, audio mixer...) a blank placeholder asset.
        /// </summary>
        private static void FillReferences(Component component, int depth)
        {
            GameObject holder = component.gameObject;
            for (Type t = component.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(field))
                    {
                        continue;
                    }
                    Type fieldType = field.FieldType;
                    if ((fieldType.IsArray || (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>)))
                        && field.GetValue(component) == null)
                    {
                        field.SetValue(component, fieldType.IsArray ? Array.CreateInstance(fieldType.GetElementType(), 0) : Activator.CreateInstance(fieldType));
                        continue;
                    }
                    if (typeof(Object).IsAssignableFrom(fieldType) && fieldType != typeof(GameObject) && !typeof(Component).IsAssignableFrom(fieldType))
                    {
                        if (!(field.GetValue(component) is Object asset && asset) && !fieldType.IsAbstract)
                        {
                            field.SetValue(component, CreatePlaceholderAsset(fieldType, field.Name));
                        }
                        continue;
                    }
                    if (depth >= FillDepth)
                    {
                        continue;
                    }
                    bool isGameObject = fieldType == typeof(GameObject);
                    bool isComponent = typeof(Component).IsAssignableFrom(fieldType);
                    if (!isGameObject && !isComponent)
                    {
                        continue;
                    }
                    if (isComponent && !typeof(Transform).IsAssignableFrom(fieldType) && (fieldType.IsAbstract || fieldType.ContainsGenericParameters))
                    {
                        continue;
                    }
                    if (field.GetValue(component) is Object existing && existing)
                    {
                        continue;
                    }
                    bool asPrefab = field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
                    GameObject child = asPrefab ? CreatePlaceholderPrefab(field.Name) : NewChild(holder, field.Name);
                    Object value;
                    if (isGameObject)
                    {
                        value = child;
                    }
                    else if (typeof(Transform).IsAssignableFrom(fieldType))
                    {
                        value = child.transform;
                    }
                    else
                    {
                        value = AddPlaceholderComponent(child, fieldType, depth + 1);
                    }
                    field.SetValue(component, value);
                }
            }
        }

        private static GameObject NewChild(GameObject parent, string name)
        {
            var child = new GameObject(name, true, parent.inScene);
            child.transform.SetParentRaw(parent.transform);
            return child;
        }

        /// <summary>Unity's rule: public or [SerializeField], not static, not readonly, not [NonSerialized].</summary>
        private static bool IsSerialized(FieldInfo field) =>
            !field.IsInitOnly && !field.IsLiteral && !field.IsNotSerialized
            && (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
            && !typeof(Delegate).IsAssignableFrom(field.FieldType);

        // ---------------------------------------------------------------- instantiate

        /// <summary>
        /// Instantiate: copies a game object (or the game object of a component) with its children and components,
        /// copying serialized field values and pointing references into the original hierarchy at the copy; then
        /// Awake and OnEnable run on the copy if it is active in the scene. Other assets are copied member by member.
        /// </summary>
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)source == null)
            {
                Object asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }

            bool inScene = (object)parent == null || parent.gameObject.inScene;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(source, inScene, map);
            root.name = source.name + "(Clone)";
            root.SetActiveSelfSilently(false);

            Transform rootTransform = root.transform;
            if (position.HasValue)
            {
                rootTransform.SetParentRaw(parent);
                rootTransform.position = position.Value;
                rootTransform.rotation = rotation ?? Quaternion.identity;
            }
            else if ((object)parent != null && !worldPositionStays)
            {
                rootTransform.SetParentRaw(parent);
            }
            else
            {
                rootTransform.position = source.transform.position;
                rootTransform.rotation = source.transform.rotation;
                if ((object)parent != null)
                {
                    rootTransform.SetParent(parent, true);
                }
            }

            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component sourceComponent && !(sourceComponent is Transform))
                {
                    CopyFields(sourceComponent, (Component)pair.Value, map);
                }
            }

            root.SetActiveSelfSilently(source.activeSelf);
            if (inScene)
            {
                ActivateTree(root);
            }
            return original is Component ? map[original] : root;
        }

        private static GameObject CopyTree(GameObject source, bool inScene, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform, inScene);
            copy.SetActiveSelfSilently(source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.transform.CopyLocalFrom(source.transform);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }
                Component copied = NewComponent(component.GetType(), copy);
                copy.components.Add(copied);
                if (component is Behaviour behaviour)
                {
                    ((Behaviour)copied).SetEnabledSilently(behaviour.enabled);
                }
                if (copied is MonoBehaviour mb && inScene)
                {
                    behaviours.Add(mb);
                }
                map[component] = copied;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, inScene, map);
                childCopy.transform.SetParentRaw(copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Copies the serialized fields of a component: for the game's classes the public and [SerializeField] ones,
        /// for the stand-in's own components all of them (what the engine would serialize).
        /// </summary>
        private static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (!engineType && !IsSerialized(field))
                    {
                        continue;
                    }
                    object value = CopyValue(field.GetValue(source), map, 0);
                    if (value != Skip)
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        /// <summary>
        /// A serialized value for the copy: engine objects inside the copied hierarchy map to their copies; plain values
        /// as they are; arrays and lists copied element by element; [Serializable] classes of the game copied field by field.
        /// Anything else is not serialized by the engine: <see cref="Skip"/> leaves the copy's own value.
        /// </summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object engineObject)
            {
                return map.TryGetValue(engineObject, out Object mapped) ? mapped : engineObject;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            if (depth > 8)
            {
                return Skip;
            }
            if (value is Array array)
            {
                if (array.Rank != 1)
                {
                    return Skip;
                }
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object element = array.GetValue(i);
                    object copied = CopyValue(element, map, depth + 1);
                    copy.SetValue(copied == Skip ? element : copied, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object element in (IList)value)
                {
                    object copied = CopyValue(element, map, depth + 1);
                    copy.Add(copied == Skip ? element : copied);
                }
                return copy;
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0 && type.Assembly != typeof(object).Assembly && !type.IsAbstract)
            {
                object copy;
                try
                {
                    copy = Activator.CreateInstance(type, true);
                }
                catch (MissingMethodException)
                {
                    copy = RuntimeHelpers.GetUninitializedObject(type);
                }
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!IsSerialized(field))
                        {
                            continue;
                        }
                        object copied = CopyValue(field.GetValue(value), map, depth + 1);
                        if (copied != Skip)
                        {
                            field.SetValue(copy, copied);
                        }
                    }
                }
                return copy;
            }
            return Skip;
        }
    }
}
