/*
 * Draws a short-lived lightning bolt between two points and, after a brief delay, lets it jump to
 * nearby enemies by spawning more strikes from its end point. Spawn takes a pooled instance and
 * Initialize resets its state and lays its path points out in a zigzag. Update counts down the
 * lifetime and the chain delay. AttemptChain picks living targets in range, shocks them and
 * spreads the remaining charges among child strikes, and Recycle hands the object back to the
 * pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class LightningStrike : MonoBehaviour
{
    public string PrefabKey = "LightningStrike";
    public Vector3 StartPos;
    public Vector3 EndPos;
    public GameObject[] PathPoints;
    public VisualEffect LightingVFX;
    public float m_duration;
    public int ChargeCount;
    public List<Enemy> Targets;
    public bool Branch;

    DamageInfo m_damageInfo;
    /// <summary>
    /// Lifetime set in Initialize; when it runs out, Update recycles the strike even if the chain
    /// delay has not yet elapsed.
    /// </summary>
    const float DUR = 1.500f;
    const float CHARGE_DELAY = 0.100f; // seconds

    float m_chargeDelay;
    float m_range;

    void Awake()
    {
        Targets.Clear();
    }
    public static LightningStrike Spawn(string key, Vector3 startPos, Vector3 endPos, DamageInfo damageInfo, int chargeCount, float horizOffsetRatio=0.1f, float range = 1.0f,
                                        float impactScale = 1.0f, string impactKey = "ImpactShock")
    {
        LightningStrike strike = PrefabManager.Instance.GetInstance(key).GetComponent<LightningStrike>();
        // Initialize overwrites every per-use field, since a pooled instance may still carry
        // values from an earlier strike.
        strike.Initialize(startPos, endPos, damageInfo, chargeCount, horizOffsetRatio, range, impactScale, impactKey);
        return strike;
    }

    public void Initialize(Vector3 startPos, Vector3 endPos, DamageInfo info, int chargeCount, float horizOffsetRatio, float range,
                           float impactScale, string impactKey)
    {
        Targets.Clear();
        m_range = range;
        m_damageInfo = info;
        m_chargeDelay = CHARGE_DELAY;
        ChargeCount = chargeCount;

        StartPos = startPos;
        EndPos = endPos;

        // Path points are placed in local space, running from minus diff (the start, relative to
        // this object) to zero (the end).
        transform.position = endPos;
        Vector3 diff = EndPos - StartPos;
        float zigOffset = diff.magnitude * horizOffsetRatio;
        float numPoints = PathPoints.Length;
        float numIntervals = numPoints - 1f;
        Vector3 startPos0 = Vector3.zero;
        Vector3 endPos0 = startPos0 - diff;
        Vector3 forward = diff.normalized;
        Vector3 right = new Vector3(-forward.y, forward.x, 0.0f);
        int swap = (Random.value > 0.5f) ? -1 : 1;
        for (int i = 0; i < numPoints; ++i)
        {
            GameObject curObj = PathPoints[i];
            float alpha = i / numIntervals;
            Vector3 lerpPos = Vector3.Lerp(endPos0, startPos0, alpha);
            // End points stay on the straight line and inner points alternate sides. With five
            // points, a length of 10 and a ratio of 0.1, zigOffset is 1, so points 1 to 3 get
            // offsets of -swap, +swap and -swap, one unit each.
            float offset = (i == 0 || i == numPoints-1) ? 0.0f : ((i % 2 == 0) ? swap : -swap) * zigOffset;
            lerpPos += right * offset;
            curObj.transform.localPosition = lerpPos;
        }
        LightingVFX.gameObject.SetActive(true);
        m_duration = DUR;
        if (impactScale > 0.0f)
        {
            VFXManager.Instance.Spawn(impactKey, EndPos, Vector3.one, 0.0f, impactScale);
        }
    }
    // Update is called once per frame
    void Update()
    {
        m_duration -= Time.deltaTime;
        if (m_duration <= 0.0f)
        {
            Recycle();
        }
        else if (ChargeCount > 0 && m_chargeDelay > 0.0f)
        {
            m_chargeDelay -= Time.deltaTime;
            if (m_chargeDelay <= 0.0f)
            {
                // Reached only once, because AttemptChain zeroes ChargeCount and the delay then
                // stays at or below zero.
                AttemptChain();
            }
        }
    }

    void AttemptChain()
    {
        Targets.Clear();

        List<Enemy> enemies = LevelManager.Instance.GetEnemies();
        float range = m_range;
        foreach (Enemy enemy in enemies)
        {
            if (!enemy.IsDead() && enemy.IsShockImmune() == false)
            {
                Vector3 diff = enemy.transform.position - EndPos;
                float dist = diff.magnitude;
                if (dist <= range)
                {
                    Targets.Add(enemy);
                }
            }
        }
        Targets.Shuffle();

        int chargeCount = ChargeCount;
        while (chargeCount > 0 && Targets.Count > 0)
        {
            int numTargets = Targets.Count;
            Enemy enemy = Targets[0];
            // With Branch, the charges are split over the remaining targets, at least one each: 5
            // charges and 2 targets give 2, then 3. Without Branch, the first target takes all the
            // charges and the loop ends.
            int charge0 = Branch ? Mathf.Max(chargeCount / numTargets, 1) : chargeCount;
            Targets.RemoveAt(0);
            chargeCount -= charge0;
            // Marked before any child strike searches, since the search above skips enemies that
            // report shock immunity.
            enemy.ActivateShockImmunity();
            float scale = 1.0f;
            string impactKey = "ImpactShock";
            enemy.Shock(m_damageInfo, out scale, out impactKey);

            Vector3 pos = enemy.transform.position;
            // Each child carries one charge fewer, so a chain ends once its charges reach zero.
            LightningStrike.Spawn(PrefabKey, EndPos, pos, m_damageInfo, charge0 - 1, 0.01f, m_range, scale, impactKey);
        }
        ChargeCount = 0;
    }

    void Recycle()
    {
        LightingVFX.gameObject.SetActive(false);
        Targets.Clear();
        PrefabManager.Instance.ReleaseInstance(PrefabKey, this.gameObject);
    }
}
