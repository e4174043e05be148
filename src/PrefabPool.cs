/*
 * Holds inactive copies of one prefab, loaded from Resources, under a parent object named Pool_
 * plus the key. GetInstance hands out the most recently returned copy, or instantiates a new one
 * when none is left. ReleaseInstance only queues the object; the pool's own Update later reparents
 * it, resets its scale, deactivates it and puts it back. A released object therefore stays active
 * until that Update runs.
 */
using System.Collections.Generic;
using UnityEngine;
public class PrefabPool : MonoBehaviour
{
    public List<GameObject> Pool = new List<GameObject>();
    GameObject m_prefab;
    string m_path;
    string m_name;
    List<GameObject> m_pendingRecycle = new List<GameObject>();
    int m_count;

    public static PrefabPool MakePool(Transform parent, string name, string prefabPath, int count)
    {
        GameObject poolObj = new GameObject(string.Format("Pool_{0}", name));
        poolObj.transform.SetParent(parent);
        PrefabPool pool = poolObj.AddComponent<PrefabPool>();
        pool.MakePool(name, prefabPath, count);
        return pool;
    }
    private void MakePool(string name, string path, int count)
    {
        m_path = path;
        m_name = name;
        m_prefab = Resources.Load<GameObject>(m_path);
        for (int i = 0; i < count; ++i)
        {
            GameObject instance = CreateInstance();
            Pool.Add(instance);
        }
    }

    public GameObject GetInstance()
    {
        GameObject instance;
        if (Pool.Count > 0)
        {
            instance = Pool[Pool.Count - 1];
            instance.SetActive(true);
            Pool.RemoveAt(Pool.Count - 1);
        }
        else
        {
            instance = CreateInstance();
            instance.SetActive(true);
        }
        return instance;
    }

    public void ReleaseInstance(GameObject instance)
    {
        // Releasing the same object twice before the next Update queues it only once, so it is not
        // added to Pool twice.
        if (!m_pendingRecycle.Contains(instance))
        {
            m_pendingRecycle.Add(instance);
        }
    }

    void ReleaseInstanceInternal(GameObject instance)
    {
        instance.transform.SetParent(transform);
        instance.transform.localScale = Vector3.one;
        instance.SetActive(false);
        Pool.Add(instance);
    }

    GameObject CreateInstance()
    {
        GameObject instance = GameObject.Instantiate(m_prefab, transform);
        // m_count only grows, so names stay unique: a pool of 10 keyed Arrow yields Arrow_0 to
        // Arrow_9, and the next new copy is Arrow_10.
        instance.name = string.Format("{0}_{1}", m_name, m_count);
        instance.gameObject.SetActive(false);
        m_count++;
        return instance;
    }
    void Update()
    {
        if (m_pendingRecycle.Count > 0)
        {
            foreach (GameObject instance in m_pendingRecycle)
            {
                ReleaseInstanceInternal(instance);
            }
            m_pendingRecycle.Clear();
        }
    }
}
