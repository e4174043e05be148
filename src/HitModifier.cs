/*
 * Tracks the hit points and damage multipliers of one hittable part of an enemy or boulder, and
 * turns incoming damage into a per-type result. The static Calculate sums the raw DamageInfo into
 * BaseValue, then scales and rounds each type by this part's multipliers, with stronger physical
 * multipliers when the host is frozen. DeltaHp applies a change to hp and clamps it to the value
 * captured in Awake; at zero, DoDeath purges stuck projectiles, disables the collider, flings or
 * deactivates the part and raises OnKilled. A part with a Parent stays inactive until that
 * parent's OnKilled activates it. LateUpdate ticks detonation cooldowns that hide the collider,
 * and moves flung parts under gravity until they drop below zero height.
 */
using System;
using UnityEngine;

public class HitModifier : MonoBehaviour
{
    public enum ZeroDamageReaction
    {
        None,
        Deflect,
        Destroy,
        Stick,
        DeflectSkip,
    }

    public float BasicMult = 1f;
    public float BluntMult = 1f;
    public float PierceMult = 1f;
    public float SliceMult = 1f;
    public float FireMult = 1f;
    public float IceMult = 1f;
    public float PoisonMult = 1f;
    public float CureMult = 1f;
    public float LightMult = 1f;
    public float DarkMult = 1f;
    public float ShockMult = 1f;

    public float BlastMult = 1f;

    public GameObject VisualWhenActive;

    public bool IsHead = false;
    public bool IsHelmet = false;
    public bool CancelsPierce = false;
    public bool CancelsCharge = false;

    public bool ElementalDetonator = false;
    public DamageInfo ElementalDetonatorBlastDamage;
    public float ElementalDetonatorBlastRadius = 0.75f;
    public float ElementalDetonatorBlastForce = 2f;

    public bool PhysicalDetonator = false;
    public DamageInfo PhysicalDetonatorBlastDamage;
    public float PhysicalDetonatorBlastRadius = 0.75f;
    public float PhysicalDetonatorBlastForce = 2f;

    public bool FlingOnDeath = false;

    public HitModifier Parent;
    /// <summary>
    /// The inspector value becomes the maximum in Awake, and ResetHp restores it on host init and
    /// host death.
    /// </summary>
    public int hp;

    public event Action OnKilled;

    [HideInInspector]
    public Enemy Host;

    [HideInInspector]
    public Boulder Boulder;

    private Collider2D m_collider;
    private int m_maxHp = 1;

    public bool CanBeFrozen = true;
    public bool DamagesHost = true;
    public bool ProjectilesCanStickIn = true;

    public string HitDebrisKey = string.Empty;

    public bool Flammable = true;

    public ZeroDamageReaction zeroDamageReaction = ZeroDamageReaction.Deflect;
    public ZeroDamageReaction didDamageReactionOverride = ZeroDamageReaction.None;

    /// <summary>
    /// This is the requested collider state. The collider is actually enabled only while it is true
    /// and both detonation cooldowns are at or below zero.
    /// </summary>
    bool m_colliderActive = true;

    public Enemy.DeathSound deathSound = Enemy.DeathSound.HitFlesh;
    public Enemy.DeathSound hitSound = Enemy.DeathSound.HitFlesh;

    private void Awake()
    {
        // The max hp and the original local transform are captured before anything can move or
        // damage the part, so Init can restore them later.
        m_maxHp = hp;

        m_origPos = transform.localPosition;
        m_origRot = transform.localRotation;

        m_collider = GetComponent<Collider2D>();

        Host = GetComponentInParent<Enemy>();
        Boulder = GetComponentInParent<Boulder>();

        if(Host != null)
        {
            Host.OnInit += OnHostInit;
            Host.AddOnKilled(OnHostKilled);
        }

        if (Parent != null)
        {
            Parent.OnKilled += OnParentKilled;
            // Child parts start with no collider and only become hittable when the parent's
            // OnKilled calls Activate.
            Deactivate();
        }
    }

    [HideInInspector]
    public Vector2 Velocity = Vector2.zero;
    
    [HideInInspector]
    public float AngularVelocity = 0f;

    [HideInInspector]
    public bool Flung = false;

    [HideInInspector]
    public bool LockPos = false;

    Vector3 m_origPos;
    Quaternion m_origRot;

