using System;
using UnityEngine;

/// <summary>
/// Small helpers the scene and prefab builders share. A child is parented before it gets its
/// components, so that nothing wakes before its fields are wired.
/// </summary>
public static class Build
{
    /// <summary>A prefab root (an asset, not in the scene), registered with Resources under the path.</summary>
    public static GameObject Prefab(string path, string name = null)
    {
        GameObject go = GameObject.CreatePrefab(name ?? path.Substring(path.LastIndexOf('/') + 1));
        Resources.Register(path, go);
        return go;
    }

    /// <summary>A prefab that the scene's fields point at (not loaded through Resources).</summary>
    public static GameObject Asset(string name)
    {
        return GameObject.CreatePrefab(name);
    }

    /// <summary>Sets a serialized field by name, public or private, as the inspector would.</summary>
    public static void Set(object target, string field, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            System.Reflection.FieldInfo f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
            {
                f.SetValue(target, value);
                return;
            }
        }
        throw new ArgumentException(target.GetType().Name + " has no field " + field);
    }

    /// <summary>A scene root that stays inactive until <see cref="Wake"/>; its scripts wake then.</summary>
    public static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    public static GameObject Child(GameObject parent, string name, string layer = null, Vector3 localPosition = default)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        go.SetActive(true);
        if (layer != null)
        {
            go.layer = LayerMask.NameToLayer(layer);
        }
        return go;
    }

    public static T Add<T>(GameObject go, Action<T> init = null) where T : Component
    {
        T c = go.AddComponent<T>();
        init?.Invoke(c);
        return c;
    }

    /// <summary>Activates scene roots in the order given (their Awake and OnEnable run now).</summary>
    public static void Wake(params GameObject[] roots)
    {
        foreach (GameObject go in roots)
        {
            go.SetActive(true);
        }
    }
}
