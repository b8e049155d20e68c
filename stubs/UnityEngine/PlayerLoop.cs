// Stand-in for Unity's player loop: calls the script messages (Awake, OnEnable, Start, FixedUpdate, Update,
// LateUpdate, OnDisable, OnDestroy) by name in Unity's order, runs coroutines, destroys objects and loads
// the scenes that the host program registers. The host calls Frame(); time moves by a fixed step.
// Written from the game's calls; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }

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

    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeTime;
        internal int waitFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static readonly List<KeyValuePair<AsyncOperation, string>> loads = new List<KeyValuePair<AsyncOperation, string>>();
        static readonly HashSet<AsyncOperation> additive = new HashSet<AsyncOperation>();
        static string _pendingScene;
        static int _building;
        static float _fixedTime;

        /// <summary>The code that builds each scene's objects, by scene name (any case).</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Makes an object a prefab asset: outside every scene, never found, updated or unloaded;
        /// Instantiate copies it into the scene. (Its scripts must not have woken: build it inactive.)</summary>
        public static void Asset(GameObject go)
        {
            objects.Remove(go);
            foreach (Transform t in go.transform.children) Asset(t.gameObject);
        }

        /// <summary>Runs code that makes objects; their Awake and OnEnable wait until it returns, as in a scene load.</summary>
        public static void Build(Action make)
        {
            _building++;
            try { make(); }
            finally { _building--; }
            if (_building == 0)
            {
                foreach (MonoBehaviour b in behaviours.ToArray()) if (!b.awoken && b.gameObject.activeInHierarchy) Wake(b);
            }
        }

        internal static void Added(Component c)
        {
            if (!(c is MonoBehaviour b)) return;
            behaviours.Add(b);
            if (_building == 0 && b.gameObject.activeInHierarchy) Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b.live && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.live = true;
                Send(b, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (!b.live) return;
            b.live = false;
            Send(b, "OnDisable");
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (_building > 0 && nowActive) return;
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (nowActive)
                {
                    if (b.gameObject.activeInHierarchy) Wake(b);
                }
                else if (!b.gameObject.activeInHierarchy)
                {
                    Sleep(b);
                    StopCoroutines(b);
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || !b.awoken || !b.gameObject.activeInHierarchy) return;
            if (b.enabled) Wake(b);
            else Sleep(b);
        }

        internal static object Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = Find(b.GetType(), message, args.Length);
            if (m == null) return null;
            try
            {
                object r = m.Invoke(b, args.Length == 0 ? null : args);
                if (r is IEnumerator e) StartCoroutine(b, e);
                return r;
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
                return null;
            }
        }

        static MethodInfo Find(Type type, string message, int argc)
        {
            string key = type.FullName + ":" + message + ":" + argc;
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == message && m.GetParameters().Length == argc && found == null) found = m;
                }
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines) if (c.owner == (object)owner) c.done = true;
        }

        static void Step(Coroutine c)
        {
            c.wait = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction))
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                c.waitFrame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeTime = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.done || c.owner.destroyed) return false;
            object w = c.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= c.resumeTime;
            if (w is AsyncOperation op) return op.isDone;
            if (w is Coroutine other) return other.done;
            if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
            return Time.frameCount > c.waitFrame;
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray()) if (Ready(c, endOfFrame)) Step(c);
            coroutines.RemoveAll(c => c.done || c.owner.destroyed);
        }

        static void Call(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && b.started && !b.destroyed) Send(b, message);
            }
        }

        /// <summary>Runs one frame of game time.</summary>
        public static void Frame()
        {
            Time.Advance();
            if (_pendingScene != null)
            {
                string n = _pendingScene;
                _pendingScene = null;
                Load(n);
            }
            foreach (KeyValuePair<AsyncOperation, string> l in loads.ToArray())
            {
                l.Key.progress = Mathf.Min(0.9f, l.Key.progress + 0.3f);
                if (l.Key.progress >= 0.9f)
                {
                    loads.Remove(l);
                    Load(l.Value, additive.Remove(l.Key));
                    l.Key.progress = 1f;
                    l.Key.isDone = true;
                }
            }
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.live && !b.started && !b.destroyed)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            float frame = Time.deltaTime;
            for (_fixedTime += frame; _fixedTime >= Time.fixedDeltaTime; _fixedTime -= Time.fixedDeltaTime)
            {
                // as in Unity, deltaTime in a physics step is the step's time
                Time.deltaTime = Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics.Step();
            }
            Time.deltaTime = frame;
            Call("Update");
            foreach (Animator a in Object.FindObjectsOfType<Animator>()) if (a.enabled) a.gameObject.SendMessage("OnAnimatorMove");
            RunCoroutines(false);
            Call("LateUpdate");
            RunCoroutines(true);
            foreach (KeyValuePair<Object, float> d in doomed.ToArray())
            {
                if (d.Value <= Time.time)
                {
                    doomed.Remove(d);
                    DestroyNow(d.Key);
                }
            }
            Input.EndFrame();
        }

        /// <summary>Runs frames for that much real time (game time stands while timeScale is 0).</summary>
        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / Time.step); i > 0 && !Application.quitRequested; i--) Frame();
        }

        internal static void Destroy(Object o, float t)
        {
            if (o != null) doomed.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyNow(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                objects.Remove(go);
                go.destroyed = true;
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour b)
                {
                    Sleep(b);
                    StopCoroutines(b);
                    if (b.awoken) Send(b, "OnDestroy");
                    behaviours.Remove(b);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else
            {
                o.destroyed = true;
            }
        }

        /// <summary>Destroys every object, scenes and kept ones alike, as when the player stops.</summary>
        public static void Clear()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            coroutines.Clear();
            doomed.Clear();
            loads.Clear();
            _pendingScene = null;
        }

        internal static void LoadLater(string name) { _pendingScene = name; }

        internal static AsyncOperation LoadAsync(string name, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            if (mode == LoadSceneMode.Additive) additive.Add(op);
            loads.Add(new KeyValuePair<AsyncOperation, string>(op, name));
            return op;
        }

        /// <summary>Unloads the scene's objects (not those kept by DontDestroyOnLoad) and builds the named scene;
        /// an additive scene's objects join those there.</summary>
        public static void Load(string name, bool add = false)
        {
            if (name == null || !Scenes.TryGetValue(name, out Action make))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (!add)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
                }
                foreach (string key in Scenes.Keys) if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) SceneManager.active = key;
                Time.levelStart = Time.time;
            }
            Build(make);
            SceneManager.Loaded(name, add ? LoadSceneMode.Additive : LoadSceneMode.Single);
        }
    }
}
