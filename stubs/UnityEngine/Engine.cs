// Stand-in for the Unity player loop. This is the host's side of the engine stand-in: it runs one frame at a time
// (Step), calls the lifecycle messages by name, runs coroutines, and destroys what was marked.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        public const float FrameTime = 1f / 60f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<ScriptableObject> scriptables = new List<ScriptableObject>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static List<Component> deferred = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<float, Object>> delayedDestroy = new List<KeyValuePair<float, Object>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messageCache = new Dictionary<(Type, string, int), MethodInfo>();
        static int buildDepth;
        static float fixedAccumulator;
        static bool inFrame;

        // While true, new GameObjects are assets (prefabs): never awoken, never found, only cloned.
        public static bool BuildingAssets;
        public static bool QuitRequested;
        // Hooks for the other stand-ins, each hooked once (Reset keeps them): devices read their state at frame start, physics after
        // FixedUpdate, tweens after coroutines.
        public static event Action FrameStarted;
        public static event Action FixedStepped;
        public static event Action TweensStep;

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static void Register(ScriptableObject so) { scriptables.Add(so); }
        public static IEnumerable<GameObject> AllSceneObjects() { return objects.Where(g => !g.isAsset && !g.destroyed).ToArray(); }
        internal static IEnumerable<ScriptableObject> ScriptableObjects() { return scriptables.Where(s => !s.destroyed).ToArray(); }

        // Scene and prefab builders run between BeginBuild and EndBuild: their components wake once all fields are set.
        public static void BeginBuild() { buildDepth++; }
        public static void EndBuild() {
            if (--buildDepth > 0) return;
            List<Component> list = deferred;
            deferred = new List<Component>();
            foreach (Component c in list) Wake(c);
        }

        internal static void ComponentAdded(Component c) {
            if (c.owner.isAsset) return;
            if (buildDepth > 0) deferred.Add(c);
            else Wake(c);
        }

        static void Wake(Component c) {
            if (!(c is MonoBehaviour mb) || mb.awoken || mb.destroyed || !mb.owner.activeInHierarchy) return;
            mb.awoken = true;
            behaviours.Add(mb);
            Call(mb, "Awake");
            if (mb.enabledFlag && !mb.destroyed && mb.owner.activeInHierarchy) Enable(mb);
        }

        static void Enable(MonoBehaviour mb) {
            Call(mb, "OnEnable");
            if (!mb.started && !pendingStart.Contains(mb)) pendingStart.Add(mb);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive) {
            if (go.isAsset) return;
            foreach (GameObject g in GameObject.Walk(go, true).ToArray()) {
                if (g.activeInHierarchy != nowActive) continue;
                foreach (Component c in g.components.ToArray()) {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (nowActive) {
                        if (!mb.awoken) {
                            if (buildDepth == 0) Wake(mb);
                        } else if (mb.enabledFlag) {
                            Enable(mb);
                        }
                    } else if (mb.awoken) {
                        if (mb.enabledFlag) Call(mb, "OnDisable");
                        StopAllCoroutines(mb);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool value) {
            if (!(b is MonoBehaviour mb) || b.owner.isAsset || !mb.owner.activeInHierarchy) return;
            if (!mb.awoken) {
                if (value && buildDepth == 0) Wake(mb);
                return;
            }
            if (value) Enable(mb);
            else Call(mb, "OnDisable");
        }

        // ---- messages ----
        // The method a message calls; its parameter count is always the count asked for.
        static MethodInfo FindMessage(Type type, string name, int args) {
            var key = (type, name, args);
            MethodInfo found;
            if (messageCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType) {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
                if (found != null) break;
            }
            messageCache[key] = found;
            return found;
        }

        internal static void Call(MonoBehaviour mb, string name, params object[] args) {
            MethodInfo m = FindMessage(mb.GetType(), name, args.Length);
            object[] passed = args.Length == 0 ? null : args;
            if (m == null && args.Length == 1) {
                m = FindMessage(mb.GetType(), name, 0);
                passed = null;
            }
            if (m == null) return;
            Invoke(mb, m, passed);
        }

        static void Invoke(MonoBehaviour mb, MethodInfo m, object[] args) {
            try {
                object r = m.Invoke(mb, args);
                if (r is IEnumerator e) StartCoroutine(mb, e);
            } catch (TargetInvocationException ex) {
                Debug.LogException(ex.InnerException);
            }
        }

        // Physics and other stand-ins send collision and trigger messages through this.
        public static void SendToBehaviours(GameObject go, string name, object arg) {
            if (go == null || go.destroyed) return;
            foreach (Component c in go.components.ToArray()) {
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed && mb.owner.activeInHierarchy) Call(mb, name, arg);
            }
        }

        // ---- frame ----
        public static void Step() {
            inFrame = true;
            Time.BeginFrame();
            Input.BeginFrame();
            FrameStarted?.Invoke();
            SceneManagement.SceneManager.ProcessPending();
            RunStarts();

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1E-6f && Time.fixedDeltaTime > 0f) {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                ForEachRunning("FixedUpdate");
                FixedStepped?.Invoke();
                ResumeCoroutines(WaitKind.FixedUpdate);
                Time.inFixedStep = false;
            }
            RunStarts();
            ForEachRunning("Update");
            ResumeCoroutines(WaitKind.Frame);
            TweensStep?.Invoke();
            ForEachRunning("LateUpdate");
            GUI.BeginFrame();
            ForEachRunning("OnGUI");
            ResumeCoroutines(WaitKind.EndOfFrame);
            RunDestroys();
            inFrame = false;
            if (QuitRequested) EndRun();
        }

        // Quitting ends the run as Unity's player does, after the frame it was asked in: OnApplicationQuit to every
        // running behaviour, then every object destroyed (OnDisable, OnDestroy).
        public static void Quit() {
            QuitRequested = true;
            if (!inFrame) EndRun();
        }

        static void EndRun() {
            ForEachRunning("OnApplicationQuit");
            DestroyScene();
        }

        public static void Run(float seconds) {
            int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++) Step();
        }

        static void RunStarts() {
            while (pendingStart.Count > 0) {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour mb in batch) {
                    if (mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        static void ForEachRunning(string message) {
            behaviours.RemoveAll(b => b.destroyed);
            foreach (MonoBehaviour mb in behaviours.ToArray()) {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, message);
            }
        }

        // ---- coroutines ----
        internal enum WaitKind { Frame, Seconds, EndOfFrame, FixedUpdate, Condition }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.owner.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        static void Advance(Coroutine co) {
            co.lastFrame = Time.frameCount;
            while (!co.finished) {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                } catch (Exception ex) {
                    Debug.LogException(ex);
                    Finish(co);
                    return;
                }
                if (co.finished) return;
                if (!moved) {
                    co.stack.Pop();
                    if (co.stack.Count == 0) Finish(co);
                    continue;
                }
                object yielded = top.Current;
                // Waits on a condition: tested now, then each frame. Ahead of IEnumerator, which CustomYieldInstruction also is.
                Func<bool> done = null;
                if (yielded is Coroutine other) done = () => other.finished;
                else if (yielded is CustomYieldInstruction custom) done = () => !custom.keepWaiting;
                else if (yielded is AsyncOperation op) done = () => op.isDone;
                if (done != null) {
                    if (done()) continue;
                    co.kind = WaitKind.Condition;
                    co.until = done;
                    return;
                }
                if (yielded is IEnumerator nested) {
                    co.stack.Push(nested);
                    continue;
                }
                if (yielded is WaitForSeconds ws) {
                    co.kind = WaitKind.Seconds;
                    co.due = Time.time + ws.seconds;
                } else if (yielded is WaitForEndOfFrame) {
                    co.kind = WaitKind.EndOfFrame;
                } else if (yielded is WaitForFixedUpdate) {
                    co.kind = WaitKind.FixedUpdate;
                } else {
                    co.kind = WaitKind.Frame;
                }
                return;
            }
        }

        static void Finish(Coroutine co) {
            co.finished = true;
            coroutines.Remove(co);
        }

        static void ResumeCoroutines(WaitKind phase) {
            foreach (Coroutine co in coroutines.ToArray()) {
                if (co.finished) continue;
                if (co.owner == null || co.owner.destroyed) {
                    Finish(co);
                    continue;
                }
                bool due;
                switch (co.kind) {
                    case WaitKind.Frame: due = phase == WaitKind.Frame && co.lastFrame < Time.frameCount; break;
                    case WaitKind.Seconds: due = phase == WaitKind.Frame && Time.time >= co.due - 1E-5f; break;
                    case WaitKind.Condition: due = phase == WaitKind.Frame && Check(co); break;
                    default: due = co.kind == phase; break;
                }
                if (due) Advance(co);
            }
        }

        static bool Check(Coroutine co) {
            try {
                return co.until();
            } catch (Exception ex) {
                Debug.LogException(ex);
                Finish(co);
                return false;
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co) {
            foreach (Coroutine c in coroutines.ToArray()) {
                if (c.owner == owner && c == co) Finish(c);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner) {
            foreach (Coroutine c in coroutines.ToArray()) if (c.owner == owner) Finish(c);
        }

        // ---- destroy ----
        internal static void MarkForDestroy(Object obj) {
            if (!obj.destroyPending) {
                obj.destroyPending = true;
                pendingDestroy.Add(obj);
            }
        }
        internal static void DestroyLater(Object obj, float t) { delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, obj)); }

        static void RunDestroys() {
            foreach (var d in delayedDestroy.ToArray()) {
                if (Time.time >= d.Key - 1E-5f) {
                    delayedDestroy.Remove(d);
                    if (d.Value != null) MarkForDestroy(d.Value);
                }
            }
            while (pendingDestroy.Count > 0) {
                Object[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in batch) if (!o.destroyed) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj) {
            if (obj is GameObject go) {
                if (go.activeInHierarchy) HierarchyActiveChanged(go, false);
                foreach (GameObject g in GameObject.Walk(go, true).Reverse().ToArray()) {
                    foreach (Component c in g.components.ToArray()) Dispose(c, false);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                if (go.transform.parentTransform != null) go.transform.parentTransform.children.Remove(go.transform);
            } else if (obj is Component c) {
                if (c is Transform) {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                if (c is MonoBehaviour mb && mb.awoken && mb.enabledFlag && mb.owner.activeInHierarchy) Call(mb, "OnDisable");
                Dispose(c, true);
            } else {
                obj.destroyed = true;
                if (obj is ScriptableObject so) scriptables.Remove(so);
            }
        }

        static void Dispose(Component c, bool detach) {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) {
                if (mb.awoken) Call(mb, "OnDestroy");
                StopAllCoroutines(mb);
                pendingStart.Remove(mb);
            }
            c.destroyed = true;
            if (detach) c.owner.components.Remove(c);
        }

        // Scene change or quit: every scene object (assets stay).
        internal static void DestroyScene() {
            foreach (GameObject go in objects.ToArray()) {
                if (!go.isAsset && !go.destroyed && go.transform.parentTransform == null) DestroyNow(go);
            }
            pendingDestroy.RemoveAll(o => o.destroyed);
        }

        // Clears every object, asset and timer (a fresh engine for the next run in the same process).
        public static void Reset() {
            foreach (GameObject go in objects.ToArray()) if (!go.destroyed && go.transform.parentTransform == null) DestroyNow(go);
            foreach (ScriptableObject so in scriptables.ToArray()) so.destroyed = true;
            objects.Clear();
            scriptables.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            deferred.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            delayedDestroy.Clear();
            buildDepth = 0;
            fixedAccumulator = 0;
            inFrame = false;
            BuildingAssets = false;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            SceneManagement.SceneManager.Reset();
            // The stand-ins hooked to the frame drop what the run before left: no tween, trigger or Steam answer carries over.
            Physics.Reset();
            DG.Tweening.DOTween.Reset();
            Steamworks.SteamCalls.Reset();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal Engine.WaitKind kind;
        internal float due;
        internal Func<bool> until;
        internal bool finished;
        internal int lastFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public class AsyncOperation : YieldInstruction {
        public bool isDone { get; internal set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        internal void Complete() { isDone = true; }
    }
}
