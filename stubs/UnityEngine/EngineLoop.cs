// Part of the Unity engine stand-in, not a Unity type: the frame loop that plays the engine's part.
// It sends MonoBehaviour messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy), steps coroutines and destroys objects at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        class Routine
        {
            public MonoBehaviour Owner;
            public IEnumerator Root;
            public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
            public Coroutine Handle;
            public object Wait;
            public float Until;
        }

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly HashSet<Object> s_Kept = new HashSet<Object>();
        static readonly HashSet<Behaviour> s_Awoken = new HashSet<Behaviour>();
        static readonly HashSet<Behaviour> s_Started = new HashSet<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<Routine> s_Routines = new List<Routine>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Messages = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.Advance();
            foreach (var b in LiveBehaviours().Where(b => b.isActiveAndEnabled && s_Awoken.Contains(b) && !s_Started.Contains(b)).ToList())
            {
                if (!b.isActiveAndEnabled || !s_Started.Add(b)) continue;
                Send(b, "Start");
            }
            foreach (var b in LiveBehaviours().Where(b => s_Started.Contains(b)).ToList())
                if (b.isActiveAndEnabled) Send(b, "Update");
            StepRoutines(false);
            foreach (var b in LiveBehaviours().Where(b => s_Started.Contains(b)).ToList())
                if (b.isActiveAndEnabled) Send(b, "LateUpdate");
            StepRoutines(true);
            foreach (var pending in s_PendingDestroy.Where(p => p.Value <= Time.time).ToList())
            {
                s_PendingDestroy.Remove(pending);
                DestroyNow(pending.Key);
            }
        }

        /// <summary>Runs frames, about a hundred a second, until the condition holds or the time is up.</summary>
        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            var end = Time.realtimeSinceStartup + timeoutSeconds;
            while (!done())
            {
                if (Time.realtimeSinceStartup > end) return false;
                Step();
                Thread.Sleep(10);
            }
            return true;
        }

        public static void RunFor(float seconds) { RunUntil(() => false, seconds); }

        static IEnumerable<Behaviour> LiveBehaviours()
        {
            return s_GameObjects.ToList().SelectMany(g => g.m_Components.OfType<Behaviour>()).Where(b => !b.m_Destroyed);
        }

        internal static IEnumerable<Object> FindObjects(Type type) { return FindAll(type, true); }

        /// <summary>The live objects of that type, inactive ones included unless activeOnly.</summary>
        internal static IEnumerable<Object> FindAll(Type type, bool activeOnly = false)
        {
            var live = s_GameObjects.Where(g => !g.m_Destroyed && (!activeOnly || g.activeInHierarchy)).ToList();
            if (type.IsAssignableFrom(typeof(GameObject))) return live.Where(type.IsInstanceOfType);
            return live.SelectMany(g => g.m_Components).Where(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        }

        internal static void Register(GameObject go) { s_GameObjects.Add(go); }

        /// <summary>
        /// A child object makes its whole root kept here. Unity keeps only root objects and only
        /// warns for a child.
        /// </summary>
        internal static void KeepOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) s_Kept.Add(go.transform.root.gameObject);
        }

        /// <summary>Destroys every object that isn't kept with DontDestroyOnLoad, as a scene change does.</summary>
        public static void UnloadScene()
        {
            foreach (var go in s_GameObjects.Where(g => g.transform.parent == null && !s_Kept.Contains(g)).ToList())
                DestroyNow(go);
            Time.LevelLoaded();
        }

        internal static void Added(Component component)
        {
            var b = component as Behaviour;
            if (b == null || !b.gameObject.activeInHierarchy) return;
            Awaken(b);
            if (b.isActiveAndEnabled) Enabled(b);
        }

        internal static void Awaken(Behaviour b)
        {
            if (s_Awoken.Add(b)) Send(b, "Awake");
        }

        internal static void Enabled(Behaviour b)
        {
            if (s_Awoken.Contains(b)) Send(b, "OnEnable");
        }

        internal static void Disabled(Behaviour b)
        {
            if (s_Awoken.Contains(b)) Send(b, "OnDisable");
        }

        internal static void Destroy(Object obj, float delay) { s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var child in go.transform.m_Children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.m_Components.ToList()) DestroyNow(c);
                go.transform.SetParent(null);
                go.m_Destroyed = true;
                s_GameObjects.Remove(go);
                s_Kept.Remove(go);
                return;
            }
            var b = obj as Behaviour;
            if (b != null)
            {
                if (b.isActiveAndEnabled) Disabled(b);
                if (s_Awoken.Contains(b)) Send(b, "OnDestroy");
                StopAllCoroutines(b as MonoBehaviour);
                s_Awoken.Remove(b);
                s_Started.Remove(b);
            }
            obj.m_Destroyed = true;
            var component = obj as Component;
            // A Transform is only marked destroyed, with no message. Unity refuses to destroy a
            // Transform and logs an error.
            if (component != null && !(component is Transform)) component.gameObject.m_Components.Remove(component);
        }

        static void Send(Behaviour b, string message)
        {
            var method = FindMessage(b.GetType(), message);
            if (method == null) return;
            try
            {
                var result = method.Invoke(b, null) as IEnumerator;
                if (result != null && b is MonoBehaviour) StartCoroutine((MonoBehaviour)b, result);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo FindMessage(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo method;
            if (s_Messages.TryGetValue(key, out method)) return method;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
                method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return s_Messages[key] = method;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var r = new Routine { Owner = owner, Root = routine, Handle = new Coroutine() };
            r.Stack.Push(routine);
            s_Routines.Add(r);
            Advance(r);
            return r.Handle;
        }

        internal static void StopCoroutine(Coroutine handle)
        {
            foreach (var r in s_Routines.Where(r => r.Handle == handle).ToList()) End(r);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var r in s_Routines.Where(r => r.Owner == owner && r.Root == routine).ToList()) End(r);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var r in s_Routines.Where(r => ReferenceEquals(r.Owner, owner)).ToList()) End(r);
        }

        static void End(Routine r)
        {
            r.Handle.m_Done = true;
            s_Routines.Remove(r);
        }

        static void StepRoutines(bool endOfFrame)
        {
            foreach (var r in s_Routines.ToList())
            {
                if (!s_Routines.Contains(r)) continue;
                if (r.Owner.m_Destroyed || !r.Owner.gameObject.activeInHierarchy) { End(r); continue; }
                if (Ready(r, endOfFrame)) Advance(r);
            }
        }

        static bool Ready(Routine r, bool endOfFrame)
        {
            var w = r.Wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= r.Until;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            return true;
        }

        static void Advance(Routine r)
        {
            while (true)
            {
                var top = r.Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    End(r);
                    Debug.LogException(e);
                    return;
                }
                if (!moved)
                {
                    r.Stack.Pop();
                    if (r.Stack.Count == 0) { End(r); return; }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator && !(current is CustomYieldInstruction))
                {
                    r.Stack.Push((IEnumerator)current);
                    continue;
                }
                r.Wait = current;
                var seconds = current as WaitForSeconds;
                if (seconds != null) r.Until = Time.time + seconds.m_Seconds;
                return;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// Only 0 or 1 here. Unity reports the fraction done while loading.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// Ignored here. In Unity, false holds a scene load short of done until it is set back to
        /// true.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
    }
}
