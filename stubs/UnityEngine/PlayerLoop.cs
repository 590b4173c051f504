// Stand-in for the Unity engine (not Unity itself): MonoBehaviour, coroutines, Invoke and the
// player loop (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy,
// OnValidate), plus the host-side calls by which an example or a test does what a scene and the
// editor do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal bool enableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            PlayerLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void Invoke(string methodName, float time) =>
            PlayerLoop.invokes.Add((this, methodName, Time.time + time));

    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private float m_waitUntil;
        private Coroutine m_waitFor;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            m_stack.Push(routine);
        }

        /// <summary>
        /// Runs the routine up to its next yield that waits; a nested enumerator runs at once, as
        /// its caller's continuation.
        /// </summary>
        internal void Step()
        {
            if (done || Time.time < m_waitUntil || (m_waitFor != null && !m_waitFor.done))
                return;
            m_waitFor = null;
            while (m_stack.Count > 0)
            {
                var top = m_stack.Peek();
                if (!top.MoveNext())
                {
                    m_stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        m_stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        m_waitUntil = Time.time + wait.seconds;
                        return;
                    case Coroutine other:
                        if (other.done)
                            continue;
                        m_waitFor = other;
                        return;
                    default:
                        return;
                }
            }
            done = true;
        }
    }

    /// <summary>
    /// The engine's side: which scripts run, and when.
    /// </summary>
    internal static class PlayerLoop
    {
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Object> s_toDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        private static int s_loading;
        private static List<GameObject> s_loaded;

        public static bool IsLoading => s_loading > 0;

        public static void Register(GameObject go)
        {
            s_objects.Add(go);
            s_loaded?.Add(go);
        }

        public static IEnumerable<GameObject> SceneObjects() => s_objects.Where(go => !go.isAsset && !go.destroyed).ToList();

        /// <summary>
        /// Objects made inside build wake together when it returns, after their fields are set,
        /// as the objects of a loaded scene or an instantiated prefab do.
        /// </summary>
        public static T Loading<T>(Func<T> build, bool wake)
        {
            var outer = s_loaded;
            s_loaded = new List<GameObject>();
            s_loading++;
            List<GameObject> made;
            T result;
            try
            {
                result = build();
            }
            finally
            {
                s_loading--;
                made = s_loaded;
                s_loaded = outer;
                s_loaded?.AddRange(made);
            }
            if (wake)
                Wake(made);
            return result;
        }

        public static void Wake(IEnumerable<GameObject> objects)
        {
            var behaviours = objects.Where(go => !go.isAsset && go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in behaviours)
            {
                if (!b.awoken)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
                if (b.enabled && !b.enableCalled && b.gameObject.activeInHierarchy)
                {
                    b.enableCalled = true;
                    Call(b, "OnEnable");
                }
            }
        }

        public static void Added(Component component)
        {
            if (!IsLoading && component is MonoBehaviour && !component.gameObject.isAsset)
                Wake(new[] { component.gameObject });
        }

        public static void ActiveChanged(GameObject go, bool active)
        {
            if (IsLoading || go.isAsset)
                return;
            var subtree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
            if (active)
            {
                Wake(subtree);
                return;
            }
            foreach (var b in subtree.SelectMany(o => o.components.OfType<MonoBehaviour>()))
            {
                Disable(b);
                foreach (var c in coroutines.Where(c => c.owner == b))
                    c.done = true;
            }
        }

        public static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || !b.awoken || !b.gameObject.activeInHierarchy)
                return;
            if (b.enabled)
            {
                b.enableCalled = true;
                Call(b, "OnEnable");
            }
            else
            {
                Disable(b);
            }
        }

        private static void Disable(MonoBehaviour b)
        {
            if (!b.enableCalled)
                return;
            b.enableCalled = false;
            Call(b, "OnDisable");
        }

        public static void Destroy(Object obj)
        {
            if (obj != null && !s_toDestroy.Contains(obj))
                s_toDestroy.Add(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                    DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList())
                    DestroyNow(c);
                go.transform.m_parent?.children.Remove(go.transform);
                s_objects.Remove(go);
            }
            else if (obj is MonoBehaviour b)
            {
                Disable(b);
                if (b.awoken)
                    Call(b, "OnDestroy");
                b.gameObject.components.Remove(b);
            }
            else if (obj is Component c && !(c is Transform))
            {
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Calls a script's message method by name, public or not, if it has one.
        /// </summary>
        public static void Call(MonoBehaviour target, string name, object argument = null)
        {
            bool withArgument = argument != null;
            var key = (target.GetType(), name, withArgument);
            if (!s_methods.TryGetValue(key, out var method))
            {
                for (var type = target.GetType(); type != null && method == null; type = type.BaseType)
                {
                    method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (withArgument ? 1 : 0));
                }
                s_methods[key] = method;
            }
            if (method == null)
                return;
            try
            {
                var result = method.Invoke(target, withArgument ? new[] { argument } : null);
                if (result is IEnumerator routine && method.ReturnType == typeof(IEnumerator))
                    target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                // Like Unity, an exception in one script is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }

        private static List<MonoBehaviour> Running() =>
            SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<MonoBehaviour>())
                .Where(b => b.enabled && b.awoken).ToList();

        public static void Frame()
        {
            Time.deltaTime = Time.fixedDeltaTime;
            foreach (var b in Running().Where(b => !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in Running())
                Call(b, "FixedUpdate");
            foreach (var invoke in invokes.Where(i => i.time <= Time.time).ToList())
            {
                invokes.Remove(invoke);
                if (!invoke.target.destroyed)
                    Call(invoke.target, invoke.method);
            }
            foreach (var b in Running())
                Call(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                if (c.owner.destroyed)
                    c.done = true;
                c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var b in Running())
                Call(b, "LateUpdate");
            Camera.current = Camera.main;
            Input.EndFrame();
            foreach (var obj in s_toDestroy.ToList())
                DestroyNow(obj);
            s_toDestroy.Clear();
            Time.time += Time.deltaTime;
        }

        public static void Clear()
        {
            s_objects.Clear();
            s_toDestroy.Clear();
            coroutines.Clear();
            invokes.Clear();
            Time.time = 0;
            Camera.current = null;
            Resources.s_assets.Clear();
        }
    }

    /// <summary>
    /// HOST SIDE: what a scene file, the editor and the player do in Unity, done by the example
    /// and the tests. Not part of Unity's API.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// The file that the editor's file panel hands back.
        /// </summary>
        public static string OfferedFile;

        /// <summary>
        /// Replaces the scene: objects made inside build are woken (OnValidate, Awake, OnEnable)
        /// after build has set their fields.
        /// </summary>
        public static void LoadScene(Action build)
        {
            PlayerLoop.Clear();
            var made = new List<GameObject>();
            PlayerLoop.Loading(() =>
            {
                build();
                return 0;
            }, wake: false);
            made.AddRange(PlayerLoop.SceneObjects());
            foreach (var b in made.SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => !b.awoken))
                PlayerLoop.Call(b, "OnValidate");
            PlayerLoop.Wake(made);
        }

        /// <summary>
        /// Makes an object a prefab asset (its scripts do not run) and, with a name, loadable by
        /// Resources.Load.
        /// </summary>
        public static GameObject MakePrefab(GameObject go, string resourceName = null)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
                t.gameObject.isAsset = true;
            if (resourceName != null)
                Resources.s_assets[resourceName] = go;
            return go;
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
                PlayerLoop.Frame();
        }

        public static void RunFor(float seconds) => Step((int)Math.Round(seconds / Time.fixedDeltaTime));

        /// <summary>
        /// Presses an inspector button: calls the method by name; an exception is logged.
        /// </summary>
        public static void PressButton(MonoBehaviour target, string method) => PlayerLoop.Call(target, method);

        /// <summary>
        /// An inspector edit: sets the field, then calls its OnValueChanged callback and
        /// OnValidate.
        /// </summary>
        public static void EditField(MonoBehaviour target, string field, object value)
        {
            var f = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            f.SetValue(target, value);
            foreach (var changed in f.GetCustomAttributes<NaughtyAttributes.OnValueChangedAttribute>())
                PlayerLoop.Call(target, changed.CallbackName);
            PlayerLoop.Call(target, "OnValidate");
        }

        /// <summary>
        /// Physics: other's collider enters or leaves target's trigger.
        /// </summary>
        public static void Trigger(GameObject target, Collider other, bool enter) =>
            target.SendMessage(enter ? "OnTriggerEnter" : "OnTriggerExit", other);

        /// <summary>
        /// A mouse click on an object with a collider: its OnMouseDown message.
        /// </summary>
        public static void ClickObject(GameObject target) => target.SendMessage("OnMouseDown");

        /// <summary>
        /// A left click in the next frame, over a UI element or the scene.
        /// </summary>
        public static void Click(bool overUI)
        {
            Input.s_mouseDown = true;
            EventSystems.EventSystem.s_pointerOverUI = overUI;
        }
    }
}
