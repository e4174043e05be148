// Stand-in for the engine's serializer: which fields it keeps, the defaults it fills in, and Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serialization
    {
        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        /// <summary>The fields the engine serializes: public or [SerializeField], not static, const, readonly or [NonSerialized].</summary>
        internal static List<FieldInfo> Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out List<FieldInfo> list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                // Base classes first, each class's fields in declaration order, as the engine writes them.
                int at = 0;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.GetCustomAttribute<NonSerializedAttribute>() != null) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    list.Insert(at++, f);
                }
            }
            s_fields[type] = list;
            return list;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElement(t.GetGenericArguments()[0]);
            if (t.IsAbstract || t.IsInterface || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.GetCustomAttribute<SerializableAttribute>() != null && (t.IsValueType || t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static bool IsElement(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(t);

        internal static bool IsPlainClass(Type t) => !t.IsValueType && t != typeof(string) && !t.IsArray && !typeof(IList).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t);

        /// <summary>As the engine leaves a new script or asset: null strings, arrays and lists become empty and serializable classes get an instance.</summary>
        internal static void FillNulls(object obj, int depth = 0)
        {
            // Nested serializable classes are filled only down to eight levels. Anything deeper
            // stays null in this stub, while Unity's serializer goes down to a depth of ten.
            if (depth > 7) return;
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                Type t = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (typeof(Object).IsAssignableFrom(t)) continue;
                    else v = New(t);
                    f.SetValue(obj, v);
                }
                if (v != null && IsPlainClass(t)) FillNulls(v, depth + 1);
            }
        }

        internal static object New(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>Copies a serialized value, pointing references to cloned objects at their clones.</summary>
        internal static object CopyValue(object v, Type t, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return v;
            if (t.IsArray)
            {
                Array src = (Array)v;
                Type et = t.GetElementType();
                Array dst = Array.CreateInstance(et, src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), et, map), i);
                return dst;
            }
            if (v is IList list)
            {
                Type et = t.GetGenericArguments()[0];
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object e in list) dst.Add(CopyValue(e, et, map));
                return dst;
            }
            object copy = t.IsValueType ? v : New(t);
            if (t.IsValueType && Fields(t).Count == 0) return v;
            CopyFields(v, copy, map);
            return copy;
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
            }
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original is Component oc ? oc.gameObject : original as GameObject;
            if (srcRoot == null)
            {
                Object copy = (Object)Serialization.New(original.GetType());
                Serialization.CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Transform> src = new List<Transform>();
            srcRoot.transform.Walk(src, true);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = null;
            foreach (Transform st in src)
            {
                GameObject sgo = st.gameObject;
                GameObject go = new GameObject(sgo == srcRoot ? sgo.name + "(Clone)" : sgo.name);
                go.m_activeSelf = false;
                go.layer = sgo.layer;
                go.tag = sgo.tag;
                if (st is RectTransform) go.SetTransform(new RectTransform());
                map[sgo] = go;
                map[st] = go.transform;
                pairs.Add(new KeyValuePair<Component, Component>(st, go.transform));
                if (root == null) root = go;
                else go.transform.SetParent((Transform)map[st.m_parent], false);
                foreach (Component c in sgo.m_components)
                {
                    if (c is Transform || c.m_destroyed) continue;
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    map[c] = cc;
                    pairs.Add(new KeyValuePair<Component, Component>(c, cc));
                }
            }
            foreach (var p in pairs)
            {
                Serialization.CopyFields(p.Key, p.Value, map);
                if (!(p.Value is Transform)) ((GameObject)map[p.Key.gameObject]).AddClonedComponent(p.Value);
            }
            Transform rt = root.transform;
            if (parent != null) rt.SetParent(parent, false);
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
            else if (parent != null && worldPositionStays)
            {
                rt.position = srcRoot.transform.position;
                rt.rotation = srcRoot.transform.rotation;
            }
            foreach (Transform st in src) ((GameObject)map[st.gameObject]).m_activeSelf = st.gameObject.m_activeSelf;
            Runtime.ActivationChanged(root, new List<GameObject>());
            return map[original];
        }
    }
}