    /// <summary>
    /// The flight integrates from this position. LateUpdate writes it back into transform.position
    /// each frame, so a flung part keeps its own world position even if its parent moves.
    /// </summary>
    Vector3 m_lastPos;

    private void LateUpdate()
    {
        // The detonation cooldowns tick on every part, flung or not, and the collider follows them.
        if (m_elementalDetonationCooldown > 0f || m_physicalDetonationCooldown > 0f)
        {
            if (m_elementalDetonationCooldown > 0f)
                m_elementalDetonationCooldown -= Time.deltaTime;

            if (m_physicalDetonationCooldown > 0f)
                m_physicalDetonationCooldown -= Time.deltaTime;

            UpdateColliderActiveState();
        }

        if(!FlingOnDeath) return;

        if(LockPos)
        {
            transform.position = m_lastPos;
            return;
        }

        if(!Flung) return;

        // Restores the stored position first, so the step below starts from the part's own last
        // position.
        Vector3 newPos = transform.position = m_lastPos;

        // Velocity is updated before position. For example, with gravity (0, -10) and a deltaTime
        // of 0.02, velocity y falls by 0.2 and the new velocity is then used to move the part.
        Velocity += Physics2D.gravity * Time.deltaTime;
        
        newPos += (Vector3)Velocity * Time.deltaTime;
        
        transform.position = m_lastPos = newPos;

        float rot = transform.localRotation.eulerAngles.z;
        rot += AngularVelocity * Time.deltaTime;
        transform.localRotation = Quaternion.Euler(0f, 0f, rot);

        // A world y below zero counts as the ground. The part is pinned there from then on by the
        // LockPos branch.
        if(transform.position.y < 0f)
        {
            // bury the body
            LockPos = true;
            Deactivate();
        }

        UpdateColliderActiveState();
    }

    void Fling()
    {
        // Guards against a second call re-randomizing the launch of a part already in flight.
        if (Flung) return;

        m_colliderActive = false;
        UpdateColliderActiveState();

        Flung = true;

        m_lastPos = transform.position;

        GameConfig cfg = GameManager.Instance.Config;

        float ar = cfg.DebrisAngleRange;
        // The launch angle is the config offset plus or minus the range. For example, an offset of
        // 90 and a range of 30 give a random angle from 60 to 120 degrees, converted to radians.
        float angle = (cfg.DebrisAngleOffset + UnityEngine.Random.Range(-ar, ar)) * Mathf.Deg2Rad;
        float speed = UnityEngine.Random.Range(cfg.DebrisSpeedRange.x, cfg.DebrisSpeedRange.y);
        float av = cfg.DebrisAngleVel;

        Velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * speed;
        AngularVelocity = UnityEngine.Random.Range(-av, av);
    }

    void OnParentKilled()
    {
        Activate();
    }

    public void OnHostInit()
    {
        ResetHp();
        Init();
    }

    void OnHostKilled()
    {
        // Fling sets Flung even when FlingOnDeath is off. LateUpdate only moves parts with
        // FlingOnDeath set, so other parts just lose their collider.
        ResetHp();
        Fling();
    }

    private void ResetHp()
    {
        hp = m_maxHp;
    }

    void Init()
    {
        // clear and reset everything
        // this might be redundant as this script is on the children
        // components and therefore will be reinitialized anyway
        if (Parent == null)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }

        // Undoes any flight movement so a re-initialized host starts with its parts in place.
        transform.localPosition = m_origPos;
        transform.localRotation = m_origRot;

