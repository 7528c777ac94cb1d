// Stand-in for the Unity engine: the host (player loop on one main thread, lifecycle messages,
// coroutines, Invoke, cloning and destruction, the main-thread SynchronizationContext).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Behaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done, endOfFrame;
        internal int resumeFrame;
        internal float resumeTime;
        internal Coroutine waitFor;
        internal Coroutine(Behaviour owner) { this.owner = owner; }
    }

    sealed class MainThreadContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Engine.posted.Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Engine.mainThread) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public static partial class Engine
    {
        internal static Thread mainThread;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Behaviour owner, string name, float time)> invokes = new List<(Behaviour, string, float)>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Stopwatch clock = new Stopwatch();
        static double lastFrame;
        internal static int frame;
        internal static bool quit;

        public static void Initialize(string dataPath = null, string persistentDataPath = null,
            string productName = null, string companyName = null, string version = null)
        {
            mainThread = Thread.CurrentThread;
            // The scripts block pool threads while their requests complete (on the main thread, and
            // on Mono's network stack, which itself runs on the pool): keep enough of them ready, or a
            // machine with few cores starves.
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), Math.Max(io, 16));
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            Application.Configure(dataPath, persistentDataPath, productName, companyName, version);
            clock.Restart();
            lastFrame = 0;
            Time.time = Time.deltaTime = 0;
            frame = 0;
            quit = false;
        }

        static void EnsureInitialized()
        {
            if (mainThread == null) Initialize();
        }

        internal static float Realtime => (float)clock.Elapsed.TotalSeconds;

        public static void Step()
        {
            EnsureInitialized();
            // With no target frame rate set, each step waits to keep 60 frames a second, whereas
            // Unity's default leaves the rate to the platform and a desktop player runs as fast as
            // it can unless vSync limits it.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double wait = lastFrame + 1.0 / fps - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)Math.Min(now - lastFrame, 1.0 / 3);
            Time.time += Time.deltaTime;
            lastFrame = now;
            frame++;

            while (lines.TryDequeue(out var line)) Console.Out.Write(Execute(line));
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out var a); n--) Safe(a);
            foreach (var b in behaviours.ToArray())
                if (b.enableCalled && !b.started && !b.destroyed) { b.started = true; Send(b, "Start"); }
            Message("Update");
            foreach (var inv in invokes.Where(i => i.time <= Time.time).ToArray())
            {
                invokes.Remove(inv);
                if (!inv.owner.destroyed) Send(inv.owner, inv.name, true);
            }
            RunCoroutines(false);
            Message("LateUpdate");
            GUILayout.BeginFrame();
            Message("OnGUI");
            GUILayout.EndFrame();
            RunCoroutines(true);
            foreach (var o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 30)
        {
            EnsureInitialized();
            var end = clock.Elapsed.TotalSeconds + timeoutSeconds;
            while (!done() && !quit && clock.Elapsed.TotalSeconds < end) Step();
            return done();
        }

        public static int Run(TextReader input)
        {
            EnsureInitialized();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Enqueue(line);
            }) { IsBackground = true };
            reader.Start();
            while (!quit) Step();
            DestroyAll();
            return 0;
        }

        public static void Reset()
        {
            DestroyAll();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            while (posted.TryDequeue(out _)) { }
            while (lines.TryDequeue(out _)) { }
            Application.ResetState();
            PlayerPrefs.cache = null;
            GUILayout.Clear();
            Input.mousePosition = Vector3.zero;
            quit = false;
        }

        static void DestroyAll()
        {
            foreach (var g in roots.ToArray()) DestroyNow(g);
            roots.Clear();
        }

        // ---- lifecycle messages ----

        static MethodInfo Method(Type type, string name)
        {
            var key = (type, name);
            if (methods.TryGetValue(key, out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(Behaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return methods[key] = m;
        }

        static void Send(Behaviour b, string name, bool warnMissing = false)
        {
            var m = Method(b.GetType(), name);
            if (m == null)
            {
                if (warnMissing) Debug.LogError("Trying to Invoke method: " + b.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            try
            {
                if (m.Invoke(b, null) is IEnumerator routine && b is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        static void Message(string name)
        {
            foreach (var b in behaviours.ToArray())
                if (b.enableCalled && b.started && !b.destroyed) Send(b, name);
        }

        internal static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static Component AttachNew(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = go;
            go.components.Add(c);
            if (c is Behaviour b) behaviours.Add(b);
            return c;
        }

        internal static void Activate(Behaviour b)
        {
            if (b.destroyed || !b.go.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabled && !b.enableCalled && !b.destroyed && b.go.activeInHierarchy) { b.enableCalled = true; Send(b, "OnEnable"); }
        }

        internal static void Deactivate(Behaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now != wasActive) Propagate(go, now);
        }

        static void Propagate(GameObject go, bool active)
        {
            if (go.activeInHierarchy != active) return;
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b)
                {
                    if (active) Activate(b);
                    else
                    {
                        Deactivate(b);
                        foreach (var co in coroutines) if (co.owner == b) co.done = true;
                    }
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.go.active) Propagate(child.go, active);
        }

        // ---- Invoke and coroutines ----

        internal static void AddInvoke(MonoBehaviour b, string name, float delay) => invokes.Add((b, name, Time.time + delay));

        internal static void CancelInvoke(MonoBehaviour b, string name) => invokes.RemoveAll(i => i.owner == b && i.name == name);

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (!b.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(b);
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed) { c.done = true; coroutines.Remove(c); continue; }
                if (c.endOfFrame != endOfFrame || frame < c.resumeFrame || Time.time < c.resumeTime) continue;
                if (c.waitFor != null && !c.waitFor.done) continue;
                Advance(c);
            }
        }

        static void Advance(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                try
                {
                    if (!top.MoveNext()) { c.stack.Pop(); continue; }
                }
                catch (Exception e) { Debug.LogException(e); break; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.endOfFrame = y is WaitForEndOfFrame;
                c.resumeFrame = c.endOfFrame ? frame : frame + 1;
                c.resumeTime = y is WaitForSeconds w ? Time.time + w.seconds : 0;
                c.waitFor = y as Coroutine;
                return;
            }
            c.done = true;
        }

        // ---- Instantiate and Destroy ----

        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            var source = original is Component oc ? oc.go : original as GameObject;
            // Only a GameObject or a Component can be cloned here and anything else throws,
            // whereas Unity's Instantiate also copies other Objects such as a ScriptableObject.
            if (source == null) throw new ArgumentException("Instantiate: unsupported object " + original);
            var map = new Dictionary<Object, Object>();
            var root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            root.transform.Attach(parent);
            foreach (var pair in map)
                if (pair.Key is Component from) CopyFields(from, pair.Value, from.GetType(), typeof(Component), map);
            if (root.activeInHierarchy) Propagate(root, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1))
                if (!c.destroyed) map[c] = AttachNew(copy, c.GetType());
            foreach (var child in source.transform.children)
                CloneTree(child.go, map).transform.Attach(copy.transform);
            return copy;
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        static void CopyFields(object from, object to, Type type, Type stop, Dictionary<Object, Object> map)
        {
            for (var t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) && TryCopy(f.GetValue(from), f.FieldType, map, out var v)) f.SetValue(to, v);
        }

        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value is Object o && map.TryGetValue(o, out var mapped)) copy = mapped;
                return true;
            }
            if (type.IsValueType || type == typeof(string)) return true;
            // A null array, list or serializable-class field is not copied and keeps what the new
            // component's initializer gave it, while Unity's serializer never leaves such a field
            // null and gives the clone an empty array or list or a default instance.
            if (value == null) return false;
            if (type.IsArray)
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                    if (TryCopy(src.GetValue(i), type.GetElementType(), map, out var e)) arr.SetValue(e, i);
                copy = arr;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    list.Add(TryCopy(item, type.GetGenericArguments()[0], map, out var e) ? e : null);
                copy = list;
                return true;
            }
            if (type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly)
            {
                // The copy takes the runtime type of the value, while Unity serializes a plain
                // serializable field by its declared type and drops any subclass data unless the
                // field is marked SerializeReference.
                copy = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, value.GetType(), null, map);
                return true;
            }
            return false;
        }

        internal static void DestroyLater(Object obj)
        {
            if (!(obj is null) && !obj.destroyed && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            // A Transform passed here is ignored without a message, whereas Unity refuses to
            // destroy a Transform and logs an error.
            if (obj is GameObject go)
            {
                bool was = go.activeInHierarchy;
                go.active = false;
                if (was) Propagate(go, false);
                DestroyTree(go);
                if (go.transform.parentT is null) roots.Remove(go); else go.transform.parentT.children.Remove(go.transform);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is Behaviour b) Deactivate(b);
                Destroyed(c);
                c.go.components.Remove(c);
            }
            else if (!(obj is Component)) obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Destroyed(c);
            foreach (var child in go.transform.children.ToArray()) DestroyTree(child.go);
            go.destroyed = true;
        }

        static void Destroyed(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.awoken) Send(b, "OnDestroy");
                behaviours.Remove(b);
                invokes.RemoveAll(i => i.owner == b);
            }
            c.destroyed = true;
        }
    }
}
