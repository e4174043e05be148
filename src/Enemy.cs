/*
 * Runs one ground unit from spawn to removal: it walks toward a goal x position, can be blasted
 * into the air, takes damage, fades out while dying and is then handed back to LevelManager.
 * Initialize resets all per-spawn state and has to run before Update relies on m_goal, Speed or
 * the animator walk speed. Each Update steps the immunity timers and samples the ground under the
 * feet once into m_groundHit. It then branches on m_state: Moving follows the terrain and may
 * jump, Airborne waits for ground contact, Dying fades and Dead calls Destroy. DeltaHp is the main
 * damage path; flags make kill reporting and the remaining-enemy count fire at most once per
 * Initialize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class Enemy : MonoBehaviour, IAoeHost
{
    /// <summary>
    /// When set, LateUpdate applies a -100000 hp hit and then clears the flag; DeltaHp skips its
    /// out-of-bounds zeroing while this is set.
    /// </summary>
    public bool DebugKill;
    /// <summary>
    /// Passed to the LevelManager ally and operated ticket checks in Initialize, which decide
    /// whether this unit counts toward kill totals, and compared in Killed for the ally VIP report.
    /// </summary>
    public string PrefabKey;
    /// <summary>
    /// Recomputed by StepCoverState from overlaps with the Cave layer; FullCover makes
    /// IsBlastImmune return true.
    /// </summary>
    public enum CoverState
    {
        NoCover,
        HalfCover,
        FullCover
    }

    /// <summary>
    /// Drives the branch in Update. Idle has no branch there, so an Idle unit only runs the shared
    /// per-frame steps such as knockback and cover.
    /// </summary>
    public enum State
    {
        Airborne,
        Moving,
        Dying,
        Dead,
        Idle
    }

    /// <summary>
    /// Legacy sound selector, read by DoDeathSound and DoHitSound only when BodyHitModifier is
    /// null; values without their own branch fall back to the generic death or flesh-hit sound.
    /// </summary>
    public enum DeathSound
    {
        None,
        Humanoid,
        Splat,
        IceShatter,
        Beast,
        Metal,
        [InspectorName("Humanoid (Unused)")]
        HitFlesh,
        FloatingSkull,
        SpiderBig,
        SpiderSmall,
        IceGhost,
        BreakWood,
        DamageWood,
        BreakMetal,
        DamageMetal,
        WoodNoDamage,
        CritHit,
        VampireBat,
        VampireBatBig,
        BeastSmall
    }

    /// <summary>
    /// Recorded as killedBy on death. KilledByPhysical groups seven of these values for debris and
    /// splats, and Ice at zero hp leaves the unit at 1 hp instead of killing it.
    /// </summary>
    public enum DamagedBy
    {
        Unknown,
        Basic,
        Blunt,
        Pierce,
        Slice,
        Explosion,
        Boulder,
        Falling,
        Ice,
        Fire,
        Shock,
        Poison,
        Cure,
        Light,
        Dark

    }

    /// <summary>
    /// Mapped to a debris prefab key by GetDebrisKeyFromType when a physical kill spawns debris.
    /// </summary>
    public enum SpewDebrisType
    {
        None,
        Blood,
        BloodGreen,
        BloodBlack,
        BloodOrange,
        Ice,
        Fire,
        Metal,
        Rock,
        Bone,
        Brimstone,
        Wood
    }

    public enum TargetMode
    {
        TargetLeft,
        TargetGround,
    }
    /// <summary>
    /// OnKilled fires inside Killed after the death effects and before ReportKill; OnInit fires at
    /// the end of Initialize; OnPurgeStuckThings fires from PurgeStuckProjectiles; OnDeltaHp fires
    /// at the end of every DeltaHp call, including calls where the delta was zeroed.
    /// </summary>
    protected event System.Action OnKilled;
    public event System.Action OnInit;
    protected event System.Action OnPurgeStuckThings;
    public event System.Action OnDeltaHp;

    /// <summary>
    /// Scans the keys of the effect stepper's aoe dictionary and returns the first one hosted by
    /// this unit with the given type, or null when none match; if several match, dictionary order
    /// decides which one comes back.
    /// </summary>
    public Aoe GetAoeStuckToMe(Aoe.AoeType type)
    {
        foreach (var kvp in m_effectStepper.m_aoes)
        {
            Aoe aoe = kvp.Key;
            if (aoe.Host is Enemy && (Enemy)aoe.Host == this && aoe.aoeType == type)
            {
                return aoe;
            }
        }
        return null;
    }

    public void AddOnPurgeStuckThingsHandler(System.Action cb)
    {
        OnPurgeStuckThings += cb;
    }

    /// <summary>
    /// Despite its different name, this removes the callback from the same OnPurgeStuckThings event
    /// that AddOnPurgeStuckThingsHandler adds to.
    /// </summary>
    public void RemoveOnPurgeStuckInThingsHandler(System.Action cb)
    {
        OnPurgeStuckThings -= cb;
    }

    public void AddOnKilled(System.Action cb)
    {
        OnKilled += cb;
    }

    public void RemoveOnKilled(System.Action cb)
    {
        OnKilled -= cb;
    }

    public void AddOnDeltaHp(System.Action cb)
    {
        OnDeltaHp += cb;
    }

    public void RemoveOnDeltaHp(System.Action cb)
    {
        OnDeltaHp -= cb;
    }

    public SpriteRenderer GetBody()
    {
        return Body;
    }

    public EffectStepper GetEffectStepper()
    {
        return m_effectStepper;
    }

    /// <summary>
    /// Meant to be called once per frame while repairing: each call subtracts one frame's deltaTime
    /// and marks the unit as repairing, and LateUpdate clears that mark, so the indicator only
    /// shows on frames where Repair ran. Returns true once the timer reaches zero, after
    /// FinishedRepair has run. With RepairTime 5 at 60 fps, about 300 calls follow ResetRepairTime.
    /// Initialize sets the timer to 0, so a call made before ResetRepairTime finishes on the first
    /// frame.
    /// </summary>
    public bool Repair()
    {
        m_isRepairing = true;
        m_repairTime -= Time.deltaTime;
        if (m_repairTime <= 0f)
        {
            m_repairTime = 0;
            m_isRepairing = false;
            FinishedRepair();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Hook that Repair calls once the timer reaches zero; the base version does nothing.
    /// </summary>
    protected virtual void FinishedRepair()
    {

    }

    /// <summary>
    /// Arms the repair countdown; Repair subtracts from this value.
    /// </summary>
    protected void ResetRepairTime()
    {
        m_repairTime = RepairTime;
    }

    public bool IsRepairing()
    {
        return m_isRepairing;
    }

    /// <summary>
    /// None, Metal and any other unlisted value fall through to the red blood key.
    /// </summary>
    public static string GetDebrisKeyFromType(SpewDebrisType type)
    {
        switch (type)
        {
            case SpewDebrisType.Blood:
                return "Debris_Blood";
            case SpewDebrisType.BloodGreen:
                return "Debris_Blood_Green";
            case SpewDebrisType.BloodOrange:
                return "Debris_Blood_Orange";
            case SpewDebrisType.BloodBlack:
                return "Debris_Blood_Black";
            case SpewDebrisType.Ice:
                return "Debris_IceCube";
            case SpewDebrisType.Fire:
                return "Debris_Fire";
            case SpewDebrisType.Rock:
                return "Debris_Rock";
            case SpewDebrisType.Brimstone:
                return "Debris_Brimstone";
            case SpewDebrisType.Bone:
                return "Debris_Bone";
            case SpewDebrisType.Wood:
                return "Debris_Wood";
        }
        return "Debris_Blood";
    }

    /// <summary>
    /// Returns true only if every slot within GroundSlotRange of the feet accepts
    /// GroundSlotPriority, and true for an empty slot list; nothing is claimed here.
    /// </summary>
    public bool CanClaimGroundSlot()
    {
        List<GroundSlot> slots = LevelManager.Instance.GetSlotsByPos(FeetPoint(), GroundSlotRange);
        bool canOccupy = true;
        foreach (var slot in slots)
        {
            if (!slot.CanOccupy(GroundSlotPriority))
            {
                canOccupy = false;
                break;
            }
        }
        return canOccupy;
    }

    /// <summary>
    /// Releases the slots this unit holds and then claims every nearby slot, but only if all of
    /// them accept it. The result is whether any slot is now held, so an empty slot list or any
    /// refusal returns false and leaves the unit holding no slots.
    /// </summary>
    protected bool ClaimGroundSlot()
    {
        List<GroundSlot> slots = LevelManager.Instance.GetSlotsByPos(FeetPoint(), GroundSlotRange);
        ExitOccupiedSlots();
        bool canOccupy = true;
        foreach (var slot in slots)
        {
            if (!slot.CanOccupy(GroundSlotPriority))
            {
                canOccupy = false;
                break;
            }
        }
        if (canOccupy)
        {
            foreach (var slot in slots)
            {
                slot.Occupy(this);
                m_occupiedSlots.Add(slot);
            }
        }
        return m_occupiedSlots.Count > 0;
    }


    /// <summary>
    /// Slots held by this unit; ExitOccupiedSlots clears them before each claim, on death and in
    /// Destroy.
    /// </summary>
    public List<GroundSlot> m_occupiedSlots = new List<GroundSlot>();
    public int GroundSlotRange = 1;
    public int GroundSlotPriority = 5;
    /// <summary>
    /// Sign of the walking direction along x, where -1 walks toward lower x. MoveForward sets
    /// scale.x to -Forward, and both the goal and the spawn x are mirrored by -Forward.
    /// </summary>
    public float Forward = -1.0f;
    public float Width = 0.35f;
    /// <summary>
    /// Base hp. Initialize scales it by EnemyHpMult, truncates the result and keeps at least 1.
    /// </summary>
    public int StatHp = 1;
    public float StatSpeed = 1f;
    public int StatHealAmount = 200;
    /// <summary>
    /// Range of a random multiplier on StatSpeed, rolled once per Initialize.
    /// </summary>
    public Vector2 StatSpeedVariance = Vector2.one;
    public bool IsAlly = false;
    public bool AllyHeal = false;
    public Vector2 Velocity;
    public bool Conductive = true;
    public bool Poisonable = true;
    /// <summary>
    /// Upward acceleration of the step-up speed used when UpdateMove finds ground above the feet.
    /// </summary>
    public float deltaRate = 0.5f;
    public float KnockbackModifier = 1f;
    public GameObject GroundPoint;
    public GameObject BodyGroup;
    public GameObject PivotGroup;
    public bool AlwaysRotate = false;
    public SpriteRenderer Body;
    public SpriteRenderer FrozenFg;
    public SpriteRenderer FrozenBg;
    public GameObject ReactiveObject;
    public SortingGroup SingleSortingGroup;
    public SpriteRenderer[] OtherParts;
    public SpriteRenderer[] DamageParts;
    public GameObject[] HideOnDeath;
    public bool DissolveOnDeath;
    public bool ExplodeOnDeath;
    public DamageInfo ExplodeOnDeathDamage;
    public bool AlignWithGround = false;
    public float AlignToGroundRotRate = 5.0f;
    public float SpawnRange = 0.0f;
    public float SpawnOffset = 0.0f;
    /// <summary>
    /// Both are overwritten by SetHp in Initialize; DeltaHp keeps hp within 0..maxHp.
    /// </summary>
    public int hp = 2;
    public int maxHp = 2;
    public float RepairTime = 5f;
    public bool JumpAfterHit = false;
    public Enemy.State m_state = Enemy.State.Moving;
    protected Quaternion m_targetAngle = Quaternion.Euler(0.0f, 0.0f, -180f);
    /// <summary>
    /// Seconds until the next random jump; only CheckJump counts it down, and only while the unit
    /// is Moving and not frozen.
    /// </summary>
    private float m_randomJumpCooldown = 0.0f;
    private bool m_enteredArena = false;
    protected Dissolver m_dissolver;
    protected float m_speedMult = 1.0f;
    public string WalkingKey = "Walking";
    public string WalkingInjuredKey = "WalkingInjured";
    public float WalkSpeed = 1.0f;
    protected float m_baseWalkSpeed = 1.0f;
    public GameObject AllyIndicator;
    public GameObject RepairIndicator;
    public HitModifier BodyHitModifier;
    public HitModifier[] AoEDamageOverrides;
    public string SpecialEffectOnDeath = string.Empty;
    public float ExplodeOnDeathRadius = 1.0f;
    public float ExplodeOnDeathForce = 1.0f;
    public float ExplodeOnDeathDuration = 0.3f;
    public string SplatVfxKey = "VFXBloodSplat";
    public float SplatScale = 1.0f;
    /// <summary>
    /// Range for the random jump cooldown. A y above 0 turns on random jumping and makes IsJumper
    /// true, which spares an unfrozen unit from lethal fall damage.
    /// </summary>
    public Vector2 RandomJumpTimer = new Vector2(0.0f, 0.0f);
    public Vector2 RandomJumpAngleRange = new Vector2(0.0f, 0.0f);
    public Vector2 RandomJumpSpeed = new Vector2(0.0f, 0.0f);
    /// <summary>
    /// X bounds for random jumps; outside them, DoRandomJump uses the OutOfBoundJump angle and
    /// speed instead.
    /// </summary>
    public Vector2 RandomJumpZone = new Vector2(-5f, 5f);
    public Vector2 OutOfBoundJumpAngle = new Vector2(-45f, 45f);
    public Vector2 OutOfBoundJumpSpeed = new Vector2(1f, 1f);
    public Color DeathColor = new Color(0.75f, 0.75f, 0.75f);
    /// <summary>
    /// Sampled at the fraction of hp lost (0 at full hp, 1 at zero hp) to get m_speedMult; the
    /// default constant 1 means damage never slows the unit.
    /// </summary>
    public AnimationCurve HurtSpeedCurve = AnimationCurve.Constant(0.0f, 1.0f, 1.0f);
    /// <summary>
    /// Knockback state set by ApplyKnockback: the timer counts down from m_knockbackDur while the
    /// direction and magnitude stay fixed.
    /// </summary>
    protected float m_knockbackTimer = 0.0f;
    protected Vector3 m_knockbackDir;
    protected float m_knockbackMag = 0.0f;
    protected float m_knockbackDur = 0.5f;
    /// <summary>
    /// Seconds of freeze left; any value above 0 counts as frozen, and the last 0.5 s fades the ice
    /// overlay out.
    /// </summary>
    protected float m_freezeCooldown = 0.0f;
    /// <summary>
    /// Blast and shock immunity timers that count down in Update and are refilled to their
    /// durations by the Activate methods.
    /// </summary>
    private float m_blastImmunity = 0.0f;
    private float m_blastImmunityDur = 0.15f;
    private float m_shockImmunity = 0.0f;
    private float m_shockImmunityDur = 2f;
    [Header("Obsolete - Use BodyHitModifier.deathSound instead")]
    public DeathSound deathSound = DeathSound.Humanoid;
    protected Animator m_animator;
    protected LayerMask LayerMask_Ground;
    protected LayerMask LayerMask_Rock;
    protected LayerMask LayerMask_Rock_And_Ground;
    protected LayerMask LayerMask_Rock_And_Ground_And_Cave;
    public float Speed;
    public float ElevationDelta;
    private Rigidbody2D m_rb;
    protected List<Collider2D> m_colliders = new List<Collider2D>();
    
    private EffectStepper m_effectStepper;
    /// <summary>
    /// NextDepth is shared by every unit: each call to GetNextDepth takes a band 100 lower and
    /// wraps back to DepthRange once it reaches 0, so it hands out the 100 values from 10000 down
    /// to 100. Units spawned later draw behind earlier ones until the wrap.
    /// </summary>
    private const int DepthRange = 10000;
    public static int NextDepth = DepthRange;
    public DamagedBy killedBy = DamagedBy.Unknown;
    public Vector3 damageVector;
    public SpewDebrisType spewDebrisType;
    private float m_repairTime = 0;
    private bool m_isRepairing = false;
    private int m_subDepth;
    private const int SUB_DEPTH_RANGE = 30;
    /// <summary>
    /// Authored sortingOrder of each entry in OtherParts, captured once and reused on every respawn
    /// as an offset from the body's order.
    /// </summary>
    protected List<int> m_partDepths;
    private LayerMask m_terrain;
    protected float m_levelSpawnOffset;
    private bool m_allyHealthAwarded;
    protected float m_targetAngleOffset = 0;
    protected Vector2 m_prevPos = Vector2.zero;
    private Vector3 m_prevGroundPos = Vector3.zero;
    private Vector3 m_curGroundPos = Vector3.zero;
    private Vector2 m_groundNormal;
    private RaycastHit2D m_groundHit;
    protected float m_goal = 0f;
    protected float m_yDelt = 0;
    
    /// <summary>
    /// State that StopAirborne restores, provided hp is still above 0.
    /// </summary>
    private State m_stateBeforeAirborne;
    private int m_airborneBounceCount = 0;
    private float m_airborneColliderActivationTime = 0;

    public float m_fallDuration = 0;
    /// <summary>
    /// Two latest transform positions, sampled in LateUpdate while airborne; their distance gives
    /// GetRecentFallSpeed.
    /// </summary>
    private Vector3 m_prevFallPos;
    private Vector3 m_curFallPos;
    /// <summary>
    /// Set on frames with ground contact so LateUpdate skips its fall sample on that frame.
    /// </summary>
    private bool m_hitGroundThisFrame = false;

    /// <summary>
    /// Passed to LevelManager.RemoveEnemy by Destroy. Reaching the goal or the ally level-end heal
    /// sets them, and Respawn clears them.
    /// </summary>
    protected bool m_doDamage = false;
    protected bool m_doHeal = false;

    private int m_lastAnimInt;
    private float m_deathTimer = 0;
    private Color m_damageColor;
    /// <summary>
    /// Time a unit spends in Dying before it becomes Dead, and the dissolve or tint fade length
    /// used by DoDeathAnimation.
    /// </summary>
    public const float DEATH_COOLDOWN_DUR = 1.25f;
    public const float DEATH_FADE_DUR = 0.75f;
    private float m_deathFadeDur;

    protected string m_prevWalkingKey;

    /// <summary>
    /// Once-per-Initialize guards. Both Killed and Destroy can reach ReduceRemainingEnemies, and
    /// only counted enemies change the level totals.
    /// </summary>
    private bool m_killReported;
    private bool m_isCountedEnemy;
    private bool m_reducedRemainingEnemies;
    private bool m_collidersEnabled;

    /// <summary>
    /// Caches components and builds the layer masks from layer names. Every Awake adds a new
    /// EffectStepper component and points it back at this unit.
    /// </summary>
    private void Awake()
    {
        m_dissolver = GetComponent<Dissolver>();
        GetComponentsInChildren<Collider2D>(m_colliders);
        m_animator = GetComponent<Animator>();
        LayerMask_Ground = LayerMask.GetMask("Terrain");
        LayerMask_Rock = LayerMask.GetMask("Rock");
        LayerMask_Rock_And_Ground = LayerMask_Ground | LayerMask_Rock;
        LayerMask_Rock_And_Ground_And_Cave = LayerMask_Rock_And_Ground | LayerMask.GetMask("Cave");
        m_rb = GetComponent<Rigidbody2D>();
        m_effectStepper = gameObject.AddComponent<EffectStepper>();
        m_effectStepper.Host = this;
    }

    public float EnemyGoal()
    {
        return m_goal;
    }
    /// <summary>
    /// Order matters here. m_partDepths has to be filled before Init, because Respawn calls
    /// UpdateSpriteDepth, which indexes it. Init and Respawn set a temporary hp of 2, state and
    /// position; SetHp later replaces that hp with the scaled value.
    /// </summary>
    public void Initialize(float spawnOffset = 0f)
    {
        m_isCountedEnemy = !LevelManager.Instance.IsAllyTicket(PrefabKey) && !LevelManager.Instance.IsOperatedTicket(PrefabKey);
        m_killReported = false;
        m_reducedRemainingEnemies = false;
        m_isBoss = false;
        if (BossIndicator != null)
        {
            BossIndicator.gameObject.SetActive(false);
        }
        m_prevWalkingKey = null;
        m_isRepairing = false;
        m_repairTime = 0;
        m_allyHealthAwarded = false;
        m_levelSpawnOffset = spawnOffset;
        // The level goal mirrored by direction: with Forward -1 it stays as returned, with Forward
        // 1 it is negated. UpdateMove removes the unit once it walks past this x.
        m_goal = (-Forward) * LevelManager.Instance.GetEnemyGoal();
        foreach (var item in HideOnDeath)
        {
            item.SetActive(true);
        }

        if (m_dissolver != null)
        {
            m_dissolver.ResetFade();
        }
        if (m_rb != null)
        {
            m_rb.bodyType = RigidbodyType2D.Kinematic;
            m_rb.Sleep();
        }
        if (m_partDepths == null)
        {
            m_partDepths = new List<int>();
            for (int i = 0; i < OtherParts.Length; i++)
            {
                SpriteRenderer other = OtherParts[i];
                m_partDepths.Add(other.sortingOrder);
            }
        }
        if (ReactiveObject != null)
        {
            ReactiveObject.SetActive(true);
        }
        // Rolls the first jump delay; a zero range disables jumping because CanJump needs
        // RandomJumpTimer.y above 0.
        m_randomJumpCooldown = UnityEngine.Random.Range(RandomJumpTimer.x, RandomJumpTimer.y);
        m_effectStepper.Clear();
        killedBy = DamagedBy.Unknown;
        // Default hit direction, which gives a splat angle of atan2(-1, 0) = -90 degrees if
        // nothing sets a vector first.
        damageVector = Vector3.down;
        m_enteredArena = false;
        ResetFallVectors();
        Init();
        ResetBody();

        GameConfig cfg = GameManager.Instance.Config;
        float levelMult = 1f;
        // A level multiplier of 0 or less falls back to 1.
        levelMult = LevelManager.Instance.CurrentLevelInfo.WalkSpeedMultiplier > 0 ? LevelManager.Instance.CurrentLevelInfo.WalkSpeedMultiplier : 1;
        // Example: StatSpeed 1 with a variance roll of 1.05, EnemySpeedMult 1.2 and levelMult 1
        // gives a Speed of 1.26 units per second.
        Speed = (StatSpeed * UnityEngine.Random.Range(StatSpeedVariance.x, StatSpeedVariance.y)) * cfg.EnemySpeedMult * levelMult;
        // The local hp shadows the field. Example: EnemyHpMult 0.4 and StatHp 2 give 0.8, which
        // truncates to 0 and is raised to 1.
        int hp = Mathf.Max(1, (int)(cfg.EnemyHpMult * (StatHp)));
        SetHp(hp);
        SetMovementAnimation();
        m_blastImmunity = 0f;
        m_freezeCooldown = 0f;
        if (FrozenBg != null)
        {
            FrozenBg.gameObject.SetActive(IsFrozen());
            FrozenFg.gameObject.SetActive(IsFrozen());
        }
        OnInit?.Invoke();
    }

    public void Blink()
    {
        if (m_dissolver != null)
        {
            m_dissolver.Blink();
        }
    }

    public virtual bool UseUpwardBlastOff()
    {
        return true;
    }

    public bool HasEnteredArena()
    {
        return m_enteredArena;
    }

    public bool InBounds()
    {
        return LevelManager.InBoundsHoriz(transform.position.x);
    }

    public void DeactivateReactiveObject()
    {
        if (ReactiveObject == null)
            return;
        ReactiveObject.SetActive(false);
    }
    /// <summary>
    /// The base version starts the walk animation and calls Respawn; an override that skips
    /// base.Init leaves hp, state, depth and position as they were.
    /// </summary>
    protected virtual void Init()
    {
        m_animator.Play("EnemyWalk");
        Respawn();
    }

    protected void ResetBody()
    {
        BodyGroup.transform.localPosition = Vector3.zero;
        BodyGroup.transform.localRotation = Quaternion.identity;
        BodyGroup.transform.localScale = Vector3.one;
        
        Body.color = Color.white;
        UpdateOtherPartsColor(Color.white);
    }

    /// <summary>
    /// Immunity timers are stepped first so this frame's checks see the reduced values, and the
    /// ground ray is taken once here for both UpdateHasEnteredArena and UpdateMove.
    /// </summary>
    protected void Update()
    {
        GameConfig cfg = GameManager.Instance.Config;
        StepBlastImmunity();
        StepShockImmunity();
        UpdateGroundHit();
        UpdateHasEnteredArena();
        StepAllyHealthAwarded();

        // Overlay alpha is the remaining freeze time divided by 0.5 and clamped: 0.25 s left gives
        // alpha 0.5, and anything above 0.5 s stays opaque.
        if (m_freezeCooldown > 0)
        {
            m_freezeCooldown -= Time.deltaTime;
            float t = Mathf.Clamp01(m_freezeCooldown / 0.5f);
            Color iceColor = Color.white;
            iceColor.a = t;
            if (FrozenBg != null)
            {
                FrozenBg.color = iceColor;
                FrozenFg.color = iceColor;
            }
            if (m_freezeCooldown <= 0)
            {
                m_freezeCooldown = 0;
            }
        }
        if (FrozenFg != null)
        {
            FrozenBg.gameObject.SetActive(IsFrozen());
            FrozenFg.gameObject.SetActive(IsFrozen());
        }
        if (m_state == State.Airborne)
        {
            UpdateAirborne();
        }
        else if (m_state == State.Moving)
        {
            UpdateMovementAi();
            UpdateMove();
        }
        else if (m_state == State.Dying)
        {
            UpdateDying();
        }
        else if (m_state == State.Dead)
        {
            UpdateDead();
        }
        // Knockback also moves Airborne and Dying units, because it writes the transform position
        // directly.
        if (m_state != State.Dead)
        {
            UpdateKnockbackForce();
        }
        // Velocity is the displacement over one frame, not per second.
        Vector3 pos = transform.position;
        Velocity = (Vector2)pos - m_prevPos;
        m_prevPos = pos;
        
        // Rotation only eases toward the ground normal after the ground point has moved, unless
        // AlwaysRotate is set. A normal of (0,1) gives 90 - 90 = 0 degrees plus
        // m_targetAngleOffset. With a rate of 5 and dt 0.016, each frame covers 8% of the
        // remaining angle.
        if (AlignWithGround && m_state == State.Moving)
        {
            if ((m_curGroundPos - m_prevGroundPos).sqrMagnitude > 0 || AlwaysRotate)
            {
                Transform objectToRotate = PivotGroup != null ? PivotGroup.transform : transform;
                m_targetAngle = Quaternion.Euler(0, 0, Mathf.Atan2(m_groundNormal.y, m_groundNormal.x) * Mathf.Rad2Deg - 90 + m_targetAngleOffset);
                objectToRotate.rotation = Quaternion.Lerp(objectToRotate.rotation, m_targetAngle, Mathf.Clamp01(AlignToGroundRotRate * Time.deltaTime));
            }
        }

        StepCoverState();
        CheckEnemyEnemyFlagCapture();

        // Effects only advance while the unit is active and has hp.
        if (IsAlive())
        {
            m_effectStepper.UpdateEffectStepper();
        }
    }

    protected virtual void CheckEnemyEnemyFlagCapture()
    {
        if (!LevelManager.Instance.UseEnemyBanner)
        {
            return;
        }
        LevelManager.Instance.CheckEnemyBannerReached(this);
    }

    /// <summary>
    /// Once the level is over, a living ally with AllyHeal removes itself with the heal flag set;
    /// m_allyHealthAwarded stops the removal from repeating.
    /// </summary>
    void StepAllyHealthAwarded()
    {
        if (IsAlive() && IsAlly && AllyHeal && LevelManager.Instance.IsLevelOver() && !m_allyHealthAwarded)
        {
            m_allyHealthAwarded = true;
            m_doHeal = true;
            Destroy();
        }
    }

    protected virtual void UpdateMovementAi()
    {
    }

    void UpdateGroundHit()
    {
        m_groundHit = GroundPosAt(FeetPoint());
    }

    /// <summary>
    /// The flag latches on the first frame the body hit point is above the ground hit and stays set
    /// until Initialize. With no ground hit, the default hit point is the origin, so the test
    /// becomes y &gt; 0.
    /// </summary>
    void UpdateHasEnteredArena()
    {
        if (BodyHitModifier.transform.position.y - m_groundHit.point.y > 0)
        {
            m_enteredArena = true;
        }
    }

    public bool IsFrozen()
    {
        return m_freezeCooldown > 0;
    }

    public float GetFreezeCooldown()
    {
        return m_freezeCooldown;
    }
    
    /// <summary>
    /// A frozen unit stops its animator and returns before moving, following the ground or checking
    /// the goal. Otherwise x advances, and y then either falls toward ground below the feet or
    /// steps up toward ground above them; with no ground hit only x changes.
    /// </summary>
    protected virtual void UpdateMove()
    {
        Vector3 pos = transform.position;

        if (IsFrozen())
        {
            m_animator.speed = 0f;
            return;
        }
        else
        {
            pos = MoveForward(pos);
            UpdateAnimationWalkSpeed();
        }

        Vector2 ft = FeetPoint();
        Vector2 hitNormal = Vector2.zero;
        bool doFloat = false;
        bool doFall = false;
        RaycastHit2D rayHit = m_groundHit;
        Vector2 hitPoint = ft;
        float deltaHeight = 0;
        if (rayHit.collider != null)
        {
            hitPoint = rayHit.point;
            deltaHeight = hitPoint.y - ft.y;
            if (hitPoint.y > ft.y)
            {
                doFloat = true;
            }
            else
            {
                doFall = true;
            }
        }
        
        if (doFall)
        {
            // terrainY is the transform y that would put the feet on the hit point. If the feet
            // sit 0.3 below the pivot and the ground is at y 1, terrainY is 1.3.
            Vector3 diff = (Vector3)ft - pos;
            float terrainY = hitPoint.y - diff.y;
            
            // Explicit gravity integration: the fall speed grows by 9.8 per second and is zeroed
            // once the unit lands on terrainY.
            m_yDelt -= Time.deltaTime * 9.8f; // vel = a*time
            pos.y += m_yDelt * Time.deltaTime;
            if (pos.y < terrainY)
            {
                m_yDelt = 0;
                pos.y = terrainY;
            }
            UpdateGroundPos(rayHit.point);
            m_groundNormal = rayHit.normal;
        }
        else if (doFloat)
        {
            m_yDelt = 0;
            if (ElevationDelta < 0)
            {
                ElevationDelta = 0;
            }
            // The step-up speed grows by deltaRate per second, and each frame's rise is capped at
            // the remaining height gap, which also resets the speed. With deltaRate 0.5, dt 0.02
            // and a speed of 0, the speed becomes 0.01 and the rise is 0.0002.
            ElevationDelta += deltaRate * Time.deltaTime;
            float inc = ElevationDelta * Time.deltaTime;
            if (inc > deltaHeight)
            {
                ElevationDelta = 0;
                inc = deltaHeight;
            }
            pos.y += inc;
            UpdateGroundPos(rayHit.point);
            m_groundNormal = rayHit.normal;
        }
        
        transform.position = pos;
        CheckJump();
        // Crossing the goal removes the unit. Enemies are flagged to deal damage, and allies are
        // flagged to heal only when AllyHeal is set.
        if ((Forward < 0 && pos.x < m_goal) || (Forward > 0 && pos.x > m_goal))
        {
            m_doDamage = !IsAlly;
            m_doHeal = IsAlly && AllyHeal;
            Destroy();
        }
    }

    /// <summary>
    /// Setting scale.x to -Forward mirrors the sprite toward the walking direction; y and z scale
    /// are reset to 1 each frame.
    /// </summary>
    protected virtual Vector3 MoveForward(Vector3 pos)
    {
        pos.x += Time.deltaTime * Speed * m_speedMult * Forward; 
        
        Vector3 scale = UnityEngine.Vector3.one;
        scale.x = -Forward;
        transform.localScale = scale;
        return pos;
    }

    /// <summary>
    /// When the cooldown counts down to zero, DoRandomJump fires and rolls a new cooldown. A
    /// cooldown rolled as exactly 0 is never counted down, so no jump fires until DeltaHp sets it
    /// to 0.1.
    /// </summary>
    protected virtual void CheckJump()
    {
        if (!CanJump())
            return;
        if (m_randomJumpCooldown > 0)
        {
            m_randomJumpCooldown -= Time.deltaTime;
            if (m_randomJumpCooldown <= 0)
            {
                DoRandomJump();
            }
        }
    }

    private bool CanJump()
    {
        return (RandomJumpTimer.y > 0);
    }

    /// <summary>
    /// Returns the hit with the highest y among all hits rather than the nearest one, or a default
    /// hit with a null collider when nothing is hit.
    /// </summary>
    private RaycastHit2D RaycastGround(Vector2 pos, Vector2 dir, float len)
    {
        RaycastHit2D ret = new RaycastHit2D();
        RaycastHit2D[] ray = UnityEngine.Physics2D.RaycastAll(pos, dir, len, GetGroundLayerMask());

        float highest = float.MinValue;
        for (int i = 0; i < ray.Length; i++)
        {
            RaycastHit2D r = ray[i];
            if (r.point.y > highest)
            {
                highest = r.point.y;
                ret = r;
            }
        }
        return ret;
    }

    protected virtual LayerMask GetGroundLayerMask()
    {
        return LayerMask_Rock_And_Ground;
    }

    /// <summary>
    /// Casts down from y 7 for 100 units, so ground above y 7 or below y -93 is not found.
    /// </summary>
    RaycastHit2D GroundPosAt(Vector2 pos)
    {
        return RaycastGround(new Vector2(pos.x, 7f), Vector2.down, 100);
    }

    /// <summary>
    /// Lifts the unit first if its feet are below the sampled ground. The angle is measured from
    /// straight up because 90 degrees is added: out of bounds on the low side with an angle of -45
    /// gives 45 degrees, and a speed of 2 then gives a blast of about (1.41, 1.41), up and toward
    /// higher x.
    /// </summary>
    void DoRandomJump()
    {
        Vector2 ft = GroundPoint.transform.position;
        RaycastHit2D ray = m_groundHit;
        if (ray.collider != null)
        {
            Vector2 hitPoint = ray.point;
            if (ft.y < hitPoint.y)
            {
                var newPos = transform.position;
                newPos.y += (hitPoint.y - ft.y);
                transform.position = newPos;
            }
        }
        m_randomJumpCooldown = UnityEngine.Random.Range(RandomJumpTimer.x, RandomJumpTimer.y);
        float x = transform.position.x;
        float min = RandomJumpAngleRange.x;
        float max = RandomJumpAngleRange.y;
        float speed = UnityEngine.Random.Range(RandomJumpSpeed.x, RandomJumpSpeed.y);
        if (x < RandomJumpZone.x)
        {
            max = min = OutOfBoundJumpAngle.x;
            speed = UnityEngine.Random.Range(OutOfBoundJumpSpeed.x, OutOfBoundJumpSpeed.y);
        }
        else if (x > RandomJumpZone.y)
        {
            max = min = OutOfBoundJumpAngle.y;
            speed = UnityEngine.Random.Range(OutOfBoundJumpSpeed.x, OutOfBoundJumpSpeed.y);
        }
        
        float angle = (UnityEngine.Random.Range(min, max) + 90) * Mathf.Deg2Rad;
        Vector3 blastVector = new Vector3(speed * Mathf.Cos(angle), speed * Mathf.Sin(angle), 0);
        BlastOff(blastVector);
    }

    /// <summary>
    /// Compares the new point against the previous ground point, not the current one, and shifts
    /// the pair only when they differ by more than 0.01 units; the ground alignment step in Update
    /// reads the difference between the two.
    /// </summary>
    private void UpdateGroundPos(Vector3 point)
    {
        if ((m_prevGroundPos - point).sqrMagnitude > 0.0001f)
        {
            m_prevGroundPos = m_curGroundPos;
            m_curGroundPos = point;
        }
    }

    /// <summary>
    /// Shifts the fall samples only when the position has changed, so a frame with no movement
    /// keeps the last measured step.
    /// </summary>
    protected void TickFallDuration()
    {
        Vector3 pos = transform.position;
        if (pos != m_curFallPos)
        {
            m_prevFallPos = m_curFallPos;
            m_curFallPos = pos;
        }
    }

    /// <summary>
    /// Colliders come back once the activation time has passed, which BlastOff sets to the blast
    /// time itself. The unit lands when the ground ray finds a surface above its feet, which
    /// applies fall damage and stops the airborne state.
    /// </summary>
    protected virtual void UpdateAirborne()
    {
        m_hitGroundThisFrame = false;
        bool canUpdateColliders = Time.time >= m_airborneColliderActivationTime;
        if (canUpdateColliders && !IsCollidersEnabled())
        {
            EnableColliders();
        }
        if (canUpdateColliders)
        {
            Vector3 groundFeet = FeetPoint();
            RaycastHit2D rayHit = GroundPosAt(groundFeet);
            if (rayHit.collider != null)
            {
                Vector2 hitPoint = rayHit.point;
                UpdateGroundPos(hitPoint);
                if (hitPoint.y > groundFeet.y)
                {
                    m_hitGroundThisFrame = true;
                    DoFallDamage(hitPoint);
                    StopAirborne();
                }
            }
        }
    }

    /// <summary>
    /// m_isRepairing is cleared after StepRepairIndicator has read it, so the indicator reflects
    /// whether Repair was called during this frame's Update.
    /// </summary>
    void LateUpdate()
    {
        if (m_state == State.Airborne && !m_hitGroundThisFrame)
        {
            TickFallDuration();
        }
        StepAllyIndicator();
        StepRepairIndicator();
        UpdateCoverStateIndictorPos();
        UpdateBossIndictorPos();
        LateUpateHelper();
        m_isRepairing = false;
        if (DebugKill)
        {
            DeltaHp(-100000, new HitResult(), DamagedBy.Basic, doHitSound: true, wasAoE: false);
            DebugKill = false;
        }
    }

    protected virtual void LateUpateHelper()
    {

    }

    /// <summary>
    /// Does nothing once hp is 0 or the unit is Dying. Lethal damage applies above
    /// FallDamageLethalSpeed to non-jumpers and to frozen jumpers, and the explosion threshold is
    /// checked separately but only acts on frozen units. Fall samples are reset at the end so the
    /// next contact measures a fresh fall.
    /// </summary>
    public void DoFallDamage(Vector3 blastOrigin)
    {
        if (hp <= 0 || m_state == State.Dying)
        {
            return;
        }
        GameConfig cfg = GameManager.Instance.Config;
        float speed = GetRecentFallSpeed();
        bool isFrozen = IsFrozen();
        bool doLethalDamage = (!IsJumper() || isFrozen) && speed > cfg.FallDamageLethalSpeed;
        bool doExplosive = speed > cfg.FallDamageExplosionSpeedThreshold;
        if (doLethalDamage)
        {
            int fallDamage = GetFallDamage(speed);
            if (fallDamage > 0)
            {
                if (isFrozen)
                {
                    fallDamage = HitModifier.GetModifiedValue(fallDamage, GameManager.Instance.Config.FrozenFallDamageMult);
                    VFXManager.Instance.Spawn("ImpactIce", blastOrigin, Vector3.one * GameManager.Instance.Config.BlastImpactScale, 0f, GameManager.Instance.Config.BlastImpactDuration, 1f);
                    VFXManager.Instance.CreateDebrisExplosion("Debris_IceCube", transform.position, Vector2.zero, GameManager.Instance.Config.DebrisDirectImpactCount, GameManager.Instance.Config.DebrisDirectImpactScale);
                }
                HitResult hitResult = new HitResult();
                hitResult.BaseValue = hitResult.Value = hitResult.TypeBlunt = fallDamage;
                DeltaHp(-fallDamage, hitResult, DamagedBy.Falling, doHitSound: true, wasAoE: false);
            }
        }
        if (doExplosive)
        {
            if (isFrozen)
            {
                DamageInfo iceDamageInfo = new DamageInfo { Ice = UpgradeManager.Instance.BombBlastDamage };
                transform.position = blastOrigin;
                VFXManager.Instance.Spawn("IceBlast", blastOrigin, Vector3.one * UpgradeManager.Instance.IceBlastRadius, 0f, GameManager.Instance.Config.BombBlastDuration, 1f);
                // The shared temporary list excludes this unit from its own blast and is cleared
                // once the explosion has been added.
                List<Enemy> excludeList = LevelManager.Instance.GetTempExcludeList();
                excludeList.Add(this);
                EffectsManager.Instance.AddExplosion(iceDamageInfo, blastOrigin, UpgradeManager.Instance.IceBlastForce, UpgradeManager.Instance.IceBlastRadius, cfg.BombBlastDuration, cfg.BombBlastDuration * 0.5f, cfg.BlastScaleCurve, cfg.BlastAlphaCurve, excludeList);
                LevelManager.Instance.PlaceSplat(blastOrigin, UpgradeManager.Instance.IceBlastRadius * 0.25f, 0, 10, "VFXCracks");
                excludeList.Clear();
            }
        }
        ResetFallVectors();
    }

    protected void ResetFallVectors()
    {
        m_prevFallPos = m_curFallPos = transform.position;
    }

    /// <summary>
    /// Distance between the last two fall samples divided by the current frame time: 0.2 units at
    /// dt 0.02 gives 10 units per second. After ResetFallVectors it returns 0.
    /// </summary>
    public float GetRecentFallSpeed()
    {
        return (m_curFallPos - m_prevFallPos).magnitude / Time.deltaTime;
    }

    /// <summary>
    /// Damage grows linearly above the lethal speed. With a lethal speed of 8, 2 damage per unit of
    /// speed and a speed of 10.4, the result is round(4.8) = 5.
    /// </summary>
    protected int GetFallDamage(float speed)
    {
        GameConfig cfg = GameManager.Instance.Config;
        if (!(speed > cfg.FallDamageLethalSpeed))
        {
            return 0;
        }
        return Mathf.RoundToInt(cfg.FallDamagePerSpeed * (speed - cfg.FallDamageLethalSpeed));
    }

    /// <summary>
    /// Ignored without a rigidbody or when hp is 0. While airborne, the blast adds to the current
    /// velocity. Otherwise the body turns dynamic, the current state is saved for StopAirborne,
    /// colliders are switched off until UpdateAirborne turns them back on, and the walk animation
    /// freezes.
    /// </summary>
    public virtual void BlastOff(Vector3 blastVector)
    {
        if (m_rb == null || hp <= 0)
        {
            return;
        }
        if (m_state == State.Airborne)
        {
            Vector2 rbVel = m_rb.velocity;
            rbVel += (Vector2)blastVector;
            m_rb.velocity = rbVel;
            return;
        }
        m_rb.WakeUp();
        float collisionDelay = 0;
        m_airborneColliderActivationTime = Time.time + collisionDelay;
        DisableColliders();

        m_airborneBounceCount = 0;
        m_animator.speed = 0;
        m_stateBeforeAirborne = m_state;
        m_state = State.Airborne;
        ResetFallVectors();
        m_rb.bodyType = RigidbodyType2D.Dynamic;
        m_rb.velocity = blastVector;
    }

    /// <summary>
    /// Each contact counts as a bounce and applies fall damage; the airborne state ends on the
    /// second bounce, or on the first if the unit is frozen.
    /// </summary>
    void OnCollisionEnter2D(UnityEngine.Collision2D collision)
    {
        if (m_state != State.Airborne)
        {
            return;
        }
        m_hitGroundThisFrame = true;
        m_airborneBounceCount++;
        Vector3 hitPos = collision.contacts.Length > 0 ? (Vector3)collision.contacts[0].point : transform.position;
        DoFallDamage(hitPos);
        if ((m_airborneBounceCount >= 2) || IsFrozen())
        {
            StopAirborne();
        }
    }

    /// <summary>
    /// Any lingering contact ends the airborne state at once.
    /// </summary>
    void OnCollisionStay2D(UnityEngine.Collision2D collision)
    {
        if (m_state != State.Airborne)
        {
            return;
        }
        m_hitGroundThisFrame = true;
        StopAirborne();
    }

    /// <summary>
    /// When hp is 0, the state and colliders are left as Killed set them, so a dying unit is not
    /// returned to Moving; either way the rigidbody goes back to kinematic and asleep.
    /// </summary>
    void StopAirborne()
    {
        UpdateAnimationWalkSpeed();
        UpdateWalkAnimationFromHp();
        if (hp > 0)
        {
            m_state = m_stateBeforeAirborne;
            EnableColliders();
        }
        if (m_rb != null)
        {
            m_rb.velocity = Vector3.zero;
            m_rb.bodyType = RigidbodyType2D.Kinematic;
            m_rb.Sleep();
        }
    }

    /// <summary>
    /// Destroy runs on every frame the unit stays Dead; the guard flags keep ReduceRemainingEnemies
    /// from counting twice.
    /// </summary>
    protected virtual void UpdateDead()
    {
        Destroy();
    }

    protected virtual void PreDestroyCleanup()
    {
    }

    /// <summary>
    /// Passes the unit's current hp as the damage amount.
    /// </summary>
    public virtual void DoDamageOnExit()
    {
        LevelManager.Instance.DoDamage(hp);
    }

    protected virtual void DropStuffOnDeath()
    {
    }

    public void ExitOccupiedSlots()
    {
        foreach (var item in m_occupiedSlots)
        {
            item.Clear();
        }
        m_occupiedSlots.Clear();
    }

    /// <summary>
    /// Order: the remaining-enemy count is reduced, slots are released and the subclass cleanup
    /// runs before LevelManager removes the unit with the damage and heal flags, and effects are
    /// cleared last.
    /// </summary>
    protected void Destroy()
    {
        ReduceRemainingEnemies();
        ExitOccupiedSlots();
        PreDestroyCleanup();
        LevelManager.Instance.RemoveEnemy(this, m_doDamage, m_doHeal);
        m_effectStepper.Clear();
    }

    /// <summary>
    /// Sets a temporary hp of 2 that Initialize replaces. X is -Forward times (StartSpawn minus a
    /// random value up to SpawnRange plus both offsets): with Forward -1, StartSpawn 10, a roll of
    /// 0.5 and zero offsets, x is 9.5. m_prevPos is set to the same point so the first Velocity is
    /// zero.
    /// </summary>
    protected virtual void Respawn()
    {
        EnableColliders();
        m_doDamage = m_doHeal = false;
        hp = 2;
        m_state = State.Moving;
        UpdateSpriteDepth();
        transform.position = (m_prevPos = new Vector3(-Forward * (GameManager.Instance.Config.StartSpawn - UnityEngine.Random.Range(0, SpawnRange) + SpawnOffset + m_levelSpawnOffset), 0, 0));
    }

    /// <summary>
    /// A single sorting group takes the whole band. Otherwise the body takes it, the frozen
    /// foreground sits 25 above and the background 2 below, and each other part keeps its authored
    /// offset from the body.
    /// </summary>
    protected virtual void UpdateSpriteDepth()
    {
        if (SingleSortingGroup != null)
        {
            SingleSortingGroup.sortingOrder = GetNextDepth();
            return;
        }
        Body.sortingOrder = GetNextDepth();
        if (FrozenFg != null)
        {
            FrozenFg.sortingOrder = Body.sortingOrder + 25;
            FrozenBg.sortingOrder = Body.sortingOrder - 2;
        }
        for (int i = 0; i < m_partDepths.Count; i++)
        {
            OtherParts[i].sortingOrder = Body.sortingOrder + m_partDepths[i];
        }
    }

    public static int GetNextDepth()
    {
        NextDepth -= 100;
        if (NextDepth <= 0)
        {
            NextDepth = DepthRange;
        }
        return NextDepth;
    }

    public int GetNextSubDepth()
    {
        m_subDepth++;

        // Sub-depths cycle through 1 up to 29 and then wrap. Callers add them to the body order,
        // so stuck objects stay above this unit's body but below the next unit's 100-step band.
        if (m_subDepth >= SUB_DEPTH_RANGE)
        {
            m_subDepth = 1;
        }
        return m_subDepth;
    }

    public int GetPrimarySortingDepth()
    {
        if (SingleSortingGroup != null)
        {
            return SingleSortingGroup.sortingOrder;
        }
        if (Body != null)
        {
            return Body.sortingOrder;
        }
        return 0;
    }

    /// <summary>
    /// A random cycle offset keeps units from walking in step, and the base walk speed varies by
    /// ±5%.
    /// </summary>
    protected virtual void SetMovementAnimation()
    {
        SetAnimationTrigger(WalkingKey);
        m_animator.SetFloat("CycleOffset", UnityEngine.Random.value);
        m_baseWalkSpeed = WalkSpeed * UnityEngine.Random.Range(0.95f, 1.05f);
        m_animator.speed = m_baseWalkSpeed;
    }

    protected virtual void SetAnimationTrigger(string trigger)
    {
        m_animator.SetTrigger(trigger);
    }

    protected virtual void SetAnimationInt(int state)
    {
        m_animator.SetInteger("AnimState", state);
    }

    /// <summary>
    /// Units that do not dissolve fade their damage tint to transparent over m_deathFadeDur,
    /// falling back to 1 s when it is unset: with 0.75 s and a timer of 0.375, alpha is half the
    /// tint's. Every unit becomes Dead after 1.25 s whatever the fade length.
    /// </summary>
    protected virtual void UpdateDying()
    {
        m_deathTimer += Time.deltaTime;
        if (m_dissolver == null || !DissolveOnDeath)
        {
            var fadeDur = m_deathFadeDur <= 0 ? 1 : m_deathFadeDur;
            float t = Mathf.Clamp01(m_deathTimer / fadeDur);
            Color end = m_damageColor;
            end.a = 0;
            Color fadeColor = Color.Lerp(m_damageColor, end, t);
            Body.color = fadeColor;
            UpdateOtherPartsColor(fadeColor);
        }
        if (m_deathTimer >= DEATH_COOLDOWN_DUR)
        {
            FullyDead();
        }
    }

    /// <summary>
    /// Sets hp and maxHp to the same value and clears any hurt slowdown.
    /// </summary>
    public void SetHp(int h)
    {
        hp = maxHp = h;
        m_speedMult = 1.0f;
        UpdateColor();
    }

    /// <summary>
    /// Without a BodyHitModifier, the outputs stay at the default shock impact key and a scale of 1
    /// and no damage is dealt. Otherwise damage is applied through the AoE path with a hit sound.
    /// </summary>
    public void Shock(DamageInfo damageInfo, out float impactScale, out string impactKey)
    {
        impactScale = 1f;
        impactKey = "ImpactShock";
        float screenShakeScale = 1f;
        if (BodyHitModifier == null)
        {
            Debug.LogWarning("BodyHitModifier null in " + gameObject.name);
            return;
        }
        HitResult hitResult = HitModifier.Calculate(damageInfo, BodyHitModifier, this);
        Projectile.GetImpactInfo(hitResult, out impactScale, out impactKey, out screenShakeScale);
        DamagedBy damagedBy = Projectile.GetDamagedBy(hitResult);
        if (hitResult.Value > 0)
        {
            DeltaHp(-hitResult.Value, hitResult, damagedBy, true, wasAoE: true);
        }
    }

    public void DeltaHpByAoe(int delta, HitResult hr, DamagedBy db)
    {
        DeltaHp(delta, hr, db, false, wasAoE: true);
    }

    /// <summary>
    /// Out-of-bounds hits are zeroed unless DebugKill is set, and heals are capped at maxHp.
    /// Reaching 0 runs DeathCheck before the hit sound and TookDamage, so Killed has already run by
    /// the time those hooks see the damage.
    /// </summary>
    public void DeltaHp(int delta, HitResult hr, DamagedBy db, bool doHitSound = true, bool wasAoE = false, bool wasCriticalDamage = false)
    {
        if (!InBounds() && !DebugKill)
        {
            delta = 0;
        }
        hp += delta;
        if (hp > maxHp)
        {
            hp = maxHp;
        }
        if (hp <= 0)
        {
            hp = 0;
            DeathCheck(db);
        }
        if (delta < 0)
        {
            if (doHitSound)
            {
                DoHitSound(wasCriticalDamage);
            }
            else
            {
                AudioManager.PlaySnick();
            }
            if (IsAlly)
            {
                // The ally penalty is the larger of the damage and the hp left after the hit: hp 3
                // taking 5 gives 5, and hp 10 taking 2 gives 8.
                int lethal = -delta < hp ? hp : -delta;
                VFXManager.Instance.Spawn("ImpactPierce", transform.position, Vector3.one * 1.5f, 0f, 1f, 1f);
                LevelManager.Instance.DeltaHp(-lethal);
                WindowManager.Instance.ReportDamage(lethal);
                GameplayHud.Instance.ShowDontShootText();
            }
            if (wasAoE)
            {
                TookAoEDamage(-delta, db);
            }
            else
            {
                TookDamage(-delta, db);
            }
            Blink();
        }
        // Example: hp 1 of 4 samples HurtSpeedCurve at 0.75.
        m_speedMult = HurtSpeedCurve.Evaluate(1f - (float)hp / maxHp);
        UpdateAnimationWalkSpeed();
        if (hp > 0)
        {
            UpdateWalkAnimationFromHp();
        }
        
        UpdateColor();
        // A jumper with JumpAfterHit gets its next jump scheduled 0.1 s after being hit.
        if (RandomJumpTimer.y > 0 && JumpAfterHit && m_state == State.Moving)
        {
            m_randomJumpCooldown = 0.1f;
        }
        OnDeltaHp?.Invoke();
    }

    /// <summary>
    /// Switches to the injured walk once the hurt multiplier is 0.75 or lower, and sends a trigger
    /// only when the key changes.
    /// </summary>
    protected virtual void UpdateWalkAnimationFromHp()
    {
        string key = m_speedMult <= 0.75f ? WalkingInjuredKey : WalkingKey;
        if (key != m_prevWalkingKey)
        {
            m_prevWalkingKey = key;
            SetAnimationTrigger(key);
        }
    }

    protected void UpdateAnimationWalkSpeed()
    {
        m_animator.speed = m_baseWalkSpeed * m_speedMult;
    }

    protected virtual void TookDamage(int damage, DamagedBy db) { }
    protected virtual void TookAoEDamage(int damage, DamagedBy db) { }

    public virtual void CancelCharge()
    {
    }

    public bool IsAlive()
    {
        return gameObject.activeSelf && hp > 0;
    }

    public bool IsDead()
    {
        return !IsAlive();
    }

    /// <summary>
    /// An Ice hit at zero hp leaves 1 hp, so ice alone cannot kill. Otherwise a frozen unit
    /// shatters into ice debris, a physical kill spawns debris of the unit's own type, and other
    /// damage types spawn none.
    /// </summary>
    protected virtual void DeathCheck(DamagedBy kb = DamagedBy.Unknown)
    {
        if (kb == DamagedBy.Ice)
        {
            hp = 1;
            AudioManager.PlayHitIce();
        }
        else
        {
            if (IsFrozen())
            {
                VFXManager.Instance.CreateDebrisExplosion("Debris_IceCube", transform.position, Vector2.zero, GameManager.Instance.Config.DebrisKillImpactCount, GameManager.Instance.Config.DebrisKillImpactScale);
                AudioManager.PlayShatterIce();
            }
            else if (KilledByPhysical(kb))
            {
                VFXManager.Instance.CreateDebrisExplosion(GetDebrisKeyFromType(spewDebrisType), transform.position, Vector2.zero, GameManager.Instance.Config.DebrisKillImpactCount, GameManager.Instance.Config.DebrisKillImpactScale);
            }
            Killed(kb);
        }
    }

    bool KilledByPhysical(DamagedBy kb)
    {
        return kb == DamagedBy.Pierce || kb == DamagedBy.Basic || kb == DamagedBy.Slice || kb == DamagedBy.Blunt || kb == DamagedBy.Boulder || kb == DamagedBy.Explosion || kb == DamagedBy.Falling;
    }

    /// <summary>
    /// The tint moves from DeathColor at 0 hp to white at full hp: 1 of 2 hp with the default grey
    /// of 0.75 gives 0.875. UpdateDying fades out from this same tint.
    /// </summary>
    void UpdateColor()
    {
        float amt = 1f;
        if (hp < maxHp)
        {
            amt = (float)hp / maxHp;
            m_damageColor = Color.Lerp(DeathColor, Color.white, amt);
            UpdateDamageParts(m_damageColor);
        }
        else
        {
            m_damageColor = Color.white;
            UpdateDamageParts(m_damageColor);
        }
    }

    void UpdateOtherPartsColor(Color color)
    {
        foreach (var sr in OtherParts)
        {
            sr.color = color;
        }
    }

    /// <summary>
    /// When a Dissolver is present it takes the tint instead, and DamageParts is left unchanged.
    /// </summary>
    void UpdateDamageParts(Color color)
    {
        if (m_dissolver != null)
        {
            m_dissolver.SetDamageColor(color);
            return;
        }
        foreach (var sr in DamageParts)
        {
            sr.color = color;
        }
    }

    void FullyDead()
    {
        if (m_state == State.Dead)
        {
            return;
        }
        m_state = State.Dead;
    }

    public void SetDamageVector(Vector3 dv)
    {
        damageVector = dv;
    }

    /// <summary>
    /// Does nothing when already Dying. It hides the death objects, turns off colliders, plays the
    /// death animation and sound, clears any freeze, runs the optional explosion, poison burst and
    /// splat, reports the kill and releases the slots.
    /// </summary>
    protected void Killed(DamagedBy kb = DamagedBy.Unknown)
    {
        if (m_state == State.Dying)
            return;
        killedBy = kb;
        foreach (var item in HideOnDeath)
        {
            item.SetActive(false);
        }
        DisableColliders();
        DoDeathAnimation();
        DoDeathSound();
        m_state = State.Dying;
        m_deathTimer = 0;
        m_freezeCooldown = 0;
        if (ExplodeOnDeath)
        {
            EffectsManager.Instance.AddExplosion(ExplodeOnDeathDamage, transform.position, ExplodeOnDeathForce, ExplodeOnDeathRadius, ExplodeOnDeathDuration, ExplodeOnDeathDuration * 0.5f, null, null, null);
        }
        if (SpecialEffectOnDeath == "PoisonExplosion")
        {
            DoPoisonExplosion();
        }
        if (ShouldDoSplat())
        {
            LevelManager.Instance.PlaceSplat(FeetPoint(), SplatScale, Mathf.Atan2(damageVector.y, damageVector.x) * Mathf.Rad2Deg, 10f, SplatVfxKey);
        }
        if (IsAlly)
        {
            BMObjectiveManager.Instance.ReportAllyKilled(PrefabKey);
            if (PrefabKey == "AllyWizard2")
            {
                BMObjectiveManager.Instance.ReportAllyVIPKill();
            }
        }
        OnKilled?.Invoke();
        ReportKill();
        BMObjectiveManager.Instance.ReportKilledBy(kb);
        ExitOccupiedSlots();
        DropStuffOnDeath();
    }

    /// <summary>
    /// Counted enemies add to the kill totals; uncounted allies are reported as ally kills instead.
    /// </summary>
    void ReportKill()
    {
        if (m_killReported)
        {
            return;
        }
        m_killReported = true;
        if (m_isCountedEnemy)
        {
            LevelManager.Instance.IncKillCount();
            BMObjectiveManager.Instance.ReportKill();
        }
        else if (IsAlly)
        {
            BMObjectiveManager.Instance.ReportAllyKill();
        }
        ReduceRemainingEnemies();
    }

    void ReduceRemainingEnemies()
    {
        if (m_reducedRemainingEnemies || !m_isCountedEnemy)
        {
            return;
        }
        m_reducedRemainingEnemies = true;
        LevelManager.Instance.ReduceRemainingEnemies();
    }

    /// <summary>
    /// Five globs spread across 80 degrees gives a 20-degree step between them; they are fired from
    /// the head if there is one.
    /// </summary>
    void DoPoisonExplosion()
    {
        int count = 5;
        float deg = 0;
        if (count > 1)
        {
            deg = 80f / (count - 1);
        }
        if (count > 1)
        {
            float speed = 4f;
            float spread = 90;
            Vector3 spawnCenter = Head != null ? Head.transform.position : transform.position;
            GameManager.Instance.MultiShot(spawnCenter, speed, spread, Projectile.ArrowType.PoisonGlob, count, deg, GameManager.Instance.LayerMask_AllyShot, GameManager.ShootSound.Splat, 0.5f);
        }
    }

    /// <summary>
    /// A splat needs a physical kill, a non-empty key and a ground hit above the feet.
    /// </summary>
    protected virtual bool ShouldDoSplat()
    {
        if (string.IsNullOrEmpty(SplatVfxKey) || !KilledByPhysical(killedBy))
        {
            return false;
        }
        Vector2 ft = FeetPoint();
        var rayHit = GroundPosAt(ft);
        if (rayHit.collider != null && rayHit.point.y > ft.y)
        {
            return true;
        }
        return false;
    }

    protected virtual Vector3 FeetPoint()
    {
        return GroundPoint.transform.position;
    }

    /// <summary>
    /// Priority runs dissolve, then a fall death, then an explosion or frozen death, then a random
    /// Killed1 to Killed6 trigger; the integer Range excludes its upper bound of 7.
    /// </summary>
    protected virtual void DoDeathAnimation()
    {
        m_animator.speed = 1f;

        if (m_dissolver != null && DissolveOnDeath)
        {
            m_dissolver.FadeOut(DEATH_FADE_DUR);
            m_deathFadeDur = DEATH_FADE_DUR + Dissolver.BLINK_DUR;
            SetAnimationTrigger("Exploded");
        }
        else if (killedBy == DamagedBy.Falling)
        {
            m_deathFadeDur = DEATH_FADE_DUR;
            SetAnimationTrigger("Killed2");
        }
        else if (ExplodeOnDeath || IsFrozen())
        {
            if (ExplodeOnDeath)
            {
                StopAirborne();
            }
            m_deathFadeDur = 0.1f;
            m_knockbackTimer = m_knockbackDur = 0;
            SetAnimationTrigger("Exploded");
        }
        else
        {
            m_deathFadeDur = DEATH_FADE_DUR;
            SetAnimationTrigger(string.Format("Killed{0}", UnityEngine.Random.Range(1, 7)));
        }
    }

    protected void DisableColliders()
    {
        foreach (var col in m_colliders)
        {
            col.enabled = false;
        }
        m_collidersEnabled = false;
    }

    protected void EnableColliders()
    {
        foreach (var col in m_colliders)
        {
            col.enabled = true;
        }
        m_collidersEnabled = true;
    }

    public bool IsCollidersEnabled()
    {
        return m_collidersEnabled;
    }

    /// <summary>
    /// A frozen target uses the config override in place of KnockbackModifier.
    /// </summary>
    public void ApplyKnockback(Vector3 force, float dur)
    {
        m_knockbackTimer = m_knockbackDur = dur;
        m_knockbackDir = force.normalized;
        m_knockbackMag = force.magnitude * (IsFrozen() ? GameManager.Instance.Config.FrozenKnockbackOverride : KnockbackModifier);
    }

    /// <summary>
    /// The curve is sampled from 1 down to 0 as the timer runs out, and the result is added each
    /// frame without scaling by deltaTime, so a higher frame rate pushes the unit further.
    /// </summary>
    protected virtual void UpdateKnockbackForce()
    {
        if (m_knockbackTimer > 0)
        {
            m_knockbackTimer -= Time.deltaTime;
            float amt = Mathf.Clamp01(m_knockbackTimer / m_knockbackDur);
            float curveAmt = GameManager.Instance.ImpactForceDropoffCurve.Evaluate(amt);
            float mag = curveAmt * m_knockbackMag;
            Vector3 pos = transform.position;
            pos += (m_knockbackDir * mag);
            transform.position = pos;
        }
    }

    /// <summary>
    /// The first AoE override with hp left shields the body and receives the hit instead.
    /// </summary>
    public HitModifier GetBodyHitModifier()
    {
        HitModifier aoeMod = GetActiveAoEOverride();
        if (aoeMod != null)
        {
            return aoeMod;
        }
        return BodyHitModifier;
    }

    public HitModifier GetActiveAoEOverride()
    {
        foreach (HitModifier hitMod in AoEDamageOverrides)
        {
            if (hitMod.hp > 0)
            {
                return hitMod;
            }
        }
        return null;
    }

    /// <summary>
    /// Durations add up across calls; freezing is ignored while Dying.
    /// </summary>
    public virtual void Freeze(float duration)
    {
        if (m_state == State.Dying)
            return;
        m_freezeCooldown += duration;
    }

    /// <summary>
    /// Heat only acts while more than 0.5 s of freeze is left, and it never takes the time below
    /// 0.5, so the overlay still fades out. Freeze 3 with heat 2 leaves 1; freeze 3 with heat 5
    /// leaves 0.5.
    /// </summary>
    public virtual void Heat(int heat)
    {
        if (IsFrozen() && m_freezeCooldown > 0.5f)
        {
            m_freezeCooldown -= heat;
            if (m_freezeCooldown < 0.5f)
            {
                m_freezeCooldown = 0.5f;
            }
        }
    }

    void StepBlastImmunity()
    {
        if (m_blastImmunity > 0)
        {
            m_blastImmunity -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Indicators sit 0.35 units below the ground point, under the unit's x, and are kept unrotated
    /// whatever the body's rotation.
    /// </summary>
    void StepAllyIndicator()
    {
        if (IsAlly && AllyIndicator != null)
        {
            AllyIndicator.transform.position = new Vector3(transform.position.x, m_curGroundPos.y - 0.35f, 0);
            AllyIndicator.transform.rotation = Quaternion.Euler(0, 0, 0);
            AllyIndicator.SetActive(IsAlive());
        }
    }

    void StepRepairIndicator()
    {
        if (RepairIndicator != null)
        {
            RepairIndicator.transform.position = new Vector3(transform.position.x, m_curGroundPos.y - 0.35f, 0);
            RepairIndicator.transform.rotation = Quaternion.Euler(0, 0, 0);
            RepairIndicator.SetActive(IsRepairing());
        }
    }

    protected void ActivateBlastImmunity()
    {
        m_blastImmunity = m_blastImmunityDur;
    }

    /// <summary>
    /// Units that have not entered the arena, are inside the blast immunity window or have full
    /// cover ignore blasts.
    /// </summary>
    public bool IsBlastImmune()
    {
        return !HasEnteredArena() || m_blastImmunity > 0 || HasFullCover();
    }

    void StepShockImmunity()
    {
        if (m_shockImmunity > 0)
        {
            m_shockImmunity -= Time.deltaTime;
        }
    }

    public void ActivateShockImmunity()
    {
        m_shockImmunity = m_shockImmunityDur;
    }

    public bool IsShockImmune()
    {
        return !HasEnteredArena() || !Conductive || m_shockImmunity > 0;
    }
    public void PurgeStuckProjectiles()
    {
        OnPurgeStuckThings?.Invoke();
    }

    public bool IsJumper()
    {
        return (RandomJumpTimer.y > 0);
    }

    /// <summary>
    /// A BodyHitModifier takes priority over the legacy deathSound value.
    /// </summary>
    protected void DoDeathSound()
    {
        if (BodyHitModifier != null)
        {
            BodyHitModifier.DoDeathSound();
            return;
        }

        if (deathSound == DeathSound.Humanoid)
        {
            AudioManager.PlayDeath();
        }
        else if (deathSound == DeathSound.IceShatter)
        {
            AudioManager.PlayShatterIce();
        }
        else if (deathSound == DeathSound.Splat)
        {
            AudioManager.PlaySplat();
        }
        else if (deathSound == DeathSound.FloatingSkull)
        {
            AudioManager.PlaySkullDeath();
        }
        else if (deathSound == DeathSound.IceGhost)
        {
            AudioManager.PlayIceGhost();
        }
        else if (deathSound == DeathSound.SpiderBig)
        {
            AudioManager.PlaySpiderDeathBig();
        }
        else if (deathSound == DeathSound.SpiderSmall)
        {
            AudioManager.PlaySpiderDeathSmall();
        }
        else if (deathSound == DeathSound.BreakWood)
        {
            AudioManager.BreakWood();
        }
        else if (deathSound == DeathSound.DamageWood)
        {
            AudioManager.DamageWood();
        }
        else if (deathSound == DeathSound.BreakMetal)
        {
            AudioManager.BreakMetal();
        }
        else if (deathSound == DeathSound.DamageMetal)
        {
            AudioManager.DamageMetal();
        }
        else
        {
            AudioManager.PlayDeath();
        }
    }

    /// <summary>
    /// The crit sound plays in addition to the regular hit sound.
    /// </summary>
    protected void DoHitSound(bool wasCriticalDamage)
    {
        if (wasCriticalDamage)
        {
            AudioManager.CritHit();
        }

        if (BodyHitModifier != null)
        {
            BodyHitModifier.DoHitSound();
            return;
        }

        if (deathSound == DeathSound.Humanoid)
        {
            AudioManager.PlayHitFlesh();
        }
        else if (deathSound == DeathSound.IceShatter)
        {
            AudioManager.PlayHitIce();
        }
        else if (deathSound == DeathSound.Splat)
        {
            AudioManager.PlayHitFlesh();
        }
        else
        {
            AudioManager.PlayHitFlesh();
        }
    }

    public bool HasFullCover()
    {
        return m_coverState == CoverState.FullCover;
    }

    public bool HasHalfCover()
    {
        return m_coverState == CoverState.HalfCover;
    }

    public bool HasNoCover()
    {
        return m_coverState == CoverState.NoCover;
    }

    /// <summary>
    /// Without a cover indicator there is never any cover. After a change, the state is held for
    /// 0.5 s before it is checked again. The head inside a cave gives full cover and the body
    /// inside gives half; a dead unit has none.
    /// </summary>
    protected virtual void StepCoverState()
    {
        if (CoverIndicator == null)
        {
            m_coverState = CoverState.NoCover;
            return;
        }
        if (m_coverChangeCooldown > 0)
        {
            m_coverChangeCooldown -= Time.deltaTime;
            return;
        }
        CoverState prevCoverState = m_coverState;
        m_coverState = CoverState.NoCover;

        if (IsAlive())
        {
            Collider2D col = Head != null ? Physics2D.OverlapPoint(Head.transform.position, GameManager.Instance.LayerMask_Cave) : null;
            if (col != null)
            {
                m_coverState = CoverState.FullCover;
            }
            else if (Physics2D.OverlapPoint(BodyGroup.transform.position, GameManager.Instance.LayerMask_Cave) != null)
            {
                m_coverState = CoverState.HalfCover;
            }
        }

        if (prevCoverState != m_coverState)
        {
            m_coverChangeCooldown = 0.5f;
        }
    }

    void UpdateCoverStateIndictorPos()
    {
        if (CoverIndicator != null)
        {
            CoverIndicator.gameObject.SetActive(m_coverState != CoverState.NoCover);
            CoverIndicator.sprite = SpriteManager.Instance.GetSprite(m_coverState == CoverState.FullCover ? "icon_full_cover" : "icon_half_cover");
            CoverIndicator.transform.position = new Vector3(transform.position.x, m_curGroundPos.y - 0.35f, 0);
            CoverIndicator.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }

    void UpdateBossIndictorPos()
    {
        if (m_isBoss && BossIndicator != null)
        {
            BossIndicator.gameObject.SetActive(hp > 0);
            BossIndicator.transform.position = new Vector3(transform.position.x, m_curGroundPos.y - 0.35f, 0);
            BossIndicator.transform.rotation = Quaternion.Euler(0, 0, 0);
        }
    }

    public GameObject Head;
    public SpriteRenderer CoverIndicator;
    public SpriteRenderer BossIndicator;
    private CoverState m_coverState;
    private float m_coverChangeCooldown;
    bool m_isBoss;
    /// <summary>
    /// Initialize hides the boss indicator and clears the flag, so this has to be called after
    /// Initialize to stick.
    /// </summary>
    public void SetIsBoss()
    {
        BossIndicator.gameObject.SetActive(true);
        m_isBoss = true;
    }

}
