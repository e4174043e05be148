using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-wide spawner of short-lived effects and debris, all taken from PrefabManager's pools and
/// given back when their time is up.
/// </summary>
public class VFXManager : MonoBehaviour
{
    public static VFXManager Instance { get; private set; }

    List<PooledVFX> m_active = new List<PooledVFX>();

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Takes an instance of key from its pool, places it at pos with the given scale and rotation
    /// (degrees around z), and gives it back after duration seconds. An instance with a VFXBase
    /// runs its own lifetime and rotation; on any other, alpha is applied to its sprites. Returns
    /// null, with PrefabManager's warning, for an unknown key.
    /// </summary>
    public GameObject Spawn(string key, Vector3 pos, Vector3 scale, float rotation = 0f, float duration = 1f, float alpha = 1f)
    {
        GameObject instance = PrefabManager.Instance.GetInstance(key);
        if (instance == null)
        {
            return null;
        }

        // Activated before Initialize, as EffectsManager does, so the setup runs on an active object.
        instance.SetActive(true);
        instance.transform.position = pos;
        instance.transform.localScale = scale;

        VFXBase vfx = instance.GetComponent<VFXBase>();
        if (vfx != null)
        {
            vfx.PrefabKey = key;
            vfx.SetDuration(duration);
            vfx.Initialize();
            vfx.SetRotation(rotation);
            return instance;
        }

        instance.transform.rotation = Quaternion.Euler(0f, 0f, rotation);
        foreach (SpriteRenderer sr in instance.GetComponentsInChildren<SpriteRenderer>())
        {
            Color color = sr.color;
            color.a = alpha;
            sr.color = color;
        }
        m_active.Add(new PooledVFX { Key = key, Instance = instance, Life = duration });
        return instance;
    }

    /// <summary>
    /// Throws count pieces of debris of key out from pos. Each piece starts within the config's
    /// DebrisSpawnRadius of pos and at an angle in DebrisStartAngle, is sized scale times a value
    /// in DebrisScaleRange, flies at a speed in DebrisSpeedRange toward DebrisAngleOffset plus
    /// angleOffset, give or take DebrisAngleRange (degrees, 90 is straight up), plus dir, spins at
    /// up to DebrisAngleVel degrees a second, falls under gravity, and goes back to its pool after
    /// a time in DebrisLifespan.
    /// </summary>
    public void CreateDebrisExplosion(string key, Vector3 pos, Vector2 dir, int count, float scale, float angleOffset = 0f)
    {
        GameConfig cfg = GameManager.Instance.Config;
        for (int i = 0; i < count; ++i)
        {
            GameObject instance = PrefabManager.Instance.GetInstance(key);
            if (instance == null)
            {
                return;
            }
            instance.SetActive(true);

            float spawnAngle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            float spawnDist = Random.Range(cfg.DebrisSpawnRadius.x, cfg.DebrisSpawnRadius.y) * scale;
            Vector3 offset = new Vector3(Mathf.Cos(spawnAngle), Mathf.Sin(spawnAngle), 0f) * spawnDist;
            instance.transform.position = pos + offset;
            instance.transform.rotation = Quaternion.Euler(0f, 0f, Random.Range(cfg.DebrisStartAngle.x, cfg.DebrisStartAngle.y));
            instance.transform.localScale = Vector3.one * scale * Random.Range(cfg.DebrisScaleRange.x, cfg.DebrisScaleRange.y);

            float ar = cfg.DebrisAngleRange;
            float angle = (cfg.DebrisAngleOffset + angleOffset + Random.Range(-ar, ar)) * Mathf.Deg2Rad;
            float speed = Random.Range(cfg.DebrisSpeedRange.x, cfg.DebrisSpeedRange.y);
            float av = cfg.DebrisAngleVel;

            m_active.Add(new PooledVFX
            {
                Key = key,
                Instance = instance,
                Life = Random.Range(cfg.DebrisLifespan.x, cfg.DebrisLifespan.y),
                Moves = true,
                Velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * speed + dir,
                AngularVelocity = Random.Range(-av, av)
            });
        }
    }

    void Update()
    {
        float dt = Time.deltaTime;
        // Walks backwards so finished entries can be removed in place.
        for (int i = m_active.Count - 1; i >= 0; --i)
        {
            PooledVFX active = m_active[i];
            active.Life -= dt;
            if (active.Life <= 0f)
            {
                PrefabManager.Instance.ReleaseInstance(active.Key, active.Instance);
                m_active.RemoveAt(i);
                continue;
            }

            if (active.Moves)
            {
                // Gravity is added before moving, as for flung parts in HitModifier.
                active.Velocity += Physics2D.gravity * dt;
                Transform trans = active.Instance.transform;
                trans.position += (Vector3)active.Velocity * dt;
                float rot = trans.rotation.eulerAngles.z + active.AngularVelocity * dt;
                trans.rotation = Quaternion.Euler(0f, 0f, rot);
            }
        }
    }
}
