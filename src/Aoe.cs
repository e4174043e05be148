/*
 * Runs a pooled area effect through its whole life. Initialize resets it for each spawn, snaps it
 * onto ground found by a ray cast upward from the spawn point or lets it fall, and may stick it
 * into a living host. Each frame Update grows its scale, ages it, counts its lifespan down, and in
 * the last half second fades the sprites and stops the visual effects. It then waits one more
 * second before Destroy hands it back to PrefabManager. Colliders with a HitModifier that overlap
 * it register it with their EffectStepper, and a host purge or kill fires the death effect and
 * unlinks the host.
 */
using System;
using UnityEngine;
using UnityEngine.VFX;

public class Aoe : MonoBehaviour
{
    public enum AoeType
    {
        None,
        Sickness
    }

    public Transform ScaleGroup;
    public DamageInfo damageInfo;
    public string PrefabKey;
    public SpriteRenderer[] Sprites;
    public GameObject AgeIndicator;
    public Vector2 Velocity;
    public VisualEffect[] Effects;
    /// <summary>
    /// Set only through SetHost and cleared by Initialize and UnlinkHost. While it is non-null,
    /// Update does not apply gravity, and the effect stays where the host's transform carries it.
    /// </summary>
    public IAoeHost Host { get; internal set; }
    public float TickRate = 1.0f;
    public float Power = 1.0f;
    public float SpriteAlpha = 1.0f;
    public bool fallToGround = true;
    [Range(0f, 1f)]
    public float MaturePerc = 1.0f; // original duration mult to get to mature state. 0 means effect is mature 100% of the time
    public string DeathEffectKey = string.Empty;
    public float TickRateMod = 1f;
    public AoeType aoeType;

    /// <summary>
    /// Guards PlayEffects and StopEffects so that each runs its loop once per state change. Update
    /// calls StopEffects on every fade frame.
    /// </summary>
    private bool m_vfxPlaying;
    private bool m_grounded;
    /// <summary>
    /// Seconds left until the fade finishes. The last fadeDur seconds are the fade, and reaching
    /// zero or below starts the one-second death span.
    /// </summary>
    private float m_lifespan;
    private float m_deathSpan; // used to delay destroy after host is purged

    /// <summary>
    /// Also sets the growth speed in UpdateScale, which uses a lerp factor of fadeDur * 5.
    /// </summary>
    private const float fadeDur = 0.5f;
    private float m_targetScale;
    private float m_scale;

    /// <summary>
    /// Seconds since Initialize. Together with m_origDuration and MaturePerc it gives the maturity
    /// fraction used by the age indicator and SpreadDisease.
    /// </summary>
    private float m_age;
    private float m_origDuration;

    /// <summary>
    /// The effective rate is TickRate times TickRateMod. ModifyTickRate compounds, so two calls
    /// with 0.5 give a TickRateMod of 0.25, and Initialize resets it to 1.
    /// </summary>
    public float GetModifiedTickRate() { return TickRate * TickRateMod; }
    public void ModifyTickRate(float factor) { TickRateMod *= factor; }

    private const int DepthRange = 500;
    /// <summary>
    /// Shared by every Aoe, so sprites from successive spawns get staggered sorting orders within
    /// the Midground_04 layer.
    /// </summary>
    public static int NextDepth = 0;
    public static int GetNextDepth()
    {
        // Steps by 5 and wraps at DepthRange. From 490 it returns 495; the next call reaches 500,
        // resets to 0 and returns 0. Values therefore cycle through 0 to 495.
        NextDepth += 5;
        if (NextDepth >= DepthRange)
        {
            NextDepth = 0;
        }
        return NextDepth;
    }

    /// <summary>
    /// Clamps the lifespan to at least fadeDur so a full fade still plays. For example, 0.2 becomes
    /// 0.5. It does not change m_origDuration, so maturity timing keeps the spawn duration.
    /// </summary>
    public void SetDuration(float dur)
    {
        m_lifespan = dur;
        if (m_lifespan < fadeDur)
        {
            m_lifespan = fadeDur;
        }
    }

