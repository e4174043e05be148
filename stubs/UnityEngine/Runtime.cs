// Stand-in for the engine's player loop: script messages, coroutines, Invoke, destroy, and the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// The player loop of the stand-in. The start calls <see cref="Step"/> once a frame; every line the
    /// engine prints (logs and shown text changes) goes through <see cref="Output"/>.
    /// </summary>
    public static class Runtime
    {
        internal class PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
        }

        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> s_invokes = new List<PendingInvoke>();
        static readonly List<Object> s_toDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, float>> s_delayedDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Where printed lines go; the start leaves it on the console, tests may collect them.</summary>
        public static Action<string> Output = Console.WriteLine;

        /// <summary>Empties the world and resets time, so that a new scene can be built.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                go.m_destroyed = true;
                foreach (Component c in go.m_components) c.m_destroyed = true;
            }
            s_gameObjects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_toDestroy.Clear();
            s_delayedDestroy.Clear();
            Physics2D.Clear();
            Resources.Clear();
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = Time.fixedTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
        }

        /// <summary>Runs one frame of the player loop for <paramref name="dt"/> seconds of real time.</summary>
        public static void Step(float dt)
        {
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            RunStarts();
            float frameDelta = Time.deltaTime;
            // Every fixed step that fits into the elapsed time is run, however large dt is. Unity
            // caps one frame's catch-up at Time.maximumDeltaTime, but this stub has no cap, so a
            // long dt such as 5 seconds with a 0.02 fixed step runs 250 FixedUpdate and physics
            // steps in one frame.
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                RunStarts();
            }
            Time.deltaTime = frameDelta;
            Broadcast("Update");
            RunInvokes();
            RunCoroutines();
            Broadcast("LateUpdate");
            EndOfFrame();
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_started || !mb.m_awoken || !mb.isActiveAndEnabled) continue;
                mb.m_started = true;
                if (Call(mb, "Start") is IEnumerator e) mb.StartCoroutine(e);
            }
        }

        static void Broadcast(string message)
        {
            s_behaviours.RemoveAll(b => b.m_destroyed);
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
            {
                if (mb.m_started && mb.isActiveAndEnabled) Call(mb, message);
            }
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke inv in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(inv)) continue;
                if (!inv.Owner) { s_invokes.Remove(inv); continue; }
                if (inv.At > Time.time) continue;
                s_invokes.Remove(inv);
                Call(inv.Owner, inv.Method);
            }
        }

        static void EndOfFrame()
        {
            foreach (var d in s_delayedDestroy.ToArray())
            {
                if (d.Value <= Time.time) { s_delayedDestroy.Remove(d); s_toDestroy.Add(d.Key); }
            }
            while (s_toDestroy.Count > 0)
            {
                Object o = s_toDestroy[0];
                s_toDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t <= 0f) { if (!s_toDestroy.Contains(obj)) s_toDestroy.Add(obj); }
            else s_delayedDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                List<Transform> all = new List<Transform>();
                go.transform.Walk(all, true);
                foreach (Transform t in all)
                {
                    if (!t.gameObject.activeInHierarchy) continue;
                    foreach (Component c in t.gameObject.m_components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.m_awoken && mb.enabled && !mb.m_destroyed) Call(mb, "OnDisable");
                    }
                }
                foreach (Transform t in all)
                {
                    foreach (Component c in t.gameObject.m_components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Call(mb, "OnDestroy");
                    }
                }
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                go.transform.m_parent = null;
                foreach (Transform t in all)
                {
                    foreach (Component c in t.gameObject.m_components) { c.m_destroyed = true; c.OnRemoved(); }
                    t.gameObject.m_destroyed = true;
                    s_gameObjects.Remove(t.gameObject);
                }
            }
            else if (obj is Component comp)
            {
                if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
                if (comp is MonoBehaviour mb)
                {
                    if (mb.m_awoken && mb.isActiveAndEnabled) Call(mb, "OnDisable");
                    if (mb.m_awoken) Call(mb, "OnDestroy");
                }
                comp.m_destroyed = true;
                comp.OnRemoved();
                comp.gameObject?.m_components.Remove(comp);
            }
            else
            {
                obj.m_destroyed = true;
            }
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            c.OnAdded();
        }

        /// <summary>Awake and OnEnable for a script that has just come alive in an active hierarchy.</summary>
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed) return;
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.m_destroyed) Call(mb, "OnEnable");
        }

        internal static List<GameObject> ActiveSubtree(GameObject go)
        {
            List<Transform> ts = new List<Transform>();
            go.transform.Walk(ts, false);
            return ts.ConvertAll(t => t.gameObject);
        }

        internal static void ActivationChanged(GameObject go, List<GameObject> before)
        {
            List<GameObject> after = ActiveSubtree(go);
            foreach (GameObject g in before)
            {
                if (after.Contains(g)) continue;
                foreach (Component c in g.m_components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.m_awoken && mb.enabled && !mb.m_destroyed)
                    {
                        Call(mb, "OnDisable");
                        StopCoroutines(mb);
                    }
                }
            }
            foreach (GameObject g in after)
            {
                if (before.Contains(g)) continue;
                foreach (Component c in g.m_components.ToArray())
                {
                    if (g.activeInHierarchy) Activate(c);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (enabled) Activate(mb);
            else if (mb.m_awoken) Call(mb, "OnDisable");
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod) { found = m; break; }
                }
                if (found != null) break;
            }
            s_methods[(type, name)] = found;
            return found;
        }

        /// <summary>Sends a script message by name, as the engine does; an exception is logged, not thrown.</summary>
        internal static object Call(object target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static bool Handles(object target, string name) => Find(target.GetType(), name) != null;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { m_owner = owner, m_root = routine };
            co.m_stack.Push(routine);
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_coroutines) if (co.m_owner == owner && co.m_root == routine) co.m_done = true;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_coroutines) if (ReferenceEquals(co.m_owner, owner)) co.m_done = true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done || !co.m_owner || !co.m_owner.gameObject.activeInHierarchy) { co.m_done = true; continue; }
                if (co.m_waitingOn is Coroutine other && !other.m_done) continue;
                if (co.m_waitingOn is int frame && frame >= Time.frameCount) continue;
                if (co.m_resumeAt >= 0f && Time.time < co.m_resumeAt) continue;
                Advance(co);
            }
            s_coroutines.RemoveAll(c => c.m_done);
        }

        static void Advance(Coroutine co)
        {
            co.m_waitingOn = null;
            co.m_resumeAt = -1f;
            while (!co.m_done)
            {
                if (co.m_stack.Count == 0) { co.m_done = true; return; }
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_done = true;
                    return;
                }
                if (!moved) { co.m_stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is WaitForSeconds w) { co.m_resumeAt = Time.time + w.m_seconds; co.m_waitingOn = Time.frameCount; return; }
                if (cur is Coroutine c) { co.m_waitingOn = c; return; }
                if (cur is IEnumerator nested)
                {
                    co.m_stack.Push(nested);
                    continue;
                }
                // Every other yielded value, including WaitForEndOfFrame and WaitForFixedUpdate,
                // only waits for the next frame's coroutine pass here. Unity resumes
                // WaitForEndOfFrame at the end of the same frame and WaitForFixedUpdate after the
                // next fixed step.
                co.m_waitingOn = Time.frameCount;
                return;
            }
        }
    }
}
