/*
 * A fuse for a bomb built on a Boulder. Initialize picks colours, subscribes to the boulder's
 * death and damage events and lights or stops the fuse. While lit, Update burns it down and
 * UpdateState rotates the fuse, flashes faster as time runs out, and explodes when it is spent or
 * the level ends. The type of damage decides the fuse's fate: basic toggles it, fire shortens and
 * lights it, ice or freezing puts it out. Explode fires only once, spawns a blast with the
 * boulder's contact damage, kills the boulder and spawns the impact effects.
 */
using UnityEngine;
using UnityEngine.VFX;

public class FuseBomb : MonoBehaviour
{
    public int StatHp = 200;
    public string[] FuseBombImpactPrefabs;
    public GameObject BombFuseGroup;
    public SpriteRenderer BombBase;
    public SpriteRenderer BombColor;
    public Sprite[] BombSpriteTextures;
    public VisualEffect FuseSparks;
    public GameObject Glow;
    public Vector2 GlowRandomSizeRange = new Vector2(0.5f, 2f);
    public bool UseRandomColors;
    public Color BombColorNormal = new Color(0.5f, 0, 0);
    public Color BombColorHot = Color.red;
    /// <summary>
    /// Parallel to RandomBombColorHot; one index picks from both.
    /// </summary>
    public Color[] RandomBombColorNormal;
    public Color[] RandomBombColorHot;
    Color m_bombColorNormal;
    Color m_bombColorHot;
    public bool FuseOn;
    bool m_exploded;
    float m_durationLeft;
    float m_durationTotal;
    /// <summary>
    /// Remaining fuse fraction from 1 to 0, updated only while the fuse is lit.
    /// </summary>
    float m_percent;
    public Boulder m_boulder;
    /// <summary>
    /// Time the slow flashing began; zero means it has not begun.
    /// </summary>
    float m_sinOffset;

    public void Initialize(float duration, bool fuseOn)
    {
        m_sinOffset = 0f;
        BombBase.sprite = BombSpriteTextures[0];
        if (UseRandomColors)
        {
            var choice = Random.Range(0, RandomBombColorNormal.Length);
            m_bombColorNormal = RandomBombColorNormal[choice];
            m_bombColorHot = RandomBombColorHot[choice];
        }
        else
        {
            m_bombColorNormal = BombColorNormal;
            m_bombColorHot = BombColorHot;
        }

        BombColor.color = m_bombColorNormal;
        m_boulder = GetComponent<Boulder>();
        // Removing before adding keeps a reused bomb from subscribing twice.
        m_boulder.OnDeath -= Explode;
        m_boulder.OnDeath += Explode;
        m_boulder.OnTookDamage -= TookDamage;
        m_boulder.OnTookDamage += TookDamage;

        m_exploded = false;
        m_durationLeft = m_durationTotal = duration;
        FuseOn = fuseOn;
        m_percent = 1f;
        BombFuseGroup.transform.localRotation = Quaternion.identity;
        if (FuseOn)
        {
            FuseSparks.Play();
        }
        else
        {
            FuseSparks.Stop();
        }
    }

    public void SetFuseDuration(float dur)
    {
        m_durationLeft = m_durationTotal = dur;
    }

    public bool IsFuseOn()
    {
        return FuseOn;
    }

    void Update()
    {
        if (m_boulder == null)
            return;
        if (m_exploded)
            return;
        if (FuseOn)
        {
            m_durationLeft -= Time.deltaTime;
            // 3 seconds left of 12 gives 0.25.
            m_percent = Mathf.Clamp01(m_durationLeft / m_durationTotal);
        }
        UpdateState();
    }

    public void ReduceFuse(float perc)
    {
        // Scales the remaining time only, so the percent drops: 10 seconds times 0.7 leaves 7.
        m_durationLeft *= perc;
        UpdateState();
    }

