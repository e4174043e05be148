/*
 * An expanding blast that is reused through PrefabManager. Initialize resets it; Update waits the
 * config's BlastDelay, then each frame shortens its life, scales and fades the sprite through
 * curves, and, while lethalDuration remains, damages everything inside the current radius. Each
 * object is hit at most once per explosion through m_hit, which is seeded with the excluded
 * enemies. Force and damage fall off with distance through the config's BombForceDropoff,
 * evaluated on distance over the maximum radius. When duration runs out, the object goes back to
 * the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class Explosion : MonoBehaviour
{
    public float duration;
    public float durationMax;
    public float lethalDuration;
    public GameObject spriteGroup;
    public SpriteRenderer sprite;
    /// <summary>
    /// Shared by all explosions and returned in steps of 5 from 0 to 500, so newer blasts draw
    /// above older ones until it wraps to 0.
    /// </summary>
    public static int SpriteDepth;
    public DamageInfo damageInfo;
    public float force;
    /// <summary>
    /// Objects already damaged by this explosion.
    /// </summary>
    List<GameObject> m_hit = new List<GameObject>();
    List<Enemy> m_tempHit = new List<Enemy>();
    AnimationCurve m_scaleCurve;
    AnimationCurve m_alphaCurve;
    Color BlastColor = Color.white;
    float m_radius;
    float m_radiusMax;
    GameConfig m_config;
    List<Collider2D> m_collidersHits = new List<Collider2D>();
    float detonationDelay = 0;

    static int GetNextDepth()
    {
        SpriteDepth += 5;
        if (SpriteDepth > 500)
            SpriteDepth = 0;
        return SpriteDepth;
    }

    public void Initialize(DamageInfo damage, Vector3 pos, float force, float radius, float duration, float lethalDuration, AnimationCurve scaleCurve,
        AnimationCurve alphaCurve, string spriteName, List<Enemy> exclude = null)
    {
        this.force = force;
        sprite.sortingOrder = GetNextDepth();
        m_alphaCurve = alphaCurve;
        m_scaleCurve = scaleCurve;
        m_config = GameManager.Instance.Config;
        detonationDelay = m_config.BlastDelay;
        this.lethalDuration = lethalDuration;

        damageInfo = damage;

        // The list keeps entries from earlier uses of this instance, so it is cleared before the
        // excluded enemies are added to it.
        m_hit.Clear();
        if (exclude != null)
        {
            foreach (var enemy in exclude)
            {
                m_hit.Add(enemy.gameObject);
            }
        }

        transform.position = pos;
        m_radius = 0f;
        m_radiusMax = radius;
        // durationMax stays fixed as the denominator for the elapsed fraction.
        this.duration = durationMax = duration;
        sprite.sprite = SpriteManager.Instance.GetSprite(spriteName);
        BlastColor = Color.white;
        UpdateRadius();
    }

    void Update()
    {
        // During the delay, radius, lifetime and lethal time all stay frozen.
        if (detonationDelay > 0)
        {
            detonationDelay -= Time.deltaTime;
            return;
        }
        duration -= Time.deltaTime;
        UpdateRadius();
        // Damage is checked every frame while lethal, so objects the growing radius reaches later
        // still get hit.
        if (lethalDuration > 0)
        {
            lethalDuration -= Time.deltaTime;
            TickDamage();
        }

        if (duration <= 0f)
        {
            Destroy();
            return;
        }
    }

    void UpdateRadius()
    {
        // Elapsed fraction: 0.3 seconds left of 1 gives 0.7, the point where both curves are read.
        float timeScale = 1f - Mathf.Clamp01(duration / durationMax);
        float alpha = m_alphaCurve.Evaluate(timeScale);
        float scale = m_scaleCurve.Evaluate(timeScale);
        m_radius = m_radiusMax * scale;
        spriteGroup.transform.localScale = Vector3.one * m_radius;
        Color c = BlastColor;
        c.a = alpha;
        sprite.color = c;
    }

    void TickDamage()
    {
        var pos = transform.position;
        ContactFilter2D cf = new ContactFilter2D();
        cf.SetLayerMask(GameManager.Instance.LayerMask_Enemy_And_Boulder | GameManager.Instance.LayerMask_Building | GameManager.Instance.LayerMask_Friend);
        Physics2D.OverlapCircle(pos, m_radius, cf, m_collidersHits);
        // Knockback is split into 25% outward and 75% upward.
        var outMult = force * 0.25f;
        var upMult = force * 0.75f;
        foreach (var hit in m_collidersHits)
        {
            HitModifier hm = hit.gameObject.GetComponent<HitModifier>();
            FriendTarget fr = hit.gameObject.GetComponent<FriendTarget>();
            // Colliders with neither component are ignored.
            if (hm == null && fr == null)
                continue;
            if (hm != null)
            { 
                if (!LevelManager.InBoundsHoriz(hm.transform.position.x))
                    continue;
            }
            Enemy host = hm != null ? hm.Host : null;
            Boulder boulder = hm != null ? hm.Boulder : null;
            if (boulder != null)
            {
                if (boulder.IsBlastImmune() || m_hit.Contains(boulder.gameObject))
                    continue;

                Vector3 off = hit.transform.position - pos;
                float offMag = off.magnitude;
                Vector3 offN = off.normalized;
                // A boulder 1 unit away in a blast of maximum radius 2 reads the dropoff curve at
                // 0.5.
                float dropper = m_config.BombForceDropoff.Evaluate(Mathf.Clamp01(offMag / m_radiusMax));
                // The horizontal push follows the direction from the centre; the vertical push is
                // always upward.
                Vector2 blastDir = new Vector3(offN.x * outMult, upMult) * dropper;
                boulder.ApplyForce(pos, blastDir);

                HitResult hitResult = HitModifier.Calculate(damageInfo, hm, null);
                hitResult.ScaleBy(dropper);
                int dmg = hitResult.Value;

                Enemy.DamagedBy db = Projectile.GetDamagedBy(hitResult);
                boulder.DeltaHp(-dmg, hitResult, db);
                m_hit.Add(boulder.gameObject);
            }
            else if (host != null)
            {
                if (host.IsBlastImmune() || m_hit.Contains(host.gameObject))
                    continue;
                // Damage uses the host's body modifier, whichever of its colliders was touched.
                hm = host.GetBodyHitModifier();
                Vector3 off = hit.transform.position - pos;
                float offMag = off.magnitude;
                int dmg = 0;
                bool doIce = false;

                HitResult hitResult = HitModifier.Calculate(damageInfo, hm, null);
                Enemy.DamagedBy db = Projectile.GetDamagedBy(hitResult);

                float dropper = m_config.BombForceDropoff.Evaluate(Mathf.Clamp01(offMag / m_radiusMax));
                // Half cover cuts the result to 66% on top of the distance dropoff.
                hitResult.ScaleBy((host.HasHalfCover() ? 0.66f : 1f) * dropper);
                dmg = hitResult.Value;
                if (hitResult.TypeIce > 0)
                {
                    doIce = true;
                    host.Freeze(UpgradeManager.Instance.GetFreezeDuration(hitResult.TypeIce));
                }

                if (hitResult.TypeFire > 0)
                    host.Heat(1000);

                Vector3 vel = off.normalized;
                Vector3 blastDir;
                // Upward blast-off uses the split force; otherwise the host is pushed along the
                // offset with the full force.
                if (host.UseUpwardBlastOff())
                    blastDir = new Vector3(vel.x * dropper * outMult, upMult * dropper, 0f) * hm.BlastMult;
                else
                    blastDir = vel * dropper * force * hm.BlastMult;

                // Only modifiers flagged DamagesHost hurt and knock back the host; the modifier's
                // own hp is damaged separately.
                if (hm.DamagesHost)
                {
                    host.DeltaHp(-dmg, hitResult, doIce ? Enemy.DamagedBy.Ice : db);
                    host.BlastOff(blastDir);
                }
                if (hm.hp > 0)
                {
                    hm.DeltaHp(-dmg);
                }
                
                if (dmg > 0)
                {
                    float scale = 0;
                    float life = 1f;
                    string vfxName = string.Empty;
                    Projectile.GetImpactInfo(hitResult, out scale, out vfxName, out life);
                    VFXManager.Instance.Spawn(vfxName, host.transform.position, Vector3.one * scale, 0, m_config.HitImpactDuration);
                }
                // The host is recorded even with zero damage, so its other colliders are skipped.
                m_hit.Add(host.gameObject);
            }
            else if (fr != null)
            {
                if(m_hit.Contains(fr.gameObject))
                    continue;

                // hm can be null here.
                HitResult hitResult = HitModifier.Calculate(damageInfo, hm, null);
                Enemy.DamagedBy db = Projectile.GetDamagedBy(hitResult);
                int dmg = hitResult.Value;
                Vector2 hitPos = hit.ClosestPoint(transform.position);
                GameConfig gameConfig = GameManager.Instance.Config;
                VFXManager.Instance.CreateDebrisExplosion("Debris_Rock", hitPos, Vector2.zero,
                    gameConfig.DebrisDirectImpactCount, gameConfig.DebrisDirectImpactScale);
                fr.HitByExplosion(this);
                // Damage to a friend target is taken from the level's hp.
                LevelManager.Instance.DeltaHp(-(int)Mathf.Ceil(dmg));

                m_hit.Add(fr.gameObject);
            }
        }
    }

    protected void Destroy()
    {
        // Returns this object to the pool instead of destroying it.
        PrefabManager.Instance.ReleaseInstance("Explosion", gameObject);
    }
}