        Flung = false;
        LockPos = false;
    }

    public void Activate()
    {
        m_colliderActive = true;
        UpdateColliderActiveState();
    }

    void Deactivate()
    {
        m_colliderActive = false;
        UpdateColliderActiveState();
    }

    void UpdateColliderActiveState()
    {
        // For example, a part with an active request but 0.4 s left on either cooldown stays
        // disabled until LateUpdate counts that cooldown down to zero.
        m_collider.enabled = m_colliderActive && m_physicalDetonationCooldown <= 0f && m_elementalDetonationCooldown <= 0f;

        if (VisualWhenActive != null)
            VisualWhenActive.gameObject.SetActive(m_collider.enabled);
    }

    // this calculates the damage from ProjInfo based on defenses from hitMod
    public static HitResult Calculate(DamageInfo info, HitModifier hitMod, IAoeHost host = null)
    {
        // output
        HitResult result = new HitResult();

        // A null hitMod only logs a warning; the damage still goes through unmodified as
        // BaseValue.
        if (hitMod == null)
        {
            Debug.LogWarning($"hitMod is null!");
        }

        // base value - no defenses
        result.BaseValue +=
            info.Basic +
            info.Pierce +
            info.Slice +
            info.Blunt +
            info.Fire +
            info.Ice +
            info.Poison +
            info.Cure +
            info.Light +
            info.Dark +
            info.Shock;

        // The ternary covers the whole condition, so a part counts as frozen only when hitMod
        // exists, allows freezing, a host is given and that host reports frozen.
        bool isFrozen = hitMod != null && hitMod.CanBeFrozen && host != null ? host.IsFrozen() : false;

        float iceMult = hitMod != null ? hitMod.IceMult : 1f;
        float fireMult = hitMod != null ? hitMod.FireMult : 1f;
        float pierceMult = hitMod != null ? hitMod.PierceMult : 1f;

        float basicMult = hitMod != null ? hitMod.BasicMult : 1f;
        float bluntMult = hitMod != null ? hitMod.BluntMult : 1f;
        float sliceMult = hitMod != null ? hitMod.SliceMult : 1f;

        // Frozen example: Blunt 5 with BluntMult 1 becomes 20, Slice is ignored entirely, and Fire
        // is halved.
        if (isFrozen && hitMod != null)
        {
            iceMult = hitMod.IceMult;
            fireMult =  hitMod.FireMult * 0.5f;
            sliceMult = 0f;
            basicMult = hitMod.BasicMult * 2f;
            pierceMult = hitMod.PierceMult * 3f;
            bluntMult = hitMod.BluntMult * 4f;
        }

        if (hitMod != null)
        {
            // Each type is rounded separately before being added to Value. Mathf.RoundToInt rounds
            // halves to the even integer, so 5 * 0.5 = 2.5 gives 2 and 3 * 0.5 = 1.5 gives 2.
            result.TypeBasic = GetModifiedValue(info.Basic, basicMult);
            result.Value += result.TypeBasic;

            result.TypePierce = GetModifiedValue(info.Pierce, pierceMult);
            result.Value += result.TypePierce;

            result.TypeSlice = GetModifiedValue(info.Slice, sliceMult);
            result.Value += result.TypeSlice;

            result.TypeBlunt = GetModifiedValue(info.Blunt, bluntMult);
            result.Value += result.TypeBlunt;

            result.TypeFire = GetModifiedValue(info.Fire, fireMult);
            result.Value += result.TypeFire;

            result.TypeIce = GetModifiedValue(info.Ice, iceMult);
            result.Value += result.TypeIce;

            result.TypePoison = GetModifiedValue(info.Poison, hitMod.PoisonMult);
            result.Value += result.TypePoison;

            result.TypeCure = GetModifiedValue(info.Cure, hitMod.CureMult);
            result.Value += result.TypeCure;

            result.TypeLight = GetModifiedValue(info.Light, hitMod.LightMult);
            result.Value += result.TypeLight;

            result.TypeDark = GetModifiedValue(info.Dark, hitMod.DarkMult);
            result.Value += result.TypeDark;

            result.TypeShock = GetModifiedValue(info.Shock, hitMod.ShockMult);
            result.Value += result.TypeShock;
        } 
        else
        {
            result.Value = result.BaseValue;
        }

        return result;
    }

    public static int GetModifiedValue(int val, float mod)
    {
        return Mathf.RoundToInt(val * mod);
    }

    public void DeltaHp(int delt)
    {
        if(Host != null)
        {
            // While the host is out of bounds, every change is zeroed, heals included.
            if(!Host.InBounds())
                delt = 0;
        }

        hp += delt;

        // Any call that leaves hp at or below zero runs DoDeath, including a call made while hp is
        // already zero.
        if (hp <= 0)
        {
            hp = 0;
            DoDeath();
        }
        else if (hp > m_maxHp)
            hp = m_maxHp;

        // Debris and hit sound only play for damage. The hit sound is skipped on a killing blow
        // because DoDeath plays the death sound instead.
        if (delt < 0)
        {
            if (!string.IsNullOrEmpty(HitDebrisKey))
            {
                VFXManager.Instance.CreateDebrisExplosion(
                    HitDebrisKey, transform.position, Vector2.zero,
                    GameManager.Instance.Config.DebrisDirectImpactCount,
                    GameManager.Instance.Config.DebrisDirectImpactScale);
            }

            if(hp > 0)
            {
                DoHitSound();
            }
        }
    }

    void DoDeath()
    {
        if(Host != null)
        {
            Host.PurgeStuckProjectiles();
        }

        if(Boulder != null)
        {
            Boulder.PurgeStuckProjectiles();
        }

        // The collider is turned off before the fling or deactivate step, so the part cannot be
        // hit again while it dies.
        m_colliderActive = false;
        UpdateColliderActiveState();

        if (FlingOnDeath)
            Fling();
            else
            Deactivate();

        if (!string.IsNullOrEmpty(HitDebrisKey))
        {
            VFXManager.Instance.CreateDebrisExplosion(
                HitDebrisKey, transform.position, Vector2.zero,
                GameManager.Instance.Config.DebrisKillImpactCount,
                GameManager.Instance.Config.DebrisKillImpactScale);
        }

        DoDeathSound();
        // OnKilled is raised last, after this part's own cleanup. Child parts subscribed in Awake
        // get activated here.
        OnKilled?.Invoke();
    }

    public void DoDeathSound()
    {
        AudioManager.PlayHitSound(deathSound);
    }

    public void DoHitSound()
    {
        AudioManager.PlayHitSound(hitSound);
    }

    float m_physicalDetonationCooldown = 0f;
    float m_elementalDetonationCooldown = 0f;

    public void ActivatePhysicalDetonation()
    {
        // The collider stays disabled for one second of LateUpdate countdown after a physical
        // detonation.
        m_physicalDetonationCooldown = 1f;
    }

    public void ActivateElementalDetonation()
    {
        m_elementalDetonationCooldown = 1f;
    }
}