    public void Initialize(Vector3 pos, bool lockPos, float duration, float scale, Transform trans = null, IAoeHost host = null)
    {
        // The age is zeroed before UpdateAgeIndicator so the indicator starts from the new spawn's
        // age rather than the previous pooled life.
        m_age = 0f;
        m_origDuration = duration;
        UpdateAgeIndicator();

        TickRateMod = 1f;
        Velocity = Vector2.zero;
        // Cleared without RemoveHostListeners, so any earlier host link is expected to have been
        // undone by Destroy or UnlinkHost.
        Host = null;
        m_grounded = false;
        m_lifespan = duration;
        m_deathSpan = 0f;
        m_vfxPlaying = false;

        // m_vfxPlaying is reset just above so that PlayEffects restarts the effects even if a
        // previous life ended mid-fade.
        PlayEffects();

        foreach(SpriteRenderer s in Sprites)
        {
            Color c = Color.white;
            c.a = SpriteAlpha;
            s.color = c;
            s.sortingLayerName = "Midground_04";
            // Each sprite draws the next shared depth, so a multi-sprite Aoe spreads its sprites 5
            // orders apart.
            s.sortingOrder = Aoe.GetNextDepth();
        }

        if(lockPos)
        {
            m_grounded = true;
        }
        
        if (fallToGround)
        {
            // The ray runs upward up to 1000 units on the ground mask. On a hit the spawn point
            // snaps to the contact, and the effect counts as grounded so it never falls.
            RaycastHit2D hit = Physics2D.Raycast(pos, Vector2.up, 1000f, GameManager.Instance.LayerMask_Ground);
            if (hit.collider != null)
            {
                m_grounded = true;
                pos = hit.point;
            }
        }

        // Scale restarts at zero and grows toward the requested scale in UpdateScale. The scale
        // group is used when assigned, so sibling objects outside it keep their own scale.
        m_scale = 0f;
        m_targetScale = scale;
        if (ScaleGroup != null)
        {
            ScaleGroup.localScale = Vector3.zero;
        }
        else
        {
            transform.localScale = Vector3.zero;
        }

        transform.position = pos;

        // Sticking happens only when both a transform and a host that reports itself alive are
        // given. Otherwise the Aoe stays free at pos.
        if (host != null && trans != null && host.IsAlive())
        {
            StickInHost(trans, host);
        }
    }

    private void UpdateScale()
    {
        // This is an exponential approach, not a timed tween. At 60 fps the factor is about 2.5 *
        // 0.0167 ≈ 0.042, so each frame closes roughly 4% of the remaining gap and never lands
        // exactly on the target.
        m_scale = Mathf.Lerp(m_scale, m_targetScale, fadeDur * 5f * Time.deltaTime);
        if (ScaleGroup != null)
        {
            ScaleGroup.localScale = Vector3.one * m_scale;
        }
        else
        {
            transform.localScale = Vector3.one * m_scale;
        }
    }

    void Update()
    {
        // Once the death span is running, nothing else updates: no ageing, fading or falling.
        // Destroy fires on the frame the span drops to zero or below.
        if(m_deathSpan > 0f)
        {
            m_deathSpan -= Time.deltaTime;
            if(m_deathSpan <= 0f)
            {
                Destroy();
            }

            return;
        }

        m_age += Time.deltaTime;
        UpdateAgeIndicator();
        UpdateScale();
        m_lifespan -= Time.deltaTime;

        // When the level is over, any lifespan above one second is cut to one. The effect then
        // spends half a second solid and half a second fading.
        if(m_lifespan > 1f && LevelManager.Instance.IsLevelOver())
        {
            m_lifespan = 1f;
        }

        if(m_lifespan < fadeDur)
        {
            StopEffects();
            // Alpha follows the remaining fade time. A lifespan of 0.25 gives 0.5, scaled by
            // SpriteAlpha, and a negative lifespan clamps to 0.
            float alpha = Mathf.Clamp01(m_lifespan / fadeDur);
            foreach (SpriteRenderer s in Sprites)
            {
                Color c = Color.white;
                c.a = alpha * SpriteAlpha;
                s.color = c;
            }
        }

        // Gravity is integrated only for a free, ungrounded effect that is allowed to fall. The
        // ray is cast along this frame's step, so fast falls stop on ground instead of passing
        // through it.
        if(Host == null && !m_grounded && fallToGround)
        {
            Velocity += Physics2D.gravity * Time.deltaTime;

            Vector3 pos = transform.position;
            Vector3 oldPos = pos;
            pos += (Vector3)Velocity * Time.deltaTime;
            Vector3 diff = pos - oldPos;
            RaycastHit2D hit = Physics2D.Raycast(oldPos, diff, diff.magnitude, GameManager.Instance.LayerMask_Ground);
            if (hit.collider != null)
            {
                pos = hit.point;
                m_grounded = true;
            }
            transform.position = pos;

        }

        // Covers a DieWithHost effect that never had a host or has lost it: it goes straight to
        // its fade.
        if(Host == null && DieWithHost && m_lifespan > fadeDur)
        {
            m_lifespan = fadeDur;
        }

        // The death span is set on the first frame the lifespan is used up. After that, the
        // early-return branch above takes over until Destroy.
        if (m_lifespan <= 0f)
        {
            m_deathSpan = 1f;
        }
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        TriggerHit(collider);
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        // Removes this Aoe from the EffectStepper of whatever it stops overlapping, found through
        // the HitModifier's Host or else its Boulder. This mirrors TriggerHit.
        HitModifier mod = collider.gameObject.GetComponent<HitModifier>();

        if (mod != null)
        {
            EffectStepper eff = null;
            if (mod.Host != null)
            {
                eff = mod.Host.GetEffectStepper();
            }
            else if (mod.Boulder != null)
            {
                eff = mod.Boulder.GetEffectStepper();
            }
            if (eff != null)
            {
                if (eff.HasAoe(this))
                {
                    eff.RemoveAoe(this);
                }
            }
        }
    }

