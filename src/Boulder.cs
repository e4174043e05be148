/*
 * Drives a pooled, physics-driven boulder. Initialize resets every per-life field and registers
 * the boulder with LevelManager. Update then applies the per-frame rules, and death or leaving the
 * play area ends in Recycle, which hands the GameObject back to PrefabManager. Each frame Update
 * decides from speed, hit delay and priming whether the boulder is lethal, and only then enables
 * the trigger colliders whose callbacks run CheckTrigger to damage each Enemy once per expiry
 * window. Hit points drop through DeltaHp; reaching zero raises the death events, may split the
 * boulder into up to three smaller ones, may explode, and requests destruction, which the next
 * Update carries out through DoDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.VFX;

public class Boulder : MonoBehaviour, IAoeHost
{
    /// <summary>
    /// These three values feed the AddExplosion call in TryExplode; ExplodeOnContactDamage is also
    /// what DamageToHero reports for carried or explode-on-contact boulders.
    /// </summary>
    public float ExplodeOnContactRadius = 1f;
    public float ExplodeOnContactForce = 10f;
    public float ExplodeOnContactDuration = .5f;
    public string PrefabKey = "Boulder";
    /// <summary>
    /// Enemies already struck, keyed so each enemy is damaged at most once until its entry's
    /// expireTime passes; Update prunes expired entries and DoDestroy clears the map.
    /// </summary>
    public Dictionary<Enemy, CollisionInfo> m_hits = new Dictionary<Enemy, CollisionInfo>();
    public bool CanSpawnBabyBoulders = true;
    /// <summary>
    /// Initialize calls SetHp(100) and SetIceHp(0), so these inspector values are overwritten on
    /// every spawn.
    /// </summary>
    public int hp = 2;
    public int maxHp = 2;
    public int iceHp = 2;
    public int iceMaxHp = 2;
    /// <summary>
    /// Countdown started from DestroyDelay in DoDestroy; while positive, Update skips all other
    /// logic, CheckTrigger ignores contacts, and Recycle runs once it reaches zero.
    /// </summary>
    float m_destroyDelay;
    public float DestroyDelay;
    public bool Flung = false;
    public bool ExplodeOnContact = false;
    /// <summary>
    /// Limits TryExplode to one explosion per life; Initialize clears it.
    /// </summary>
    bool m_exploded = false;
    public DamageInfo ExplodeOnContactDamage;

    /// <summary>
    /// When true, a primed, unfrozen boulder stays lethal at half damage even below the lethal
    /// speed.
    /// </summary>
    public bool LethalWhenPrimed;

    public bool ResetGravityScaleOnHit;

    public bool Primed { get; internal set; }
    public bool ExplodeOnContactActivated { get; set; }

    EffectStepper m_effectStepper;

    HitModifier m_hitModifier;
    int m_subDepth;
    const int SUB_DEPTH_RANGE = 8;

    public SpriteRenderer Skin;
    public SpriteRenderer Overlay;
    public SpriteRenderer SkinColor;

    public SpriteRenderer FrozenFg;
    public SpriteRenderer FrozenBg;
    public SpriteRenderer Glow;

    public SpriteRenderer Fuse;
    public SpriteRenderer FuseGlow;

    public GameObject PrimedGroup;
    public GameObject FlungGroup;
    public GameObject[] InactiveWhenDead;
    public VisualEffect[] VfxsToScale;

    public DamageInfo damageInfo = new DamageInfo();

    public float Radius = 0.35f;

    Rigidbody2D m_rb;

    public Collider2D RoundCollider;
    public Collider2D IceCollider;

    public Collider2D HitTrigger;
    public Collider2D IceTrigger;

    /// <summary>
    /// Cached from config in Initialize; the squared form lets LimitSpeed compare sqrMagnitude
    /// without a square root.
    /// </summary>
    float m_speedLimit;
    float m_speedLimitSqr;
    float m_angularSpeedLimit;

    /// <summary>
    /// Seconds during which the boulder can neither become lethal nor explode on contact; baby
    /// boulders start with 0.5.
    /// </summary>
    float m_hitDelay = 0f;
    /// <summary>
    /// Counted down in Update and only read here through IsBlastImmune.
    /// </summary>
    float m_blastImmunity = 0f;
    /// <summary>
    /// Per-enemy re-hit windows: full-damage hits lock out the same enemy for 2 s, half-damage
    /// primed hits for 0.5 s.
    /// </summary>
    const float HIT_TIME_EXPERATION = 2f;
    const float HIT_TIME_EXPERATION_AOE = .5f;

    /// <summary>
    /// Shared by all boulders, so each spawn gets its own sorting slot from GetNextDepth.
    /// </summary>
    static int depth = 0;

    /// <summary>
    /// Seconds of ground collision left; at zero IsCollideWithGround turns false and Update
    /// disables both solid colliders.
    /// </summary>
    float m_lifespan = 2f * 60f;

    /// <summary>
    /// Rebuilt every Update and gating both damage triggers and CheckTrigger; the multiplier is 1
    /// for speed hits and 0.5 for primed hits.
    /// </summary>
    bool m_doDamage = false;
    float m_doDamageMult = 1f;

    public const float LETHAL_WHEN_ON_SCREEN_DUR = 3f;
    public const float DESTROY_WHEN_OFF_SCREEN_DUR = 5f;

    float m_onScreenTime = LETHAL_WHEN_ON_SCREEN_DUR;
    /// <summary>
    /// Seconds spent at y &gt;= 10; more than DESTROY_WHEN_OFF_SCREEN_DUR destroys a boulder that
    /// is not carried.
    /// </summary>
    float m_offScreenTime = 0f;

    /// <summary>
    /// Two-phase destroy flags: Destroy sets m_pendingDestroy, DoDestroy sets m_didDistroy so it
    /// runs once, and Recycle clears both; m_doDamageOnDestroy is handed to
    /// LevelManager.RemoveBoulder.
    /// </summary>
    bool m_pendingDestroy = false;
    bool m_didDistroy = false;
    bool m_doDamageOnDestroy = false;

    /// <summary>
    /// Current Collision2D contacts, kept by the enter and exit callbacks and reset in Initialize;
    /// zero means airborne.
    /// </summary>
    int m_collisionCount = 0;

    /// <summary>
    /// Remaining freeze seconds; any positive value counts as frozen, and the final 0.5 s drives
    /// the ice fade in Update.
    /// </summary>
    protected float m_freezeCooldown;

    public event Action OnDeath;

    public event Action<int, HitResult, Enemy.DamagedBy> OnTookDamage;
    protected event Action OnKilled;
    protected event Action OnPurgeStuckThings;

    /// <summary>
    /// Invokes every handler added through AddOnPurgeStuckThingsHandler and does nothing when none
    /// are registered.
    /// </summary>
    public void PurgeStuckProjectiles()
    {
        OnPurgeStuckThings?.Invoke();
    }

    Vector3 m_impactVector;

    public HitModifier GetBodyHitModifier()
    {
        return m_hitModifier;
    }

    public void AddOnPurgeStuckThingsHandler(Action cb)
    {
        OnPurgeStuckThings += cb;
    }

    public void RemoveOnPurgeStuckInThingsHandler(Action cb)
    {
        OnPurgeStuckThings -= cb;
    }

    public void AddOnKilled(Action cb)
    {
        OnKilled += cb;
    }

    public void RemoveOnKilled(Action cb)
    {
        OnKilled -= cb;
    }

    public SpriteRenderer GetBody()
    {
        return Skin;
    }

    public EffectStepper GetEffectStepper()
    {
        return m_effectStepper;
    }

    /// <summary>
    /// Hands out sub-depths for attached sprites, which callers add to Skin's order, wrapping after
    /// SUB_DEPTH_RANGE values. For example, it returns 1 to 7, then wraps to 1.
    /// </summary>
    public int GetNextSubDepth()
    {
        m_subDepth++;
        if (m_subDepth >= SUB_DEPTH_RANGE)
            m_subDepth = 1;
        return m_subDepth;
    }

    public int DamageToHero
    {
        get
        {
            // Carried or explode-on-contact boulders report their explosion damage instead of
            // impact damage. Example: SumBadDamage 10 at Radius 0.35 gives 10 * 1.4 = 14,
            // truncated to int.
            return (int)((ExplodeOnContact || IsCarried()
                ? ExplodeOnContactDamage.SumBadDamage()
                : damageInfo.SumBadDamage()) * DamageScaleByRadius());
        }
    }

    /// <summary>
    /// Scales damage linearly against a 0.25-radius boulder: radius 0.5 doubles damage, while 0.125
    /// halves it.
    /// </summary>
    public virtual float DamageScaleByRadius()
    {
        return Radius / .25f; // ref 0.25 boulder
    }

    /// <summary>
    /// Unfreezes at once by zeroing both inputs of IsFrozen, the ice hit points and the freeze
    /// timer.
    /// </summary>
    public void Prime()
    {
        Primed = true;
        m_freezeCooldown = 0f;
        iceHp = 0;
    }

    /// <summary>
    /// Creates the effect stepper and caches components once per pooled instance; ActivateCarried
    /// leaves the body kinematic until Initialize decides.
    /// </summary>
    void Awake()
    {
        m_effectStepper = gameObject.AddComponent<EffectStepper>();
        m_effectStepper.Host = this;
        m_rb = GetComponent<Rigidbody2D>();
        m_hitModifier = GetComponent<HitModifier>();
        ActivateCarried();
    }

    public Rigidbody2D rb
    {
        get
        {
            return m_rb;
        }
    }

    /// <summary>
    /// Steps by 5 so one boulder's renderers, offset from -3 to +2 around this value, do not
    /// overlap the next boulder's; it returns 5, 10 and so on up to 500, then wraps to 0.
    /// </summary>
    public static int GetNextDepth()
    {
        depth += 5;
        if (depth > 500)
            depth = 0;
        return depth;
    }

    #region API

    /// <summary>
    /// Reinitializes a pooled instance for a new life; every per-life field must be reset here
    /// because Recycle hands the same object back to the pool with its fields unchanged.
    /// </summary>
    public void Initialize(
        int layer,
        Vector3 pos,
        float radius,
        Vector3 velocity,
        float angularVelocity,
        float freezeDuration = 0,
        bool carried = false,
        float gravityScale = 1f,
        float trailLifetimeScale = 1f)
    {
        m_onScreenTime = LETHAL_WHEN_ON_SCREEN_DUR;
        m_offScreenTime = 0f;
        m_hitDelay = 0f;
        m_blastImmunity = 0f;
        m_doDamage = false;
        m_collisionCount = 0;
        m_pendingDestroy = false;
        m_didDistroy = false;
        m_doDamageMult = 1f;

        // Drops effects left from the previous life before anything can add new ones.
        m_effectStepper.Clear();

        SetTriggerLayer(layer);

        var gc = GameManager.Instance.Config;

        if (carried)
            ActivateCarried();
        else
            DeactivateCarried();

        foreach (var item in InactiveWhenDead)
        {
            item.SetActive(true);
        }

        foreach (var vfxs in VfxsToScale)
        {
            // The VFX receive the diameter, matching the transform scale set below.
            vfxs.SetFloat("ParentScale", radius * 2f);
            vfxs.SetFloat("LifetimeScale", trailLifetimeScale);
        }

        m_claimedBy = null;
        m_destroyDelay = 0;
        Primed = false;

        // Counts as flung only when spawned loose and already moving.
        Flung = velocity.sqrMagnitude > 0f && !carried;
        ExplodeOnContactActivated = false;
        m_exploded = false;

        m_speedLimit = gc.SpeedLimit;
        m_speedLimitSqr = gc.SpeedLimit * gc.SpeedLimit;
        m_angularSpeedLimit = gc.AngularSpeedLimit;

        Radius = radius;
        transform.localScale = Vector3.one * Radius * 2f;

        UpdateScale();

        transform.position = pos;
        transform.rotation = Quaternion.identity;

        m_rb.velocity = velocity;
        m_rb.angularVelocity = angularVelocity;
        m_rb.gravityScale = gravityScale;

        // Renderer offsets around the boulder's slot are: Fuse -3, Glow -2, FrozenBg and FuseGlow
        // -1, SkinColor +1, Overlay and FrozenFg +2. SetSortingDepthAndLayer repeats this layout.
        var newDepth = GetNextDepth();

        Skin.sortingOrder = newDepth;
        Overlay.sortingOrder = newDepth + 2;
        if (SkinColor != null)
            SkinColor.sortingOrder = newDepth + 1;
        FrozenBg.sortingOrder = newDepth - 1;
        FrozenFg.sortingOrder = newDepth + 2;
        if (Glow != null)
            Glow.sortingOrder = newDepth - 2;
        if (Fuse != null)
            Fuse.sortingOrder = newDepth - 3;
        if (FuseGlow != null)
            FuseGlow.sortingOrder = newDepth - 1;

        // Clears the previous life's timer first because Freeze adds to it rather than replacing
        // it.
        m_freezeCooldown = 0f;
        if (freezeDuration > 0f)
        {
            Freeze(freezeDuration);
        }

        // Every spawn starts at 100 hp with no ice hp, so a spawn-time freeze lasts only as long
        // as its timer; SpawnBabyBoulder and ConvertTo override hp afterwards.
        SetHp(100);
        SetIceHp(0);

        RoundCollider.enabled = !IsFrozen();
        IceCollider.enabled = IsFrozen();

        m_lifespan = 2f * 60f;

        UpdateIceCubes();

        // Paired with the RemoveBoulder calls in DoDestroy and ConvertTo.
        LevelManager.Instance.AddBoulder(this);
    }

    public void SetGravityScale(float scale)
    {
        m_rb.gravityScale = scale;
    }

    public void ActivateExplodeOnContact()
    {
        ExplodeOnContactActivated = true;
    }

    public void DeactivateExplodeOnContact()
    {
        ExplodeOnContactActivated = false;
    }

    public void SetHitDelay(float delay)
    {
        m_hitDelay = delay;
    }

    public void SetBlastImmunity(float delay)
    {
        m_blastImmunity = delay;
    }

    public bool IsBlastImmune()
    {
        return m_blastImmunity > 0f;
    }

    public void SetSortingDepthAndLayer(int dep, string layer)
    {
        Skin.sortingOrder = dep;
        Overlay.sortingOrder = dep + 2;
        if (SkinColor != null)
            SkinColor.sortingOrder = dep + 1;
        FrozenBg.sortingOrder = dep - 1;
        FrozenFg.sortingOrder = dep + 2;
        if (Glow != null)
            Glow.sortingOrder = dep - 2;
        if (Fuse != null)
            Fuse.sortingOrder = dep - 3;
        if (FuseGlow != null)
            FuseGlow.sortingOrder = dep - 1;

        SetSortingLayer(layer);
    }

    public void SetSortingLayer(string layer)
    {
        Skin.sortingLayerName = layer;
        Overlay.sortingLayerName = layer;
        if (SkinColor != null)
            SkinColor.sortingLayerName = layer;
        FrozenBg.sortingLayerName = layer;
        FrozenFg.sortingLayerName = layer;
        if (Glow != null)
            Glow.sortingLayerName = layer;
        if (Fuse != null)
            Fuse.sortingLayerName = layer;
        if (FuseGlow != null)
            FuseGlow.sortingLayerName = layer;
    }

    /// <summary>
    /// Releases a carried boulder back to dynamic physics with its trigger on, then launches it;
    /// Flung later lets FlungGroup show while primed.
    /// </summary>
    public void Fling(float angularVelocity, Vector3 velocity, float gravityScale = 1f)
    {
        DeactivateCarried();
        Flung = true;
        m_rb.velocity = velocity;
        m_rb.angularVelocity = angularVelocity;
        m_rb.gravityScale = gravityScale;
    }

    public void SetSkinColor(Color clr)
    {
        if (SkinColor == null)
            return;
        SkinColor.color = clr;
    }

    public void SetLifespan(float lifespan)
    {
        m_lifespan = lifespan;
    }

    #endregion

    void UpdateScale()
    {
        transform.localScale = Vector3.one * Radius * 2f;
    }

    /// <summary>
    /// Sets both current and maximum, so healing through DeltaHp cannot go above this value.
    /// </summary>
    public void SetHp(int hp)
    {
        this.hp = maxHp = hp;
    }

    public void SetIceHp(int hp)
    {
        iceHp = iceMaxHp = hp;
    }

    public void SetDamage(DamageInfo damage)
    {
        damageInfo = damage;
    }

    void UpdateIceCubes()
    {
        FrozenFg.gameObject.SetActive(IsFrozen());
        FrozenBg.gameObject.SetActive(IsFrozen());
    }

    void Update()
    {
        // Destroy only flags the request; DoDestroy runs here once, at the start of the next
        // Update.
        if (m_pendingDestroy && !m_didDistroy)
            DoDestroy();

        // After a delayed DoDestroy the boulder just waits: no movement rules, damage or
        // off-screen checks run until Recycle.
        if (m_destroyDelay > 0)
        {
            m_destroyDelay -= Time.deltaTime;
            if (m_destroyDelay <= 0)
                Recycle();
            return;
        }

        if (m_didDistroy)
            return;

        if (CollisionIndicator != null)
            CollisionIndicator.SetActive(m_collisionCount > 0);

        var gc = GameManager.Instance.Config;

        var pos = transform.position;

        // True only when the hit delay has run out and the boulder is not carried, and it is
        // either at lethal speed (full damage) or primed, lethal-when-primed and unfrozen (half
        // damage).
        m_doDamage = false;

        if (m_hitDelay > 0)
        {
            m_hitDelay -= Time.deltaTime;
        }

        if (m_blastImmunity > 0)
        {
            m_blastImmunity -= Time.deltaTime;
        }

        if (m_hitDelay <= 0 && !m_carried)
        {
            // The epsilon test avoids computing a magnitude for a body at rest.
            if (m_rb.velocity.sqrMagnitude > Mathf.Epsilon)
            {
                if (m_rb.velocity.magnitude >= gc.BoulderLethalSpeed)
                {
                    m_doDamage = true;
                    m_doDamageMult = 1f;
                }
            }

            if (!m_doDamage)
            {
                if (Primed && LethalWhenPrimed && !IsFrozen())
                {
                    m_doDamage = true;
                    m_doDamageMult = .5f;
                }
            }
        }

        float rot = transform.rotation.eulerAngles.z;
        // Counter-rotates the overlay by the body's z angle so it stays upright while the boulder
        // spins.
        Overlay.transform.localRotation = Quaternion.Euler(0f, 0f, -rot);

        if (m_freezeCooldown > 0)
        {
            m_freezeCooldown -= Time.deltaTime;

            // Ice visuals fade over the last 0.5 s of the freeze: with 0.25 s left alpha is 0.5,
            // and above 0.5 s it stays opaque.
            var a = Mathf.Clamp01(m_freezeCooldown / 0.5f);
            var col = Color.white;
            col.a = a;
            if (FrozenBg != null)
            {
                FrozenBg.color = col;
                FrozenFg.color = col;
            }

            if (Glow != null)
            {
                Glow.color = col;
            }

            if (m_freezeCooldown <= 0f)
            {
                m_freezeCooldown = 0;
                // Expiry also drops the ice hit points, so the freeze ends regardless of remaining
                // iceHp.
                iceHp = 0;
            }
        }

        if (m_lifespan > 0)
        {
            m_lifespan -= Time.deltaTime;

            // Expired hits are pruned only on lethal frames, the only time CheckTrigger reads the
            // map; m_tempRemove avoids changing the dictionary while enumerating it.
            if (m_doDamage && m_hits.Count > 0)
            {
                m_tempRemove.Clear();
                foreach (var hit in m_hits)
                {
                    if (Time.time > hit.Value.expireTime)
                        m_tempRemove.Add(hit.Key);
                }

                foreach (var item in m_tempRemove)
                {
                    m_hits.Remove(item);
                }
            }
        }

        var frozen = IsFrozen();
        // Frozen state picks which solid collider and which trigger may be on; carried boulders
        // get none, and triggers also need a living, lethal boulder.
        RoundCollider.enabled = !m_carried && IsCollideWithGround() && !frozen;
        IceCollider.enabled = !m_carried && IsCollideWithGround() && frozen;
        HitTrigger.enabled = !m_carried && !frozen && IsAlive() && m_doDamage;
        IceTrigger.enabled = !m_carried && frozen && IsAlive() && m_doDamage;
        UpdateIceCubes();
        LimitSpeed();

        //kill first then try to explode
        if (pos.y <= -Radius)
            Destroy();
        if (!IsCarried())
        {
            // Past the right edge at x 14, or too long above y 10, the boulder is removed quietly;
            // past the left edge at x -9.8 it is removed with damage unless it has a FuseBomb
            // whose fuse is off.
            var isOffScreenTime = m_offScreenTime > DESTROY_WHEN_OFF_SCREEN_DUR;
            if (pos.x >= 14f || isOffScreenTime)
                Destroy();
            else if (pos.x <= -9.8f)
            {
                var fb = GetComponent<FuseBomb>();
                Destroy(fb == null || fb.IsFuseOn());
            }
        }


        bool isFrozen = IsFrozen();
        if (PrimedGroup != null)
            PrimedGroup.gameObject.SetActive(Primed && !isFrozen);
        if (FlungGroup != null)
            FlungGroup.gameObject.SetActive(Primed && Flung && !isFrozen);

        // Explode-on-contact boulders die on the first touching frame after the hit delay; the
        // huge delta forces hp to 0, so DeltaHp runs the full death path including TryExplode.
        if (IsAlive() && ExplodeOnContact && ExplodeOnContactActivated &&
            m_collisionCount > 0 && m_hitDelay <= 0)
        {
            DeltaHp(-10000, default(HitResult)); // destroy in one hit
        }

        if (IsAlive())
        {
            m_effectStepper.UpdateEffectStepper();
        }

        // Below y 10 counts as on screen and resets the off-screen timer.
        if (transform.position.y < 10)
        {
            m_onScreenTime += Time.deltaTime;
            m_offScreenTime = 0f;
        }
        else
        {
            m_onScreenTime = 0f;
            m_offScreenTime += Time.deltaTime;
        }
    }

    bool ShouldDoDamageOnExit()
    {
        var fb = GetComponent<FuseBomb>();
        var willExplode = fb == null || fb.IsFuseOn();
        return willExplode;
    }

    public void DestroyCarried()
    {
        Destroy();
    }

    /// <summary>
    /// Only the first request of a life counts; later calls, whatever their doDamage value, are
    /// ignored until Recycle clears the flag.
    /// </summary>
    protected void Destroy(bool doDamage = false)
    {
        if (m_pendingDestroy)
            return;
        m_didDistroy = false;
        m_pendingDestroy = true;
        m_doDamageOnDestroy = doDamage;
    }

    /// <summary>
    /// Unregisters from LevelManager and then uses ActivateCarried to make the body kinematic with
    /// HitTrigger off. With a DestroyDelay it hides InactiveWhenDead objects, disables all
    /// colliders and waits; otherwise it returns to the pool at once.
    /// </summary>
    private void DoDestroy()
    {
        m_didDistroy = true;

        m_effectStepper.Clear();

        var lm = LevelManager.Instance;
        lm.RemoveBoulder(this, m_doDamageOnDestroy);

        ActivateCarried();
        m_hits.Clear();
        if (DestroyDelay > 0)
        {
            m_destroyDelay = DestroyDelay;
            foreach (var item in InactiveWhenDead)
            {
                item.SetActive(false);
            }

            RoundCollider.enabled = false;
            IceCollider.enabled = false;
            HitTrigger.enabled = false;
            IceTrigger.enabled = false;
        }
        else
        {
            Recycle();
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        m_collisionCount++;
        // Any contact restores normal gravity, undoing a scale passed to Initialize or Fling.
        SetGravityScale(1f);
    }

    void OnCollisionExit2D(Collision2D collision)
    {
        m_collisionCount--;
    }


    public bool IsAirborne()
    {
        return m_collisionCount <= 0;
    }

    /// <summary>
    /// Called only from the death path in DeltaHp; both explode-on-contact flags must be set, and
    /// m_exploded limits it to one blast per life.
    /// </summary>
    void TryExplode()
    {
        if (!ExplodeOnContact || !ExplodeOnContactActivated)
            return;
        if (m_exploded)
            return;
        m_exploded = true;
        var gc = GameManager.Instance.Config;
        EffectsManager.Instance.AddExplosion(
            ExplodeOnContactDamage,
            transform.position,
            ExplodeOnContactForce,
            ExplodeOnContactRadius,
            ExplodeOnContactDuration,
            .2f,
            gc.BlastScaleCurve,
            gc.BlastAlphaCurve,
            null);
    }

    /// <summary>
    /// Enter and stay both route here; the m_hits entries keep repeated stay calls from dealing
    /// damage every physics step.
    /// </summary>
    void OnTriggerStay2D(Collider2D collider)
    {
        CheckTrigger(collider);
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        CheckTrigger(collider);
    }

    /// <summary>
    /// Damages the enemy that owns the touched HitModifier, once per expiry window. The HitResult
    /// is scaled by size and m_doDamageMult, positive damage adds knockback along the travel
    /// direction, and any non-zero result spawns debris and impact VFX.
    /// </summary>
    void CheckTrigger(Collider2D collider)
    {
        if (m_destroyDelay > 0)
            return;

        if (!m_doDamage)
            return;

        if (ExplodeOnContact && ExplodeOnContactActivated) // force destroy next frame
        {
            DeltaHp(-10000, default(HitResult));
            return;
        }

        var mod = collider.gameObject.GetComponent<HitModifier>();
        if (mod != null && mod.Host != null)
        {
            if (!m_hits.TryGetValue(mod.Host, out var hitInfo))
            {
                var gc = GameManager.Instance.Config;

                var enemy = mod.Host;
                var pos = collider.gameObject.transform.position;
                var hr = HitModifier.Calculate(
                    damageInfo,
                    mod,
                    enemy);
                // Example: a primed 0.35-radius boulder scales the result by 1.4 * 0.5 = 0.7.
                hr.ScaleBy(DamageScaleByRadius() * m_doDamageMult);
                hitInfo = new CollisionInfo { enemy = enemy };
                // Half-damage primed hits use the short window and go through the enemy's AOE
                // damage path below, while full hits lock the enemy out for 2 s.
                if (m_doDamageMult < 1f)
                {
                    hitInfo.expireTime = Time.time + HIT_TIME_EXPERATION_AOE;
                }
                else
                {
                    hitInfo.expireTime = Time.time + HIT_TIME_EXPERATION;
                }

                // Recorded before damage is applied so another trigger call within the window
                // cannot hit the same enemy again.
                m_hits.Add(enemy, hitInfo);
                Projectile.GetImpactInfo(
                    hr,
                    out var scale,
                    out var impactVfx,
                    out var delayScale);
                if (hr.Value > 0)
                    enemy.ApplyKnockback(m_rb.velocity.normalized * gc.KnockbackForce, gc.KnockbackDur);
                if (hr.Value != 0)
                {
                    // Frozen or ice-type enemies always throw ice debris, and enemies marked None
                    // throw no debris.
                    if (enemy.IsFrozen() || enemy.spewDebrisType == Enemy.SpewDebrisType.Ice)
                        VFXManager.Instance.CreateDebrisExplosion("Debris_IceCube", pos, Vector2.zero, gc.DebrisDirectImpactCount, gc.DebrisDirectImpactScale);
                    else if (enemy.spewDebrisType != Enemy.SpewDebrisType.None)
                        VFXManager.Instance.CreateDebrisExplosion(Enemy.GetDebrisKeyFromType(enemy.spewDebrisType), pos, Vector2.zero, gc.DebrisDirectImpactCount, gc.DebrisDirectImpactScale);

                    if (m_doDamageMult < 1f)
                    {
                        enemy.DeltaHpByAoe(
                            -hr.Value,
                            hr,
                            hr.TypeIce > 0
                                ? Enemy.DamagedBy.Ice
                                : Enemy.DamagedBy.Fire);
                    }
                    else
                    {
                        enemy.DeltaHp(
                            -hr.Value,
                            hr,
                            hr.TypeIce > 0
                                ? Enemy.DamagedBy.Ice
                                : Enemy.DamagedBy.Fire,
                            true,
                            false,
                            delayScale > 1f);
                    }

                    Projectile.DoDirectImpactVfx(
                        impactVfx,
                        pos,
                        Vector3.one * scale,
                        0f,
                        gc.HitImpactDuration,
                        1f);
                }
            }
        }
    }

    /// <summary>
    /// Clamps linear speed to the configured limit while keeping the direction, and angular
    /// velocity to plus or minus its limit.
    /// </summary>
    void LimitSpeed()
    {
        if (m_rb.velocity.sqrMagnitude > m_speedLimitSqr)
        {
            m_rb.velocity = m_rb.velocity.normalized * m_speedLimit;
        }

        if (m_rb.angularVelocity > m_angularSpeedLimit)
        {
            m_rb.angularVelocity = m_angularSpeedLimit;
        }
        else if (m_rb.angularVelocity < -m_angularSpeedLimit)
        {
            m_rb.angularVelocity = -m_angularSpeedLimit;
        }
    }

    public void ApplyForce(Vector3 pos, Vector2 force)
    {
        m_rb.AddForceAtPosition(force, pos, ForceMode2D.Impulse);
    }

    /// <summary>
    /// Freezes stack: two Freeze(2) calls give 4 seconds. Freezing also cancels explode-on-contact
    /// and restores normal gravity.
    /// </summary>
    public virtual void Freeze(float duration)
    {
        SetGravityScale(1f);
        DeactivateExplodeOnContact();
        m_freezeCooldown += duration;
    }

    public bool IsFrozen()
    {
        return iceHp > 0 || m_freezeCooldown > 0;
    }

    /// <summary>
    /// Acts only while frozen and reduces both meters by the same amount: heat 1 removes one ice hp
    /// and one second of freeze time, with the timer floored at zero.
    /// </summary>
    public void Heat(int heat)
    {
        if (IsFrozen())
        {
            DeltaIceHp(-heat);
            m_freezeCooldown -= heat;
            if (m_freezeCooldown < 0)
                m_freezeCooldown = 0;
        }
    }

    public void SetImpactVector(Vector3 impactVector)
    {
        m_impactVector = impactVector;
    }

    /// <summary>
    /// The hit sound plays only for damage; healing passes through silently.
    /// </summary>
    public void DeltaHpByAoe(int delta, HitResult hr, Enemy.DamagedBy db)
    {
        if (delta < 0)
            AudioManager.PlaySnick();
        DeltaHp(delta, hr, db);
    }

    /// <summary>
    /// The guard makes death run once, because after hp reaches zero later calls return at once.
    /// Example: hp 100 with delta -10000 sets hp to 0, raises OnDeath then OnKilled, spawns babies,
    /// tries to explode, requests destroy, and then reports 10000 through OnTookDamage.
    /// </summary>
    public void DeltaHp(int delta, HitResult hr, Enemy.DamagedBy db = Enemy.DamagedBy.Basic)
    {
        if (hp <= 0)
            return;

        hp += delta;

        if (hp > maxHp)
            hp = maxHp;
        if (hp <= 0)
        {
            hp = 0;
            OnDeath?.Invoke();
            OnKilled?.Invoke();
            CheckSpawnBabyBoulders();
            TryExplode();
            Destroy();
        }
        if (delta < 0)
            OnTookDamage?.Invoke(-delta, hr, db);
    }

    /// <summary>
    /// Splits a boulder larger than the minimum into up to three children at about 0.75, 0.45 and
    /// 0.25 of the reduced radius, each trimmed by up to 5% at random; children under
    /// BoulderMinRadius are skipped. Example: a reduced radius of 0.4 gives children near 0.3, 0.18
    /// and 0.1.
    /// </summary>
    void CheckSpawnBabyBoulders()
    {
        if (!CanSpawnBabyBoulders)
            return;

        var gc = GameManager.Instance.Config;
        if (Radius <= gc.BoulderMinRadius)
            return;
        var radius = Radius * gc.BoulderReduction * UnityEngine.Random.Range(gc.BoulderReductionVariance.x, gc.BoulderReductionVariance.y);
        float p1 = 0.75f * UnityEngine.Random.Range(0.95f, 1f);
        float p2 = 0.45f * UnityEngine.Random.Range(0.95f, 1f);
        float p3 = 0.25f * UnityEngine.Random.Range(0.95f, 1f);
        float r1 = radius * p1;
        float r2 = radius * p2;
        float r3 = radius * p3;
        VFXManager.Instance.Spawn("ImpactBlunt", transform.position, Vector3.one * Radius * 2.5f, 0f, 0.33f);
        if (r1 >= gc.BoulderMinRadius)
            SpawnBabyBoulder(r1);
        if (r2 >= gc.BoulderMinRadius)
            SpawnBabyBoulder(r2);
        if (r3 >= gc.BoulderMinRadius)
            SpawnBabyBoulder(r3);
    }

    /// <summary>
    /// Places the child at a small random offset, up to 5% of its radius, and gives it a burst
    /// within plus or minus BoulderBurstAngle around the offset angle, added to the parent's
    /// current velocity.
    /// </summary>
    void SpawnBabyBoulder(float radius)
    {
        var gc = GameManager.Instance.Config;
        var randAngleR = UnityEngine.Random.value * 360f * Mathf.Deg2Rad;
        var dist = radius * UnityEngine.Random.Range(0f, 0.05f);
        var randomOffset = new Vector3(Mathf.Cos(randAngleR), Mathf.Sin(randAngleR), 0f) * dist;
        var pos = transform.position + randomOffset;
        var randAngleV = (UnityEngine.Random.Range(-gc.BoulderBurstAngle, gc.BoulderBurstAngle) + gc.BoulderBurstAngleOffset) * Mathf.Deg2Rad;
        var vel = new Vector3(Mathf.Cos(randAngleV), Mathf.Sin(randAngleV), 0f) * UnityEngine.Random.Range(gc.BoulderBurstSpeed.x, gc.BoulderBurstSpeed.y);
        vel += (Vector3)m_rb.velocity;

        var b = GameManager.Instance.SpawnBoulder(
            GameManager.Instance.LAYER_BOULDER_TRIGGER,
            pos,
            radius,
            vel,
            UnityEngine.Random.Range(-360f, 360f),
             0f,
            PrefabKey);

        // Half the parent's hp, at least 1; on the death path the parent's hp is already 0, so
        // children start at 1.
        b.SetHp(Mathf.Max(1, hp / 2));
        b.SetIceHp(0);

        b.SetLifespan(UnityEngine.Random.Range(5f, 8f));
        // The children cannot be lethal for their first 0.5 s, and IsBlastImmune reports true for
        // 0.75 s.
        b.SetHitDelay(0.5f);
        b.SetBlastImmunity(0.75f);
    }

    /// <summary>
    /// Clamped to iceMaxHp. Breaking the ice spawns ice debris and cuts any remaining freeze to at
    /// most 0.3 s, so the fade in Update starts at alpha 0.6.
    /// </summary>
    public void DeltaIceHp(int delta)
    {
        iceHp += delta;
        if (iceHp > iceMaxHp)
            iceHp = iceMaxHp;
        if (iceHp <= 0)
        {
            VFXManager.Instance.CreateDebrisExplosion("Debris_IceCube", transform.position, Vector2.zero, GameManager.Instance.Config.DebrisKillImpactCount, GameManager.Instance.Config.DebrisKillImpactScale);
            iceHp = 0;

            if (m_freezeCooldown > 0.3f)
                m_freezeCooldown = 0.3f;
        }
    }

    /// <summary>
    /// Solid collisions last only while lifespan remains and the level is not over.
    /// </summary>
    public bool IsCollideWithGround()
    {
        return m_lifespan > 0f &&
            !LevelManager.Instance.IsLevelOver();
    }

    /// <summary>
    /// A boulder waiting for DoDestroy already counts as dead.
    /// </summary>
    public bool IsAlive()
    {
        return this.gameObject.activeSelf &&
            hp > 0 &&
            !m_pendingDestroy;
    }

    public bool IsDead()
    {
        return !IsAlive();
    }

    public bool IsCarried()
    {
        return m_carried;
    }

    /// <summary>
    /// Disables only HitTrigger here; Update keeps both triggers off for as long as the boulder is
    /// carried.
    /// </summary>
    public void ActivateCarried()
    {
        m_carried = true;
        HitTrigger.enabled = false;
        DeactivatePhysics();
    }

    public void DeactivateCarried()
    {
        m_carried = false;
        HitTrigger.enabled = true;
        ActivatePhysics();
    }

    void ActivatePhysics()
    {
        m_rb.bodyType = RigidbodyType2D.Dynamic;
    }

    /// <summary>
    /// Zeroes velocity and sleeps the body as it turns kinematic, so it stays wherever its
    /// transform is placed.
    /// </summary>
    void DeactivatePhysics()
    {
        m_rb.velocity = Vector3.zero;
        m_rb.bodyType = RigidbodyType2D.Kinematic;
        m_rb.Sleep();
    }

    public bool IsResting()
    {
        return !m_rb.IsAwake();
    }

    public bool IsMovingSlow()
    {
        return m_rb.velocity.sqrMagnitude < .5f;
    }

    /// <summary>
    /// Clears the destroy flags before handing the object back to PrefabManager under PrefabKey.
    /// </summary>
    void Recycle()
    {
        m_pendingDestroy = false;
        m_didDistroy = false;
        PrefabManager.Instance.ReleaseInstance(PrefabKey, gameObject);
    }

    public GameObject CollisionIndicator;

    /// <summary>
    /// While touching something, applies torque against the current spin so rolling slows on
    /// contact.
    /// </summary>
    void FixedUpdate()
    {
        // angular impulse
        if (m_collisionCount > 0)
        {
            m_rb.AddTorque(-rb.angularVelocity * GameManager.Instance.Config.BoulderTorque);
        }
    }

    GameObject m_claimedBy;

    /// <summary>
    /// The first claimer keeps the boulder until ReleaseClaim; Initialize also clears the claim.
    /// </summary>
    public void Claim(GameObject obj)
    {
        if (m_claimedBy != null)
            return;
        m_claimedBy = obj;
    }

    public void ReleaseClaim()
    {
        m_claimedBy = null;
    }

    public bool IsClaimed()
    {
        return m_claimedBy != null;
    }

    /// <summary>
    /// Only the trigger objects change layer; the solid colliders keep their own.
    /// </summary>
    public void SetTriggerLayer(int layer)
    {
        this.HitTrigger.gameObject.layer = layer;
        this.IceTrigger.gameObject.layer = layer;
    }

    /// <summary>
    /// Scratch list reused by Update so pruning m_hits does not allocate.
    /// </summary>
    List<Enemy> m_tempRemove = new List<Enemy>();

    bool m_carried = false;

    /// <summary>
    /// Spawns a boulder of another prefab carrying over position, velocity, spin, freeze time,
    /// gravity, hit delay, blast immunity, hp, lifespan and rotation. The old one is unregistered
    /// without damage and recycled at once, skipping DestroyDelay and the death path; it returns
    /// null when the key equals PrefabKey.
    /// </summary>
    public Boulder ConvertTo(string boulderKey, float radiusScale = 1f)
    {
        if (boulderKey == PrefabKey)
        {
            Debug.LogWarning("Don't convert boulder to the same prefab: " + boulderKey);
            return null;
        }

        var b = GameManager.Instance.SpawnBoulder(
            this.HitTrigger.gameObject.layer,
            transform.position,
            Radius * radiusScale,
            m_rb.velocity,
            m_rb.angularVelocity,
            m_freezeCooldown,
            boulderKey);

        b.SetGravityScale(m_rb.gravityScale);
        b.m_hitDelay = m_hitDelay;
        b.m_blastImmunity = m_blastImmunity;
        // SetHp makes the current hp the new maximum as well.
        b.SetHp(hp);
        b.SetLifespan(m_lifespan);
        b.transform.localRotation = transform.localRotation;

        // replace it
        LevelManager.Instance.RemoveBoulder(this, false);
        Recycle();

        return b;
    }
}