public struct HitResult
{
    // total damage
    public int Value;
    public int BaseValue; // unaffected by defenses

    // damage type break down
    public int TypeBasic;
    public int TypePierce;
    public int TypeSlice;
    public int TypeBlunt;
    public int TypeFire;
    public int TypeIce;
    public int TypePoison;
    public int TypeCure;
    public int TypeLight;
    public int TypeDark;
    public int TypeShock;

    // true if any elemental damage type is non-zero
    public bool HasElementalDamage()
    {
        // Only positive values count, and Cure is grouped with the elemental types here.
        return
            TypeFire > 0 ||
            TypeIce > 0 ||
            TypePoison > 0 ||
            TypeCure > 0 ||
            TypeLight > 0 ||
            TypeDark > 0 ||
            TypeShock > 0;
    }

    public bool HasPhysicalDamage()
    {
        return
            TypeBasic > 0 ||
            TypePierce > 0 ||
            TypeSlice > 0 ||
            TypeBlunt > 0;
    }

    public void ScaleBy(float scale)
    {
        // Each field is truncated toward zero on its own. For example, 7 * 0.5 = 3.5 becomes 3, so
        // Value may no longer equal the sum of the scaled types.
        Value = (int)(Value * scale);
        BaseValue = (int)(BaseValue * scale);
        TypeBasic = (int)(TypeBasic * scale);
        TypePierce = (int)(TypePierce * scale);
        TypeSlice = (int)(TypeSlice * scale);
        TypeBlunt = (int)(TypeBlunt * scale);
        TypeFire = (int)(TypeFire * scale);
        TypeIce = (int)(TypeIce * scale);
        TypePoison = (int)(TypePoison * scale);
        TypeCure = (int)(TypeCure * scale);
        TypeLight = (int)(TypeLight * scale);
        TypeDark = (int)(TypeDark * scale);
        TypeShock = (int)(TypeShock * scale);
    }
}

[Serializable]
public struct DamageInfo
{
    public int Basic;
    public int Pierce;
    public int Slice;
    public int Blunt;
    public int Fire;
    public int Ice;
    public int Poison;
    public int Cure;
    public int Light;
    public int Dark;
    public int Shock;

    public int SumBadDamage()
    {
        // Cure is left out of this sum, unlike the BaseValue sum in Calculate.
        return Basic + Pierce + Slice + Blunt + Fire + Ice + Poison + Dark + Shock;
    }
}
