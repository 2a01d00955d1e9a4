// Stand-in only: the engine's frame loop with a simulated clock. The host (start/) and the
// tests register scene and prefab builders here and step frames; Unity has no such class.
using System;
using Object = UnityEngine.Object;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static class Engine
    {
        // Build settings: scene names by build index, each with the builder that creates its objects.
        public static readonly List<KeyValuePair<string, Action>> Scenes = new List<KeyValuePair<string, Action>>();
        public static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
        public static event Action<string> Logged;
        public static bool QuitRequested;

        internal const int PersistentHandle = -1;
        internal static int ActiveSceneHandle;
        internal static bool BuildingAsset;
        static int nextHandle = 1;
        static readonly Dictionary<int, string> sceneNames = new Dictionary<int, string>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();
        static readonly List<Action> pendingLoads = new List<Action>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        static readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

        // Runs the action on the frame loop at the start of the next frame (from any thread).
        public static void Post(Action action)
        {
            posted.Enqueue(action);
        }

        // As Unity's, the frame loop's context brings an await begun there back to the frame loop.
        sealed class FrameContext : System.Threading.SynchronizationContext
        {
            public override void Post(System.Threading.SendOrPostCallback d, object state)
            {
                Engine.Post(() => d(state));
            }
        }

        static readonly FrameContext frameContext = new FrameContext();

        public static float TimeNow { get; private set; }
        public static float DeltaTime { get; private set; } = 1f / 30f;
        public static int FrameCount { get; private set; }

        // Frame-scoped input fed by the device stand-in.
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, float> keyHolds = new Dictionary<KeyCode, float>();
        static readonly HashSet<KeyCode> pressQueue = new HashSet<KeyCode>();

        class Routine
        {
            public MonoBehaviour owner;
            public Coroutine handle;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waitingOn;
            public float waitUntil;
        }

        class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public Action action;
            public float due;
            public float repeat;
        }

        // Presses a key for one frame, or holds it for some seconds: GetKeyDown is true during the next frame.
        public static void PressKey(KeyCode key, float seconds = 0f)
        {
            pressQueue.Add(key);
            keyHolds[key] = TimeNow + seconds;
        }

        public static void Log(string message)
        {
            Console.WriteLine(message);
            Logged?.Invoke(message);
        }

        // The player quits: OnApplicationQuit on every live script, Application.quitting, then
        // PlayerPrefs are saved.
        public static void Shutdown()
        {
            // Only OnApplicationQuit is called here; Unity also tears the scene down on quitting
            // and calls OnDisable and OnDestroy on each script, which this stub does not.
            foreach (MonoBehaviour mb in Live())
                Call(mb, "OnApplicationQuit");
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }

        // The player goes to the background for some seconds: OnApplicationPause(true) on every live
        // script, the clock runs on without frames, then OnApplicationPause(false).
        public static void Pause(float seconds)
        {
            foreach (MonoBehaviour mb in Live())
                Call(mb, "OnApplicationPause", true);
            TimeNow += seconds;
            foreach (MonoBehaviour mb in Live())
                Call(mb, "OnApplicationPause", false);
        }

        // Clears everything: objects, scenes' state, timers. Tests call it between runs.
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            objects.Clear();
            awoken.Clear();
            started.Clear();
            destroyQueue.Clear();
            routines.Clear();
            timers.Clear();
            pendingLoads.Clear();
            prefabCache.Clear();
            while (posted.TryDequeue(out Action _))
            {
            }
            sceneNames.Clear();
            QuitRequested = false;
            TimeNow = 0f;
            FrameCount = 0;
            keyHolds.Clear();
            ActiveSceneHandle = 0;
            SceneManager.ClearEvents();
            Physics.Reset();
        }

        // Runs one frame: Start, FixedUpdate, contacts, Update, coroutines, LateUpdate, timers, destroys, scene loads.
        public static void Step(float dt)
        {
            System.Threading.SynchronizationContext.SetSynchronizationContext(frameContext);
            DeltaTime = dt;
            TimeNow += dt;
            FrameCount++;
            keysUp.Clear();
            keysUp.UnionWith(keysHeld);
            keysDown.Clear();
            keysDown.UnionWith(pressQueue);
            keysHeld.Clear();
            keysHeld.UnionWith(pressQueue);
            keysHeld.UnionWith(keyHolds.Where(h => h.Value > TimeNow + 1e-4f).Select(h => h.Key));
            pressQueue.Clear();
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out Action action); n--)
                Guard(action);

            foreach (MonoBehaviour mb in Live())
                if (!started.Contains(mb) && awoken.Contains(mb))
                {
                    started.Add(mb);
                    object r = Call(mb, "Start");
                    if (r is IEnumerator e)
                        StartCoroutine(mb, e);
                }
            // FixedUpdate runs exactly once per Step, whatever dt is, with Physics.Step right
            // after it; Unity runs FixedUpdate and the physics step zero or more times a frame, as
            // often as the fixed timestep fits into the time that passed.
            foreach (MonoBehaviour mb in Live())
                if (started.Contains(mb))
                    Call(mb, "FixedUpdate");
            Physics.Step();
            foreach (MonoBehaviour mb in Live())
                if (started.Contains(mb))
                    Call(mb, "Update");
            RunTimers();
            RunRoutines();
            foreach (MonoBehaviour mb in Live())
                if (started.Contains(mb))
                    Call(mb, "LateUpdate");
            // OnGUI is called once a frame here, while Unity calls it at least twice a frame, for
            // layout and for repaint, and again for each input event.
            GUIStandIn.BeginFrame();
            foreach (MonoBehaviour mb in Live())
                if (started.Contains(mb))
                    Call(mb, "OnGUI");
            TrailRenderer.Step();
            FlushDestroys();
            // Queued scene loads run at the end of the same Step that asked for them, each
            // followed by its own destroy flush; Unity finishes a LoadScene in the next frame.
            while (pendingLoads.Count > 0)
            {
                Action load = pendingLoads[0];
                pendingLoads.RemoveAt(0);
                load();
                FlushDestroys();
            }
        }

        // Steps frames of dt until the given simulated time has passed.
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            float end = TimeNow + seconds;
            while (TimeNow < end - 1e-6f && !QuitRequested)
                Step(dt);
        }

        // Steps frames until the condition holds or the real-time timeout passes; pauses briefly
        // between frames so that web requests on other threads can finish.
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds = 10f, float dt = 1f / 30f)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > timeoutSeconds)
                    return false;
                Step(dt);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed)
                        yield return mb;
            }
        }

        public static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => !g.destroyed && !g.isAsset).ToArray();
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methodCache)
            {
                if (!methodCache.TryGetValue(type, out var byName))
                    methodCache[type] = byName = new Dictionary<string, MethodInfo>();
                if (!byName.TryGetValue(name, out MethodInfo m))
                {
                    for (Type t = type; t != null && m == null; t = t.BaseType)
                        m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(x => x.Name == name).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                    byName[name] = m;
                }
                return m;
            }
        }

        internal static object Call(object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null)
                return null;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length != args.Length && !(ps.Length > 0 && ps.All(p => p.IsOptional)))
                return null;
            try
            {
                object[] full = ps.Select((p, i) => i < args.Length ? args[i] : p.DefaultValue).ToArray();
                return m.Invoke(target, full);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        // A handler that throws is logged, as Unity logs it, and the frame goes on.
        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void Awaken(Component c)
        {
            if (awoken.Contains(c) || c.destroyed)
                return;
            awoken.Add(c);
            if (c is MonoBehaviour mb)
            {
                Call(mb, "Awake");
                if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    Call(mb, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            var all = new List<Component>();
            CollectActive(go.transform, all, active);
            if (active)
            {
                foreach (Component c in all)
                    if (!awoken.Contains(c))
                        Awaken(c);
                    else if (c is MonoBehaviour mb && mb.enabled)
                        Call(mb, "OnEnable");
            }
            else
            {
                foreach (Component c in all)
                {
                    if (c is MonoBehaviour mb && awoken.Contains(mb))
                    {
                        if (mb.enabled)
                            Call(mb, "OnDisable");
                        StopAllCoroutines(mb);
                    }
                }
            }
        }

        static void CollectActive(Transform t, List<Component> all, bool active)
        {
            if (active && !t.gameObject.activeSelf)
                return;
            all.AddRange(t.gameObject.components);
            foreach (Transform child in t.children.ToArray())
                if (child.gameObject.activeSelf)
                    CollectActive(child, all, active);
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb))
                return;
            if (!awoken.Contains(mb))
            {
                if (enabled)
                    Awaken(mb);
                return;
            }
            Call(mb, enabled ? "OnEnable" : "OnDisable");
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj))
                destroyQueue.Add(obj);
        }

        static void FlushDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                    ActivationChanged(go, false);
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                    DestroyComponent(c, false);
                go.transform.parentValue?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Transform)
            {
                DestroyNow(((Transform)obj).gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c, true);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent(Component c, bool single)
        {
            if (c.destroyed)
                return;
            if (c is MonoBehaviour mb && awoken.Contains(mb))
            {
                if (single && mb.enabled && mb.gameObject.activeInHierarchy)
                    Call(mb, "OnDisable");
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
                Call(mb, "OnDestroy");
            }
            awoken.Remove(c);
            started.Remove(c);
            c.destroyed = true;
        }

        // Instantiate: copies the hierarchy and each component's serialized fields, pointing
        // references inside the copied hierarchy at their copies.
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace)
        {
            if (original is Material material)
                return new Material(material) { name = material.name + "(Clone)" };
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            bool wasAsset = BuildingAsset;
            if (parent != null)
                copy.transform.SetParent(parent, false);
            if (position.HasValue)
                copy.transform.position = position.Value;
            if (rotation.HasValue)
                copy.transform.rotation = rotation.Value;
            foreach (var pair in map)
                if (pair.Key is Component src && !(src is Transform))
                    CopyFields(src, (Component)pair.Value, map);
            foreach (var pair in map)
                if (pair.Value is GameObject g)
                    g.isAsset = wasAsset;
            if (copy.activeInHierarchy)
                ActivationChanged(copy, true);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            bool wasAsset = BuildingAsset;
            BuildingAsset = true;
            var go = new GameObject(source.name);
            BuildingAsset = wasAsset;
            go.activeSelfValue = source.activeSelfValue;
            go.tag = source.tag;
            go.layer = source.layer;
            go.sceneHandle = ActiveSceneHandle;
            foreach (Component c in source.components)
            {
                Component n = c is Transform ? (c is RectTransform ? go.AddComponentInternal(typeof(RectTransform)) : go.transform) : go.AddComponentInternal(c.GetType());
                if (c is Transform t)
                {
                    n.transform.localPosition = t.localPosition;
                    n.transform.localRotation = t.localRotation;
                    n.transform.localScale = t.localScale;
                }
                if (c is Behaviour b)
                    ((Behaviour)n).enabled = b.enabled;
                map[c] = n;
            }
            map[source] = go;
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform.parentValue = go.transform;
                go.transform.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && t.Namespace == null))
                        continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        // Unity copies serialized data deeply: lists, arrays and [Serializable] classes are new
        // copies, references into the copied hierarchy point at the copies.
        static object Remap(object value, Dictionary<Object, Object> map, int depth = 0)
        {
            if (value == null || depth > 10)
                return value;
            if (value is Object o)
                return map.TryGetValue(o, out Object mapped) ? mapped : value;
            Type type = value.GetType();
            if (value is UnityEngine.Events.UnityEventBase)
            {
                object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                for (Type t = type; t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(value) is IList listeners)
                        {
                            // A listener that is a method of an object in the copied hierarchy
                            // calls that object's copy, as a persistent listener does.
                            var copied = (IList)Activator.CreateInstance(f.FieldType);
                            foreach (Delegate d in listeners)
                                copied.Add(d.Target is Object target && map.TryGetValue(target, out Object mapped) ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method) : d);
                            f.SetValue(copy, copied);
                        }
                return copy;
            }
            if (value is Array a)
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++)
                    copy.SetValue(Remap(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list)
                    copy.Add(Remap(item, map, depth + 1));
                return copy;
            }
            if (type.IsClass && type.IsSerializable && type != typeof(string) && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(type);
                foreach (FieldInfo f in SerializedFields(type))
                    f.SetValue(copy, Remap(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
                        yield return f;
        }

        // As Unity's serializer does for a new component: serialized strings, lists, arrays and
        // [Serializable] classes are never null.
        internal static void FillSerializedDefaults(object target, int depth = 0)
        {
            if (depth > 7)
                return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || f.DeclaringType.Namespace != null && f.DeclaringType.Namespace.StartsWith("UnityEngine"))
                    continue;
                Type type = f.FieldType;
                object value = null;
                if (type == typeof(string))
                    value = "";
                else if (type.IsArray && type.GetArrayRank() == 1)
                    value = Array.CreateInstance(type.GetElementType(), 0);
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    value = Activator.CreateInstance(type);
                else if (type.IsClass && type.IsSerializable && !type.IsAbstract && !type.IsGenericType && !typeof(Object).IsAssignableFrom(type)
                    && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(type);
                    FillSerializedDefaults(value, depth + 1);
                }
                if (value != null)
                    f.SetValue(target, value);
            }
        }

        // Resources.Load for GameObjects: the prefab builders registered by the host.
        internal static GameObject LoadPrefab(string name)
        {
            if (prefabCache.TryGetValue(name, out GameObject cached) && cached != null)
                return cached;
            if (!Prefabs.TryGetValue(name, out var build))
            {
                // Unlike Resources.Load, which needs the full path under a Resources folder, a
                // name with no registered builder is retried with its last path segment, so
                // "UI/Panel" also finds a builder registered as "Panel"; the cache keeps the full
                // name.
                string shortName = name.Split('/').Last();
                if (!Prefabs.TryGetValue(shortName, out build))
                    return null;
            }
            bool was = BuildingAsset;
            BuildingAsset = true;
            try
            {
                GameObject go = build();
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                    t.gameObject.isAsset = true;
                prefabCache[name] = go;
                return go;
            }
            finally
            {
                BuildingAsset = was;
            }
        }

        // Coroutines: run to the first yield at once, then once a frame after Update.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                return null;
            var r = new Routine { owner = owner, handle = new Coroutine() };
            r.stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (Routine r in routines.ToArray())
                if (r.owner == owner && (r.handle == routine || r.stack.Contains(routine)))
                    Finish(r);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            // Unity stops by name only the coroutines started with the string overload of
            // StartCoroutine; here any routine is stopped whose stack holds an iterator whose type
            // name contains the method name in angle brackets.
            foreach (Routine r in routines.ToArray())
                if (r.owner == owner && r.stack.Any(e => e.GetType().Name.Contains("<" + methodName + ">")))
                    Finish(r);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Routine r in routines.ToArray())
                if (ReferenceEquals(r.owner, owner))
                    Finish(r);
        }

        static void Finish(Routine r)
        {
            routines.Remove(r);
            r.handle.done = true;
        }

        static void RunRoutines()
        {
            foreach (Routine r in routines.ToArray())
            {
                if (!routines.Contains(r))
                    continue;
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy)
                {
                    Finish(r);
                    continue;
                }
                if (Ready(r))
                    Advance(r);
            }
        }

        static bool Ready(Routine r)
        {
            switch (r.waitingOn)
            {
                case null:
                    return true;
                case WaitForSeconds _:
                    return TimeNow >= r.waitUntil;
                // WaitForSecondsRealtime is timed on the simulated clock just like WaitForSeconds,
                // so Step and Pause both move it on; in Unity it counts unscaled real time.
                case WaitForSecondsRealtime _:
                    return TimeNow >= r.waitUntil;
                case CustomYieldInstruction c:
                    return !c.keepWaiting;
                case Coroutine c:
                    return c.done;
                case AsyncOperation op:
                    return op.isDone;
                case System.Threading.Tasks.Task task:
                    return task.IsCompleted;
                // Any other yielded value, such as a WaitForEndOfFrame or WaitForFixedUpdate,
                // resumes at the next RunRoutines pass after Update; Unity resumes
                // WaitForEndOfFrame later in the same frame and WaitForFixedUpdate after the next
                // FixedUpdate.
                default:
                    return true;
            }
        }

        static void Advance(Routine r)
        {
            r.waitingOn = null;
            while (r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(r);
                    return;
                }
                if (!routines.Contains(r))
                    return;
                if (!more)
                {
                    r.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                r.waitingOn = y;
                if (y is WaitForSeconds w)
                    r.waitUntil = TimeNow + w.seconds;
                else if (y is WaitForSecondsRealtime wr)
                    r.waitUntil = TimeNow + wr.waitTime;
                return;
            }
            Finish(r);
        }

        // Invoke / InvokeRepeating and delayed actions on the simulated clock.
        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            timers.Add(new Timer { owner = owner, method = method, due = TimeNow + time, repeat = repeat });
        }

        internal static void After(float time, Action action)
        {
            timers.Add(new Timer { action = action, due = TimeNow + time, repeat = -1f });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            timers.RemoveAll(t => ReferenceEquals(t.owner, owner) && (method == null || t.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return timers.Any(t => ReferenceEquals(t.owner, owner) && (method == null || t.method == method));
        }

        static void RunTimers()
        {
            foreach (Timer t in timers.ToArray())
            {
                if (TimeNow < t.due || !timers.Contains(t))
                    continue;
                if (t.owner != null && t.owner.destroyed)
                {
                    timers.Remove(t);
                    continue;
                }
                if (t.repeat > 0f)
                    t.due += t.repeat;
                else
                    timers.Remove(t);
                if (t.action != null)
                    Guard(t.action);
                else if (t.owner.isActiveAndEnabled || t.repeat <= 0f)
                    Call(t.owner, t.method);
            }
        }

        // Scenes: a load happens at the end of the frame it was asked in.
        internal static void QueueLoad(int buildIndex, LoadSceneMode mode, AsyncOperation op)
        {
            pendingLoads.Add(() =>
            {
                LoadNow(buildIndex, mode);
                if (op != null)
                    op.Complete();
            });
        }

        public static void LoadNow(int buildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (buildIndex < 0 || buildIndex >= Scenes.Count)
            {
                Debug.LogError($"Scene with build index {buildIndex} couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Scene old = SceneManager.GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject go in objects.ToArray())
                    if (!go.destroyed && !go.isAsset && go.transform.parent == null && !go.persistent)
                        DestroyNow(go);
                if (old.IsValid())
                {
                    sceneNames.Remove(old.handle);
                    SceneManager.RaiseUnloaded(old);
                }
            }
            int handle = nextHandle++;
            sceneNames[handle] = Scenes[buildIndex].Key;
            int previous = ActiveSceneHandle;
            if (mode == LoadSceneMode.Single || previous == 0)
                ActiveSceneHandle = handle;
            int saved = ActiveSceneHandle;
            ActiveSceneHandle = handle;
            Scenes[buildIndex].Value?.Invoke();
            ActiveSceneHandle = saved;
            var scene = new Scene(handle);
            SceneManager.RaiseLoaded(scene, mode);
            if (mode == LoadSceneMode.Single)
                SceneManager.RaiseActiveChanged(old, scene);
        }

        internal static void UnloadNow(int handle)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && go.transform.parent == null && go.sceneHandle == handle && !go.persistent)
                    DestroyNow(go);
            var scene = new Scene(handle);
            sceneNames.Remove(handle);
            SceneManager.RaiseUnloaded(scene);
        }

        internal static string SceneName(int handle)
        {
            if (handle == PersistentHandle)
                return "DontDestroyOnLoad";
            return sceneNames.TryGetValue(handle, out string n) ? n : null;
        }

        internal static int BuildIndex(string name)
        {
            return Scenes.FindIndex(s => s.Key == name || s.Key.EndsWith("/" + name) || name.EndsWith("/" + s.Key));
        }

        internal static IEnumerable<int> LoadedHandles()
        {
            return sceneNames.Keys.ToArray();
        }

        internal static IEnumerable<GameObject> Roots(int handle)
        {
            return objects.Where(g => !g.destroyed && !g.isAsset && g.transform.parent == null && (g.persistent ? PersistentHandle : g.sceneHandle) == handle).ToArray();
        }
    }
}
