// Stand-in for the engine's Object, GameObject and Component: the object model the game's scripts run on.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId = 1;
        internal bool m_destroyed;
        readonly int m_id = s_nextId++;
        string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public int GetInstanceID() => m_id;
        public override string ToString() => name;
        public override bool Equals(object o) => ReferenceEquals(this, o) || (o == null && m_destroyed);
        public override int GetHashCode() => m_id;

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.m_destroyed;
            bool bn = ReferenceEquals(b, null) || b.m_destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            Runtime.ScheduleDestroy(obj, t);
        }
        /// <summary>
        /// This does nothing in this stub, whereas Unity keeps the object and its hierarchy alive
        /// when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in Runtime.FindAll(typeof(T))) return (T)o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in Runtime.FindAll(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            m_transform = rect ? new RectTransform() : new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Runtime.s_gameObjects.Add(this);
            foreach (Type t in components)
            {
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
            }
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (m_transform.parent == null ? !m_isAsset : m_transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// A prefab asset: a root that is not part of the scene, so it and its children get no messages,
        /// no physics and are not found; Instantiate makes scene objects of it. The start builds prefabs so.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_isAsset = true;
            return go;
        }
        /// <summary>
        /// An undefined tag just compares false here, whereas Unity reports an error for a tag it
        /// does not know.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            List<GameObject> before = Runtime.ActiveSubtree(this);
            m_activeSelf = value;
            Runtime.ActivationChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform))
            {
                RectTransform rt = new RectTransform();
                rt.CopyFrom(m_transform);
                rt.m_gameObject = this;
                m_components[0] = rt;
                m_transform = rt;
                return rt;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            Serialization.FillNulls(c);
            m_components.Add(c);
            Runtime.Register(c);
            if (activeInHierarchy) Runtime.Activate(c);
            return c;
        }

        internal void AddClonedComponent(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            Runtime.Register(c);
        }

        internal void SetTransform(Transform t) { m_transform = t; t.m_gameObject = this; m_components[0] = t; }

        public T GetComponent<T>() { Component c = GetComponent(typeof(T)); return c == null ? default : (T)(object)c; }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components) if (!c.m_destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_transform.GetComponentInParent<T>();

        /// <summary>
        /// Only whole names are compared, so a name containing '/' never matches a child through
        /// its path, whereas Unity reads such a name as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Runtime.s_gameObjects)
            {
                if (!go.m_destroyed && go.activeInHierarchy && go.name == name) return go;
            }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject == null ? null : m_gameObject.transform;
        public override string name { get { return m_gameObject == null ? base.name : m_gameObject.name; } set { if (m_gameObject != null) m_gameObject.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public bool CompareTag(string t) => m_gameObject.tag == t;
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) { results.Clear(); results.AddRange(transform.GetComponentsInChildren<T>(false)); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(transform.GetComponentsInChildren<T>(includeInactive)); }
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        /// <summary>Called once when the component joins a GameObject (physics parts register here).</summary>
        internal virtual void OnAdded() { }
        internal virtual void OnRemoved() { }
    }

    public class Behaviour : Component
    {
        [SerializeField] internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) Runtime.EnabledChanged(this, value);
            }
        }
        public bool isActiveAndEnabled => m_enabled && gameObject != null && gameObject.activeInHierarchy && !m_destroyed;
    }
}
