// Stand-in for the Unity player loop. Not the engine: the host (start/ or a test) drives it with
// Step/RunFrames/RunUntil; each frame advances Time by a fixed step, calls Start before a
// behaviour's first Update, then FixedUpdate, Update (UniRx's and DOTween's ticks first), Invoke
// timers, coroutines, LateUpdate, OnPostRender on the cameras and end-of-frame coroutines, and
// carries out Destroy and scene loads. Quit/Pause/Focus send the application messages when the
// host says so.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator origin;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waitingOn;
            public float resumeAt;
            public bool done;
        }

        private class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        private class PendingDestroy
        {
            public Object target;
            public float at;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly List<Timer> timers = new List<Timer>();
        private static readonly List<PendingDestroy> destroys = new List<PendingDestroy>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static AsyncOperation sceneLoad;
        private static string sceneToLoad;

        /// <summary>Seconds that one frame adds to Time.time.</summary>
        internal const float FrameStep = 1f / 30f;

        /// <summary>Raised every frame just before the behaviours' Update, as UniRx's and DOTween's own Update.</summary>
        internal static event Action Updating;

        /// <summary>Raised by Reset, so stand-ins with static state can start anew.</summary>
        public static event Action Resetting;

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.Advance(FrameStep);
            if (sceneToLoad != null) FinishSceneLoad();

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.started && mb.awoken && Live(mb))
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            // FixedUpdate runs exactly once per Step, whereas Unity runs it zero or more times per
            // frame, once for each whole fixed time step that has passed.
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && Live(mb)) Call(mb, "FixedUpdate");
            foreach (ITicked c in Ticked()) c.FixedTick();
            Updating?.Invoke();
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && Live(mb)) Call(mb, "Update");
            foreach (ITicked c in Ticked()) c.Tick();
            RunTimers();
            RunRoutines(false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.started && Live(mb)) Call(mb, "LateUpdate");
            PostRender();
            RunRoutines(true);
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Each enabled camera has rendered (nothing is drawn): OnPostRender goes to the behaviours on its object.</summary>
        private static void PostRender()
        {
            foreach (Camera camera in Object.FindObjectsOfType<Camera>().Where(c => c.enabled)) SendMessage(camera.gameObject, "OnPostRender");
        }

        /// <summary>Engine components that move on their own (agents, bodies, directors).</summary>
        internal interface ITicked
        {
            void FixedTick();
            void Tick();
        }

        private static List<ITicked> Ticked()
        {
            return Objects.ToList().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<ITicked>())
                .Where(c => !(c is Behaviour b) || b.enabled).ToList();
        }

        /// <summary>
        /// Sends a message (OnCollisionEnter2D, OnTriggerEnter2D, OnMouseDown, ...) to the live
        /// behaviours of an object, as the engine does when physics or input call for it.
        /// </summary>
        public static void SendMessage(GameObject target, string message, params object[] args)
        {
            foreach (MonoBehaviour mb in target.components.OfType<MonoBehaviour>().ToList()) if (mb.awoken && Live(mb)) Call(mb, message, args);
        }

        public static void RunFrames(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Steps until the condition holds; false if it still fails after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step();
            }
            return condition();
        }

        public static void Quit() { Broadcast("OnApplicationQuit"); }

        public static void Pause(bool paused) { Broadcast("OnApplicationPause", paused); }

        public static void Focus(bool focused) { Broadcast("OnApplicationFocus", focused); }

        /// <summary>Destroys every object and clears timers, coroutines, time and the scene.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToList()) if (go.transform.parent == null) DestroyNow(go);
            Objects.Clear();
            routines.Clear();
            timers.Clear();
            destroys.Clear();
            sceneLoad = null;
            sceneToLoad = null;
            Time.Reset();
            UnityEngine.SceneManagement.SceneManager.activeName = string.Empty;
            Resetting?.Invoke();
        }

        private static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in Behaviours()) if (mb.awoken && !mb.destroyed) Call(mb, message, args);
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return Objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        private static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        internal static void Register(GameObject go) { Objects.Add(go); }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed) Call(mb, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            var all = new List<GameObject>();
            CollectTree(go, all);
            foreach (GameObject g in all)
            {
                if (g != go && !g.activeSelf) continue;
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    if (active)
                    {
                        if (!mb.awoken) Awaken(mb);
                        else if (mb.enabled) Call(mb, "OnEnable");
                    }
                    else if (mb.awoken && mb.enabled)
                    {
                        Call(mb, "OnDisable");
                        StopAllCoroutines(mb);
                    }
                }
            }
        }

        private static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children.ToList()) CollectTree(child.gameObject, into);
        }

        internal static MethodInfo FindMethod(Type type, string name, int argCount = -1)
        {
            var key = (type, name + "/" + argCount);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (argCount < 0 || m.GetParameters().Length == argCount));
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        /// <summary>Sends a message to one behaviour, as the engine does: exceptions are logged.</summary>
        internal static void Call(MonoBehaviour mb, string name, params object[] args)
        {
            // The method must have exactly as many parameters as arguments are sent, so an
            // OnCollisionEnter2D declared without its parameter is not called here, though Unity
            // calls it.
            MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            var r = new Routine { owner = owner, origin = routine };
            r.stack.Push(routine);
            var handle = new Coroutine(r);
            routines.Add(r);
            Advance(r);
            return handle;
        }

        internal static void StopCoroutine(MonoBehaviour owner, object routine)
        {
            foreach (Routine r in routines)
            {
                if (r.owner == owner && (ReferenceEquals(r.origin, routine) || (routine is Coroutine c && ReferenceEquals(c.routine, r))))
                    r.done = true;
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Routine r in routines) if (ReferenceEquals(r.owner, owner)) r.done = true;
        }

        internal static bool IsDone(object routine) { return ((Routine)routine).done; }

        private static void Advance(Routine r)
        {
            while (!r.done)
            {
                IEnumerator top = r.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    r.done = true;
                    return;
                }
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0) r.done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    r.stack.Push(nested);
                    continue;
                }
                r.waitingOn = current;
                if (current is WaitForSeconds w) r.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        private static bool Ready(Routine r)
        {
            switch (r.waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time >= r.resumeAt - 1e-5f;
                case CustomYieldInstruction c:
                    return !c.keepWaiting;
                case Coroutine c:
                    return c.routine == null || IsDone(c.routine);
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        private static void RunRoutines(bool endOfFrame)
        {
            foreach (Routine r in routines.ToList())
            {
                if (r.done) continue;
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) { r.done = true; continue; }
                if ((r.waitingOn is WaitForEndOfFrame) != endOfFrame) continue;
                if (Ready(r)) Advance(r);
            }
            routines.RemoveAll(r => r.done);
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time)
        {
            timers.Add(new Timer { owner = owner, method = method, at = Time.time + time });
        }

        internal static void CancelInvoke(MonoBehaviour owner)
        {
            timers.RemoveAll(t => ReferenceEquals(t.owner, owner));
        }

        private static void RunTimers()
        {
            foreach (Timer t in timers.ToList())
            {
                if (t.owner.destroyed) { timers.Remove(t); continue; }
                if (Time.time < t.at - 1e-5f || !Live(t.owner)) continue;
                timers.Remove(t);
                Call(t.owner, t.method);
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            destroys.Add(new PendingDestroy { target = obj, at = Time.time + delay });
        }

        private static void RunDestroys()
        {
            foreach (PendingDestroy d in destroys.ToList())
            {
                if (Time.time < d.at - 1e-5f) continue;
                destroys.Remove(d);
                if (!d.target.destroyed) DestroyNow(d.target);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyComponent(c);
                go.destroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                Objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) DestroyNow(c.gameObject);
                else
                {
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                }
            }
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable");
                Call(mb, "OnDestroy");
                StopAllCoroutines(mb);
                CancelInvoke(mb);
            }
            c.destroyed = true;
            if (c.gameObject != null) c.gameObject.RaiseDestroyed(c);
        }

        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is Component comp)
            {
                GameObject copyGo = (GameObject)Clone(comp.gameObject, parent);
                return copyGo.components[comp.gameObject.components.IndexOf(comp)];
            }
            if (!(original is GameObject go)) return (Object)memberwiseClone.Invoke(original, null);
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(go, parent, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
            if (copy.activeInHierarchy) ActiveChanged(copy, true);
            return copy;
        }

        /// <summary>
        /// As Instantiate does: each component of the copy is a new instance (its own field
        /// initialisers run), its serialized fields are copied, lists and arrays are copied, and
        /// references to objects inside the copied tree point at their copies.
        /// </summary>
        private static GameObject CloneTree(GameObject go, Transform parent, Dictionary<Object, Object> map, bool root = true)
        {
            // Only a root copied from an asset, or one placed with no parent, gets the "(Clone)"
            // suffix, whereas Unity appends it to the root of every instantiated copy.
            var copy = new GameObject(root && (go.isAsset || parent == null) ? go.name + "(Clone)" : go.name);
            copy.tag = go.tag;
            copy.layer = go.layer;
            if (!go.activeSelf) copy.SetActive(false);
            if (go.transform is RectTransform rect) rect.CopyTo(RectTransform.Ensure(copy));
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = go.transform.localPosition;
            copy.transform.localRotation = go.transform.localRotation;
            copy.transform.localScale = go.transform.localScale;
            map[go] = copy;
            map[go.transform] = copy.transform;
            foreach (Component c in go.components.Skip(1))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.owner = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in go.transform.children) CloneTree(child.gameObject, copy.transform, map, false);
            return copy;
        }

        private static readonly object notCopied = new object();

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                bool engineType = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !(engineType || (f.IsPublic ? !f.IsNotSerialized : f.IsDefined(typeof(SerializeField))))) continue;
                    object value = CopyValue(f.GetValue(from), map);
                    if (value != notCopied) f.SetValue(to, value);
                }
            }
        }

        /// <summary>What serialization would carry over: values, strings, object references, lists,
        /// arrays and [Serializable] classes; anything else keeps the new instance's own.</summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly)
            {
                object copy = memberwiseClone.Invoke(value, null);
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.IsNotSerialized) continue;
                    object fieldValue = CopyValue(f.GetValue(value), map);
                    if (fieldValue != notCopied) f.SetValue(copy, fieldValue);
                }
                return copy;
            }
            return notCopied;
        }

        internal static AsyncOperation LoadScene(string name)
        {
            sceneToLoad = name;
            sceneLoad = new AsyncOperation();
            return sceneLoad;
        }

        private static void FinishSceneLoad()
        {
            foreach (GameObject go in Objects.ToList())
            {
                if (go.transform.parent == null && !go.keptOnLoad && !go.destroyed) DestroyNow(go);
            }
            // Nothing is created for the new scene here, unlike Unity, which instantiates the
            // objects saved in the scene; only the active name changes and the loaded event is
            // raised.
            UnityEngine.SceneManagement.SceneManager.activeName = sceneToLoad;
            Time.timeSinceLevelLoad = 0f;
            sceneToLoad = null;
            sceneLoad.progress = 1f;
            sceneLoad.isDone = true;
            UnityEngine.SceneManagement.SceneManager.RaiseLoaded();
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly object routine;
        internal Coroutine(object routine) { this.routine = routine; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        /// <summary>
        /// The engine never reads this: a load finishes on the next Step even when it is false,
        /// while Unity holds such a load at progress 0.9 until it is set to true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }
}