    /// <summary>
    /// The HasAoe check keeps repeated enters from registering the same Aoe twice with one stepper.
    /// </summary>
    private void TriggerHit(Collider2D collider)
    {
        HitModifier mod = collider.gameObject.GetComponent<HitModifier>();

        if (mod != null)
        {
            EffectStepper eff = null;
            if (mod.Host != null)
            {
                eff = mod.Host.GetEffectStepper();
            }
            else if (mod.Boulder != null)
            {
                eff = mod.Boulder.GetEffectStepper();
            }
            if (eff != null)
            {
                if (!eff.HasAoe(this))
                {
                    eff.AddAoe(this);
                }
            }
        }
    }

    /// <summary>
    /// The object is parented first and then linked, so the host's sorting layer and stepper
    /// registration apply to an object already under the host's transform.
    /// </summary>
    public void StickInHost(Transform trans, IAoeHost host)
    {
        StickIn(trans);
        SetHost(host);
    }

    private void StickIn(Transform trans = null)
    {
        if (trans != null)
        {
            transform.SetParent(trans);
        }
    }

    private void SetHost(IAoeHost host)
    {
        // Old purge and kill handlers are detached first, so switching hosts never leaves
        // OnHostPurged subscribed to two hosts.
        RemoveHostListeners();

        Host = host;
        Host.AddOnPurgeStuckThingsHandler(OnHostPurged);
        Host.AddOnKilled(OnHostPurged);

        foreach(SpriteRenderer s in Sprites)
        {
            s.sortingLayerName = host.GetBody().sortingLayerName;
            // Sprites are placed 2 orders plus a per-host sub-depth above the host body, so
            // several stuck effects layer over it without ties.
            s.sortingOrder = host.GetBody().sortingOrder + 2 + host.GetNextSubDepth();
        }

        EffectStepper es = host.GetEffectStepper();
        if (es != null)
        {
            if (!es.HasAoe(this))
            {
                es.AddAoe(this);
            }
        }
    }

    private void RemoveHostListeners()
    {
        if (Host != null)
        {
            Host.RemoveOnPurgeStuckInThingsHandler(OnHostPurged);
            Host.RemoveOnKilled(OnHostPurged);

            EffectStepper es = Host.GetEffectStepper();
            if (es != null)
            {
                if (es.HasAoe(this))
                {
                    es.RemoveAoe(this);
                }
            }
        }
    }

    public bool DieWithHost;
    public int DeathEffectRank;
    /// <summary>
    /// Subscribed to both the host's purge-stuck-things and killed events, so either one ends the
    /// link.
    /// </summary>
    private void OnHostPurged()
    {
        // Must run before UnlinkHost because DoDeathEffect reads Host, which UnlinkHost sets to
        // null.
        DoDeathEffect();
        UnlinkHost();
        if (DieWithHost && m_lifespan > fadeDur)
        {
            m_lifespan = fadeDur;
        }
    }