    void UpdateState()
    {
        if (FuseOn)
        {
            Glow.transform.localScale = Vector3.one * Random.Range(GlowRandomSizeRange.x, GlowRandomSizeRange.y);
        }

        // The fuse turns from 48 degrees when full to 145 when spent.
        BombFuseGroup.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Lerp(145f, 48f, m_percent));
        Glow.SetActive(FuseOn);
        if (IsFuseOn())
        {
            // In the last 2 seconds the flash runs five times faster than between 6 and 2 seconds.
            if (m_durationLeft <= 2f)
            {
                float flash = Mathf.Sin((Time.time - m_sinOffset) * 50f);
                BombBase.sprite = BombSpriteTextures[flash > 0 ? 0 : 1];
                BombColor.color = flash > 0 ? m_bombColorNormal : m_bombColorHot;
            }
            else if (m_durationLeft <= 6f)
            {
                if (m_sinOffset == 0f)
                    m_sinOffset = Time.time;
                float flash = Mathf.Sin((Time.time - m_sinOffset) * 10f);
                BombBase.sprite = BombSpriteTextures[flash >= 0f ? 0 : 1];
                BombColor.color = flash >= 0 ? m_bombColorNormal : m_bombColorHot;
            }
        }
        else
        {
            BombBase.sprite = BombSpriteTextures[0];
            BombColor.color = m_bombColorNormal;
        }

        // The level ending sets the bomb off even with the fuse out.
        if (m_percent <= 0f || LevelManager.Instance.IsLevelOver())
        {
            Explode();
        }

        // A frozen boulder puts the fuse out.
        if (m_boulder.IsFrozen() && IsFuseOn())
            TurnOff();
    }

    public void ToggleFuse()
    {
        bool fuseOnPrev = FuseOn;
        FuseOn = !FuseOn;
        if (fuseOnPrev)
        {
            FuseSparks.Stop();
        }
        else
        {
            FuseSparks.Play();
        }

        Glow.SetActive(FuseOn);
    }

    public void TurnOff()
    {
        FuseOn = false;
        FuseSparks.Stop();
        Glow.SetActive(FuseOn);
    }

    public void TurnOn()
    {
        FuseOn = true;
        FuseSparks.Play();
        Glow.SetActive(FuseOn);
    }

    void Explode()
    {
        if (m_exploded)
            return;
        m_exploded = true;
        // The death callback is removed before the boulder is killed below, and m_exploded blocks
        // any second entry.
        m_boulder.OnDeath -= Explode;

        GameConfig gameConfig = GameManager.Instance.Config;
        DamageInfo blast = m_boulder.ExplodeOnContactDamage;
        EffectsManager.Instance.AddExplosion(blast, transform.position, m_boulder.ExplodeOnContactForce, 1, 1, 0.2f,
            gameConfig.BlastScaleCurve, gameConfig.BlastAlphaCurve, null);
        m_boulder.DeltaHp(-10000, default(HitResult), Enemy.DamagedBy.Basic);
        m_boulder.OnDeath -= Explode;
        m_boulder.OnTookDamage -= TookDamage;
        foreach (var fuseBombImpactPrefab in FuseBombImpactPrefabs)
        {
            // Each impact effect spawns at double scale.
            Vector3 scale = Vector3.one * 2;
            VFXManager.Instance.Spawn(fuseBombImpactPrefab, transform.position, scale);
        }
    }

    void TookDamage(int damage, HitResult hr, Enemy.DamagedBy db)
    {
        // Pure basic damage toggles the fuse. Fire without ice shortens and lights it, and ice
        // without fire puts it out. Fire and ice together, or none of the three, leave it
        // unchanged.
        if (hr.TypeBasic > 0 && hr.TypeIce == 0 && hr.TypeFire == 0)
        {
            ToggleFuse();
        }
        else if (hr.TypeFire > 0 && hr.TypeIce <= 0)
        {
            // 30 damage keeps 70% of the remaining time; 50 or more keeps 50%, and damage of 0 or
            // less keeps it all.
            float percentAff = Mathf.Clamp((100f - damage) / 100f, 0.5f, 1f);
            ReduceFuse(percentAff);
            TurnOn();
        }
        else if (hr.TypeIce > 0 && hr.TypeFire <= 0)
            TurnOff();
    }

    public void SetHp(int hp)
    {
        m_boulder.SetHp(hp);
    }

    public int DamageOnExitValue()
    {
        // The value is the boulder's contact damage summed by SumBadDamage.
        return m_boulder.ExplodeOnContactDamage.SumBadDamage();
    }
}
