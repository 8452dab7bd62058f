// Stand-in for the Unity 6 player loop: the host (example/ or a test) drives it frame by frame.
// Life cycle as the engine's: Awake/OnEnable when an object first goes live, Start before the first
// Update, FixedUpdate at a fixed step, Update, coroutines, LateUpdate, destroys at the end of the frame.
using System;
using Object = UnityEngine.Object;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Engine
    {
        static readonly List<Component> s_Registered = new List<Component>();
        static readonly List<(Object target, float time)> s_PendingDestroy = new List<(Object, float)>();
        static readonly List<Func<bool>> s_Tickers = new List<Func<bool>>();
        static readonly List<Func<bool>> s_LateTickers = new List<Func<bool>>();
        static readonly Dictionary<string, Action<Scene>> s_SceneBuilders = new Dictionary<string, Action<Scene>>();
        static int s_Sequence;
        static float s_FixedAccumulator;

        /// <summary>Each line a player would see: scene loads, shown texts, logs, sounds.</summary>
        public static event Action<string> Output;

        /// <summary>Exceptions and errors logged while running, for tests to check.</summary>
        public static readonly List<string> Errors = new List<string>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>True while a FixedUpdate runs: Time.deltaTime then gives the fixed step.</summary>
        internal static bool InFixedStep;

        public static void Print(string line) => Output?.Invoke(line);

        public static void RegisterScene(string name, Action<Scene> builder) => s_SceneBuilders[name] = builder;

        internal static Action<Scene> GetSceneBuilder(string name) => s_SceneBuilders.TryGetValue(name, out var b) ? b : null;

        /// <summary>Runs the game's RuntimeInitializeOnLoadMethods and opens the first scene.</summary>
        public static void Boot(Assembly gameAssembly, string firstScene)
        {
            SceneData.Active = new SceneData(firstScene);
            // Only three load types run in this stub, whereas Unity also runs
            // AfterAssembliesLoaded and BeforeSplashScreen methods between SubsystemRegistration
            // and BeforeSceneLoad.
            RunInitializers(gameAssembly, RuntimeInitializeLoadType.SubsystemRegistration);
            RunInitializers(gameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadSceneNow(firstScene, LoadSceneMode.Single, SceneData.Active);
            RunInitializers(gameAssembly, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInitializers(Assembly assembly, RuntimeInitializeLoadType when)
        {
            foreach (Type type in assembly.GetTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (attribute != null && attribute.loadType == when)
                        Guard(() => method.Invoke(null, null));
                }
            }
        }

        /// <summary>Clears every scene, object, timer and registry: a fresh engine for the next test.</summary>
        public static void Reset()
        {
            foreach (SceneData scene in SceneData.Loaded.Append(SceneData.DontDestroy).ToArray())
            {
                foreach (GameObject root in scene.Roots.ToArray())
                    DestroyNow(root);
            }
            SceneData.ResetAll();
            s_Registered.Clear();
            s_PendingDestroy.Clear();
            s_Tickers.Clear();
            s_LateTickers.Clear();
            Coroutines.Clear();
            SceneManager.ClearPending();
            Errors.Clear();
            InputHost.Reset();
            Output = null;
            Resources.Clear();
            QuitRequested = false;
            s_FixedAccumulator = 0f;
            Time.ResetClock();
        }

        /// <summary>Adds a callback run every frame after Update until it returns false.</summary>
        public static void AddTicker(Func<bool> tick) => s_Tickers.Add(tick);

        /// <summary>Adds a callback run every frame after LateUpdate until it returns false.</summary>
        public static void AddLateTicker(Func<bool> tick) => s_LateTickers.Add(tick);

        public static GameObject CreatePrefab(string name) => new GameObject(name, new Transform());

        /// <summary>Runs one frame of <paramref name="deltaTime"/> real seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            InputHost.ApplyFrame();
            SceneManager.ProcessPending();
            RunStarts();

            s_FixedAccumulator += Time.deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                InFixedStep = true;
                Send(MessageKind.FixedUpdate);
                PhysicsWorld.Step(Time.fixedDeltaTime);
                InFixedStep = false;
                Coroutines.Resume(CoroutinePhase.FixedUpdate);
            }

            Send(MessageKind.Update);
            Coroutines.Resume(CoroutinePhase.Update);
            RunTickers(s_Tickers);
            Send(MessageKind.LateUpdate);
            RunTickers(s_LateTickers);
            Coroutines.Resume(CoroutinePhase.EndOfFrame);
            // Destroys run here after the end-of-frame coroutines, so those coroutines still see
            // objects destroyed this frame, whereas Unity finishes the destroys after the Update
            // loop, before rendering and so before WaitForEndOfFrame resumes.
            ProcessDestroys();
        }

        static void RunTickers(List<Func<bool>> tickers)
        {
            Func<bool>[] snapshot = tickers.ToArray();
            tickers.Clear();
            foreach (Func<bool> tick in snapshot)
            {
                bool keep = false;
                Guard(() => keep = tick());
                if (keep)
                    tickers.Add(tick);
            }
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (Component c in s_Registered.ToArray())
                {
                    if (c.Started || !c.EnabledState || c.IsDestroyed || !c.gameObject.IsLive)
                        continue;
                    c.Started = true;
                    any = true;
                    Messages table = Messages.For(c.GetType());
                    if (table.Start == null)
                        continue;
                    object result = null;
                    Guard(() => result = table.Start.Invoke(c, null));
                    if (result is IEnumerator routine && c is MonoBehaviour mono && mono.gameObject.IsLive)
                        mono.StartCoroutine(routine);
                }
            }
        }

        static void Send(MessageKind kind)
        {
            foreach (Component c in s_Registered.ToArray())
            {
                if (!c.Started || !c.EnabledState || c.IsDestroyed)
                    continue;
                MethodInfo method = Messages.For(c.GetType()).Get(kind);
                if (method != null)
                    Guard(() => method.Invoke(c, null));
            }
        }

        /// <summary>Calls a message such as OnTriggerEnter2D on every enabled behaviour of an object.</summary>
        public static void SendMessage(GameObject target, string message, object argument)
        {
            if (target == null || !target.IsLive)
                return;
            foreach (Component c in target.Components.ToArray())
            {
                // Disabled behaviours are skipped in this stub, whereas Unity also sends trigger
                // and collision messages to disabled MonoBehaviours, so that such a message can
                // enable them.
                if (!c.EnabledState || c.IsDestroyed)
                    continue;
                MethodInfo method = Messages.For(c.GetType()).Find(message);
                if (method != null)
                    Guard(() => method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { argument }));
            }
        }

        /// <summary>Runs an engine callback the way the engine does: an exception is logged, not thrown.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void OnComponentAdded(Component component)
        {
            if (component.gameObject.IsLive)
                Activate(new List<Component> { component });
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!behaviour.gameObject.IsLive || !behaviour.Awoken)
                return;
            if (behaviour.enabled && !behaviour.EnabledState)
            {
                behaviour.EnabledState = true;
                Call(behaviour, MessageKind.OnEnable);
            }
            else if (!behaviour.enabled && behaviour.EnabledState)
            {
                behaviour.EnabledState = false;
                Call(behaviour, MessageKind.OnDisable);
            }
        }

        /// <summary>Called after anything that may change whether <paramref name="go"/> runs its scripts.</summary>
        internal static void OnLiveChanged(GameObject go, bool wasLive)
        {
            bool isLive = go.IsLive;
            if (isLive == wasLive)
                return;
            if (isLive)
                Activate(CollectSubtree(go, onlyLive: true));
            else
                Deactivate(go);
        }

        internal static void ActivateScene(SceneData scene)
        {
            var all = new List<Component>();
            foreach (GameObject root in scene.Roots.ToArray())
                all.AddRange(CollectSubtree(root, onlyLive: true));
            Activate(all);
        }

        static List<Component> CollectSubtree(GameObject go, bool onlyLive)
        {
            var list = new List<Component>();
            void Walk(GameObject g)
            {
                if (onlyLive && !g.activeSelf)
                    return;
                list.AddRange(g.Components);
                foreach (Transform child in g.transform.Children.ToArray())
                    Walk(child.gameObject);
            }
            Walk(go);
            return list;
        }

        static void Activate(List<Component> components)
        {
            foreach (Component c in components.OrderBy(ExecutionOrder.Of).ToList())
            {
                if (c.IsDestroyed || !c.gameObject.IsLive)
                    continue;
                if (!c.Awoken)
                {
                    c.Awoken = true;
                    Register(c);
                    Call(c, MessageKind.Awake);
                }
                if (c.IsEnabledFlag && !c.EnabledState && c.gameObject.IsLive && !c.IsDestroyed)
                {
                    c.EnabledState = true;
                    Call(c, MessageKind.OnEnable);
                }
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in CollectSubtree(go, onlyLive: false))
            {
                if (c.EnabledState)
                {
                    c.EnabledState = false;
                    Call(c, MessageKind.OnDisable);
                }
                if (c is MonoBehaviour mono)
                    Coroutines.StopAll(mono);
            }
        }

        static void Register(Component c)
        {
            int order = ExecutionOrder.Of(c);
            c.Sequence = ++s_Sequence;
            int index = s_Registered.Count;
            while (index > 0 && ExecutionOrder.Of(s_Registered[index - 1]) > order)
                index--;
            s_Registered.Insert(index, c);
        }

        static void Call(Component c, MessageKind kind)
        {
            MethodInfo method = Messages.For(c.GetType()).Get(kind);
            if (method != null)
                Guard(() => method.Invoke(c, null));
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            s_PendingDestroy.Add((target, Time.time + Math.Max(0f, delay)));
        }

        static void ProcessDestroys()
        {
            var due = s_PendingDestroy.Where(p => p.time <= Time.time).ToList();
            s_PendingDestroy.RemoveAll(p => p.time <= Time.time);
            foreach (var (target, _) in due)
                DestroyNow(target);
        }

        internal static void DestroyNow(Object target)
        {
            if (target == null)
                return;
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    DestroyGameObject(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    target.IsDestroyed = true;
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.IsLive)
                Deactivate(go);
            List<Component> all = CollectSubtree(go, onlyLive: false);
            foreach (Component c in all)
            {
                if (c.Awoken)
                    Call(c, MessageKind.OnDestroy);
            }
            foreach (Component c in all)
                Forget(c);
            void MarkTree(GameObject g)
            {
                g.IsDestroyed = true;
                foreach (Transform child in g.transform.Children)
                    MarkTree(child.gameObject);
            }
            MarkTree(go);
            Transform parent = go.transform.parent;
            if (parent != null)
                parent.Children.Remove(go.transform);
            else
                SceneData.RemoveRoot(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c.EnabledState)
            {
                c.EnabledState = false;
                Call(c, MessageKind.OnDisable);
            }
            if (c.Awoken)
                Call(c, MessageKind.OnDestroy);
            Forget(c);
            c.gameObject.Components.Remove(c);
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour mono)
            {
                Coroutines.StopAll(mono);
                mono.CancelDestroyToken();
            }
            c.IsDestroyed = true;
            s_Registered.Remove(c);
        }
    }

    internal enum MessageKind
    {
        Awake,
        OnEnable,
        Start,
        FixedUpdate,
        Update,
        LateUpdate,
        OnDisable,
        OnDestroy
    }

    /// <summary>The engine's messages of a type, found by name, private ones too, the nearest override first.</summary>
    internal sealed class Messages
    {
        static readonly Dictionary<Type, Messages> s_Cache = new Dictionary<Type, Messages>();
        readonly Type _type;
        readonly MethodInfo[] _byKind;
        readonly Dictionary<string, MethodInfo> _byName = new Dictionary<string, MethodInfo>();

        public MethodInfo Start => _byKind[(int)MessageKind.Start];

        Messages(Type type)
        {
            _type = type;
            _byKind = Enum.GetNames(typeof(MessageKind)).Select(Find).ToArray();
        }

        public static Messages For(Type type)
        {
            if (!s_Cache.TryGetValue(type, out Messages table))
            {
                table = new Messages(type);
                s_Cache[type] = table;
            }
            return table;
        }

        public MethodInfo Get(MessageKind kind) => _byKind[(int)kind];

        public MethodInfo Find(string name)
        {
            if (_byName.TryGetValue(name, out MethodInfo found))
                return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = _type; t != null && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract);
                if (found != null)
                    break;
            }
            _byName[name] = found;
            return found;
        }
    }

    internal static class ExecutionOrder
    {
        static readonly Dictionary<Type, int> s_Cache = new Dictionary<Type, int>();

        public static int Of(Component c)
        {
            Type type = c.GetType();
            if (!s_Cache.TryGetValue(type, out int order))
            {
                // Only the DefaultExecutionOrder attribute sets the order in this stub, whereas
                // Unity also takes orders set in the project's Script Execution Order settings.
                order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                s_Cache[type] = order;
            }
            return order;
        }
    }
}