    private void DoDeathEffect()
    {
        switch(DeathEffectKey)
        {
            case "SpreadDisease":                
                // SpreadDisease fires only once the effect is fully mature, meaning GetAgePercent
                // has reached 1.
                if(GetAgePercent() >= 1f)
                {
                    // spread more diseases with higher max rank
                    // every 0.5 of max rank is a new increment (+30 total degrees)
                    if(Host != null)
                    {
                        // count = 1 + clamp(floor(PoisonMult / 0.5), 0, 5), giving 1 to 6. For
                        // PoisonMult 1.2, floor(2.4) = 2, so count is 3, ang = 30 / 2 = 15, and
                        // the globs go out 15 degrees apart around 90.
                        int count = 1 + Mathf.Clamp(Mathf.FloorToInt(Host.GetBodyHitModifier().PoisonMult / 0.5f), 0, 5);
                        float ang = 0f;
                        if(count > 1)
                        {
                            ang = 30f / (count - 1);
                        }
                        // With a count of 1, no globs are fired at all.
                        if(count > 1)
                        {
                            float speed = 4;
                            float baseAng = 90f;                            
                            Vector3 pos = transform.position;
                            // Shots start from an Enemy host's head when it has one; otherwise
                            // they start from this Aoe's position.
                            if (Host is Enemy && ((Enemy)Host).Head != null)
                            {
                                pos = ((Enemy)Host).Head.transform.position;
                            }
                            GameManager.Instance.MultiShot(pos, speed, baseAng, Projectile.ArrowType.PoisonGlob, count, ang, GameManager.Instance.LayerMask_AllyShot, GameManager.ShootSound.Splat, 0.25f, 0.25f, false);
                        }
                    }
                }
                break;
        }
    }

    private void UnlinkHost()
    {
        RemoveHostListeners();
        // Returns the object to the parent PrefabManager keeps for this PrefabKey, so it no longer
        // moves with the former host.
        PrefabManager.Instance.ResetParent(PrefabKey, gameObject);
        Host = null;
    }

    /// <summary>
    /// Zeroes the timers and scale and unlinks a host it is still stuck in before release, so the
    /// pooled object is inert until Initialize runs again.
    /// </summary>
    private void Destroy()
    {
        UnlinkHost();
        m_lifespan = 0f;
        m_deathSpan = 0f;
        if (ScaleGroup != null)
        {
            ScaleGroup.localScale = Vector3.zero;
        }
        else
        {
            transform.localScale = Vector3.zero;
        }
        // Destroy runs only from Update when the death span ends.
        PrefabManager.Instance.ReleaseInstance(PrefabKey, gameObject);
    }

    /// <summary>
    /// True through the fade and false during the death span, so it measures remaining visible life
    /// rather than whether the object is in the pool.
    /// </summary>
    public bool IsActive()
    {
        return m_lifespan > 0f;
    }

    /// <summary>
    /// Floors at zero. A lifespan of 0.3 plus -1 becomes 0, and the next Update then starts the
    /// death span.
    /// </summary>
    public void DeltaLifespan(float val)
    {
        m_lifespan += val;
        if (m_lifespan < 0f)
        {
            m_lifespan = 0f;
        }
    }

    protected void PlayEffects()
    {
        // An empty Effects array skips the loop and leaves m_vfxPlaying false.
        if (m_vfxPlaying || Effects.Length == 0)
        {
            return;
        }

        m_vfxPlaying = true;
        foreach (VisualEffect eff in Effects)
        {
            eff.Play();
        }
    }

    protected void StopEffects()
    {
        if (!m_vfxPlaying || Effects.Length == 0)
        {
            return;
        }

        m_vfxPlaying = false;
        foreach (VisualEffect eff in Effects)
        {
            eff.Stop();
        }
    }

    private void UpdateAgeIndicator()
    {
        if (AgeIndicator != null)
        {
            float age = GetAgePercent();
            // The indicator grows from zero to full scale as the effect matures.
            AgeIndicator.transform.localScale = Vector3.one * age;
        }
    }

    /// <summary>
    /// For duration 10 and MaturePerc 0.5, the effect is mature at 5 s, so at 2.5 s this returns
    /// 0.5.
    /// </summary>
    private float GetAgePercent()
    {
        // Age as a 0..1 fraction of the time to maturity; it also drives the age indicator's
        // scale. A MaturePerc of zero is mature from the start.
        return MaturePerc > 0f ? Mathf.Clamp01(m_age / (m_origDuration * MaturePerc)) : 1f;
    }

    public GameObject DebugActive;
    public GameObject DebugFade;
    public GameObject DebugDeath;
}
