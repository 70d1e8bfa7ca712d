// Stand-in for the Unity engine's player loop, driven by the host (example and tests): Step, RunFrames, Reset, Quit.
// A scene that LoadScene asked for is built at the start of the next frame, before that frame's Start pass.
// Leaves out FixedUpdate, LateUpdate, physics steps, time scale and script execution order (creation order is used).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> all = new List<GameObject>();
        static List<GameObject> liveCache;
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
        static FrameContext context = new FrameContext();

        /// <summary>All live (not destroyed) GameObjects of the running scene in creation order; prefabs are not in it.</summary>
        public static IReadOnlyList<GameObject> Objects
        {
            get
            {
                if (liveCache == null)
                {
                    var list = new List<GameObject>();
                    all.RemoveAll(g => g.destroyed);
                    foreach (var g in all)
                        if (!g.transform.root.gameObject.isPrefab) list.Add(g);
                    liveCache = list;
                }
                return liveCache;
            }
        }

        internal static void Register(GameObject go)
        {
            InstallContext();
            all.Add(go);
            liveCache = null;
        }

        /// <summary>Makes a root GameObject a prefab: out of the scene, never updated, only a source for Instantiate.
        /// Build it inactive (SetActive(false)) so no Awake runs; it is made active here as a prefab, so clones are active.</summary>
        public static GameObject MakePrefab(GameObject root)
        {
            ChangeActivity(root, () =>
            {
                root.transform.SetParent(null, true);
                root.isPrefab = true;
                root.activeSelf_ = true;
            });
            liveCache = null;
            return root;
        }

        /// <summary>Runs one frame of 1/60 s.</summary>
        public static void Step()
        {
            InstallContext();
            Time.frame++;
            Input.NextFrame();
            SceneManagement.SceneManager.LoadPending();
            foreach (var b in behaviours.ToArray())
            {
                if (!b.live || b.started || b.destroyed) continue;
                b.started = true;
                Call(b, Message.Start);
            }
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started && !b.destroyed) Call(b, Message.Update);
            foreach (var co in coroutines.ToArray())
                if (!co.done && Ready(co)) Advance(co);
            context.Drain();
            GUI.BeginFrame();
            // OnGUI is called once per frame here, unlike Unity, which calls it once per GUI
            // event, so at least for a layout and a repaint pass each frame.
            foreach (var b in behaviours.ToArray())
                if (b.live && !b.destroyed) Call(b, Message.OnGUI);
            EndOfFrame();
        }

        public static void RunFrames(int n) => RunFrames(n, false);

        /// <summary>Runs n frames; paced: at 60 frames a second of real time.</summary>
        public static void RunFrames(int n, bool paced)
        {
            var watch = Stopwatch.StartNew();
            for (int i = 0; i < n; i++)
            {
                if (paced)
                {
                    double wait = i * 1000.0 / 60.0 - watch.Elapsed.TotalMilliseconds;
                    if (wait > 0) Thread.Sleep(TimeSpan.FromMilliseconds(wait));
                }
                Step();
            }
        }

        /// <summary>Destroys every object at once and clears coroutines, pending loads, input and time.</summary>
        public static void Reset()
        {
            InstallContext();
            DestroyAll();
            coroutines.Clear();
            pendingDestroy.Clear();
            SceneManagement.SceneManager.pending = -1;
            Input.Clear();
            TextScreen.sounds.Clear();
            Time.frame = 0;
            // Replies still in flight for the old scene post to the old context, which is never drained again.
            context = new FrameContext();
            InstallContext();
        }

        /// <summary>OnApplicationQuit on every behaviour of an active object.</summary>
        public static void Quit()
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.gameObject.activeInHierarchy) Call(b, Message.OnApplicationQuit);
        }

        internal static void DestroyAll()
        {
            foreach (var g in all.ToArray())
                if (g.transform.parent_ == null) DestroyNow(g);
            all.Clear();
            behaviours.Clear();
            liveCache = null;
        }

        static void EndOfFrame()
        {
            if (pendingDestroy.Count > 0)
            {
                var due = pendingDestroy.FindAll(p => p.time <= Time.timeAsDouble + 1e-5);
                pendingDestroy.RemoveAll(p => p.time <= Time.timeAsDouble + 1e-5);
                foreach (var p in due) DestroyNow(p.obj);
            }
        }

        static void InstallContext()
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
        }

        // ---- lifecycle ----

        internal enum Message { Awake, OnEnable, Start, Update, OnGUI, OnDisable, OnApplicationQuit }

        static readonly Dictionary<Type, MethodInfo[]> cache = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo[] Methods(Type type)
        {
            if (cache.TryGetValue(type, out var m)) return m;
            var names = Enum.GetNames(typeof(Message));
            m = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (var t = type; t != null && !IsBase(t); t = t.BaseType)
                {
                    var mi = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (mi != null) { m[i] = mi; break; }
                }
            return cache[type] = m;
        }

        internal static bool IsBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);

        internal static void Call(object target, Message msg)
        {
            var mi = Methods(target.GetType())[(int)msg];
            if (mi == null) return;
            try
            {
                var result = mi.Invoke(target, null);
                // Any message that returns an IEnumerator is run as a coroutine here; Unity does
                // this for Start but not for Awake or Update.
                if (result is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }

        // Awake if not yet, then OnEnable if enabled; for a behaviour on an active object.
        internal static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, Message.Awake);
            }
            if (b.enabled_ && !b.live && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                Call(b, Message.OnEnable);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.live) return;
            b.live = false;
            Call(b, Message.OnDisable);
        }

        internal static void WakeAsset(ScriptableObject so)
        {
            Call(so, Message.Awake);
            Call(so, Message.OnEnable);
        }

        // Runs change, then OnDisable / Awake+OnEnable for the objects under root whose activeInHierarchy changed.
        internal static void ChangeActivity(GameObject root, Action change)
        {
            var list = new List<GameObject>();
            Collect(root.transform, list);
            var was = list.ConvertAll(g => g.activeInHierarchy);
            change();
            for (int i = 0; i < list.Count; i++)
                if (was[i] && !list[i].activeInHierarchy) Deactivate(list[i]);
            for (int i = 0; i < list.Count; i++)
                if (!was[i] && list[i].activeInHierarchy)
                    foreach (var c in list[i].components.ToArray())
                        if (c is Behaviour b && !b.destroyed && list[i].activeInHierarchy) Wake(b);
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (var c in t.children) Collect(c, list);
        }

        static void Deactivate(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (c is Behaviour b)
                {
                    if (b is MonoBehaviour mb) StopCoroutines(mb);
                    Disable(b);
                }
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj) pendingDestroy.Add((obj, Time.timeAsDouble + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                var list = new List<GameObject>();
                Collect(go.transform, list);
                foreach (var g in list) Deactivate(g);
                foreach (var g in list)
                {
                    foreach (var c in g.components)
                    {
                        c.destroyed = true;
                        if (c is Behaviour b) behaviours.Remove(b);
                    }
                    g.destroyed = true;
                }
                go.transform.parent_?.children.Remove(go.transform);
                liveCache = null;
            }
            else if (obj is Component c)
            {
                // A Transform is skipped without any message here; Unity also keeps it but logs an
                // error.
                if (c is Transform) return;
                if (c is Behaviour b)
                {
                    if (b is MonoBehaviour mb) StopCoroutines(mb);
                    Disable(b);
                    behaviours.Remove(b);
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co != null) Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == owner && ReferenceEquals(co.root, routine)) Finish(co);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.ToArray())
                if (ReferenceEquals(co.owner, owner)) Finish(co);
        }

        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
        }

        static bool Ready(Coroutine co)
        {
            if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
            {
                Finish(co);
                return false;
            }
            if (co.waitFor != null) return co.waitFor.done;
            if (co.operation != null) return co.operation.isDone;
            return Time.frameCount >= co.resumeFrame && Time.timeAsDouble >= co.resumeTime - 1e-5;
        }

        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                co.waitFor = null;
                co.operation = null;
                co.resumeTime = 0;
                co.resumeFrame = Time.frameCount + 1;
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    Finish(co);
                    foreach (var waiter in coroutines.ToArray())
                        if (waiter.waitFor == co && !waiter.done) Advance(waiter);
                    return;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        co.resumeTime = Time.timeAsDouble + w.seconds;
                        return;
                    case WaitForSecondsRealtime w:
                        co.resumeTime = Time.timeAsDouble + w.seconds;
                        return;
                    case Coroutine c:
                        if (!c.done) co.waitFor = c;
                        return;
                    case AsyncOperation op:
                        co.operation = op;
                        return;
                    default:
                        return;
                }
            }
        }

        // ---- await continuations ----

        sealed class FrameContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback d, object state)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Current == this)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            internal void Drain()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.d(item.state);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }
    }
}
