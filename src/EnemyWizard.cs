/*
 * An enemy that walks until its x falls below a stopping threshold, the ground ahead is clear and
 * it can claim a ground slot. It then runs a fixed attack cycle: idle, charging, aiming, firing a
 * burst, recovery and cooldown, after which it checks its surroundings again. MoveForward is the
 * per-frame driver: each branch counts m_stateDuration down through TickDownState, and the
 * SetState methods set the next duration and animation trigger. m_chargePercent is shared with the
 * damage handling and LateUpateHelper. After ShotsBeforeMoving bursts the threshold is lowered, so
 * the wizard walks on before it deploys again.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyWizard : Enemy
{
    /// <summary>
    /// States of the attack cycle; only the branches of MoveForward move from one to the next.
    /// </summary>
    public enum WizardState
    {
        Idle,
        Walking,
        Charging,
        Aiming,
        Firing,
        FireRecovery,
        Cooldown,
    }

    public WizardState CurrentState;
    public string AmmoPrefab = "BoulderFireball";
    public float TravelBeforeDeploy = 1.0f;
    public float MovementAfterShots = 1.0f;
    /// <summary>
    /// Minimum (x) and maximum (y) launch speed, picked at random for each shot.
    /// </summary>
    public Vector2 ShootPowerRange = new Vector2(8, 11);
    /// <summary>
    /// Minimum and maximum degrees of random spread per shot, mirrored when Forward is negative so
    /// the arc gets steeper in either direction.
    /// </summary>
    public Vector2 ShootAngleVariance = new Vector2(0, 15);
    /// <summary>
    /// Extra degrees added on a misfire, which also cuts power to 45%.
    /// </summary>
    public float ShootWildOffset = 25f;
    /// <summary>
    /// Base launch angle in degrees from the +x axis when Forward is positive, and 180 minus it
    /// otherwise: 65 becomes 115.
    /// </summary>
    public float ShootAngleOffset = 65;
    public float ShootGravityScale = 1f;
    public float ShootVelocityScale = 1f;
    public float ShotCooldown = 3f;
    public float ChargeTime = 3f;
    public float AimTime = 2f;
    public int ShotsBeforeMoving = 1;
    public int BurstCount = 1;
    public float BurstDelay = 0.5f;
    /// <summary>
    /// Charge visual; shots spawn at its position, and it is shown only while m_chargePercent is
    /// above zero.
    /// </summary>
    public GameObject EnergyBall;
    List<RaycastHit2D> m_raycastHits = new List<RaycastHit2D>();
    /// <summary>
    /// Bursts left before the stop threshold moves; spent in SetStateFireRecovery and Misfire,
    /// refilled to ShotsBeforeMoving.
    /// </summary>
    int m_burstsLeft;
    int m_shotsLeft;
    /// <summary>
    /// The wizard may stop only while its x is below this value.
    /// </summary>
    float m_stopPos;
    /// <summary>
    /// Time before the next charge may start; TickDownCooldown lowers it only in the Cooldown
    /// state.
    /// </summary>
    float m_shotCooldown;
    bool m_shootWild;
    float m_stateDuration;
    /// <summary>
    /// Charge progress from 0 to 1, reset to zero whenever a charge ends or is cancelled.
    /// </summary>
    float m_chargePercent;

    protected override void Init()
    {
        base.Init();
        m_animator.Play("EnemyWalk");
        m_chargePercent = 0;
        m_burstsLeft = ShotsBeforeMoving;
        m_shotsLeft = 0;
        m_shotCooldown = 0f;
        // With TravelBeforeDeploy 1, the first stop can happen once x falls below 8.
        m_stopPos = 9f - TravelBeforeDeploy;
        SetStateWalking();
        m_animator.speed = WalkSpeed;
    }

    protected override void SetMovementAnimation()
    {
        SetAnimationTrigger(WalkingKey);
        m_animator.SetFloat("CycleOffset", UnityEngine.Random.value);
        // Walk speed varies by up to 5% either way, and the cycle offset is random, so each
        // instance's walk differs.
        m_baseWalkSpeed = WalkSpeed * Random.Range(0.95f, 1.05f);
        m_animator.speed = m_baseWalkSpeed;
    }

    protected override Vector3 MoveForward(Vector3 pos)
    {
        if (CurrentState == WizardState.Walking)
        {
            // Any claimed ground slot is given up while moving; CheckSurrounding claims one again
            // before stopping.
            ExitOccupiedSlots();
            pos = WalkForward(pos);
            // SetStateWalking sets a one-second duration, so surroundings are rechecked once per
            // second of walking.
            if (TickDownState())
            {
                CheckSurrounding();
            }
        }
        else if (CurrentState == WizardState.Charging)
        {
            bool finished = TickDownState();
            float perc;
            // Charge rises from 0 to 1 over ChargeTime: with ChargeTime 3 and 1 second left, perc
            // is about 0.67.
            m_chargePercent = perc = 1f - m_stateDuration / ChargeTime;
            m_animator.SetTrigger("Wizard_Charge_Up_Shot");
            m_animator.SetFloat("ChargePercent", perc);
            if (finished)
                SetStateAiming();
        }
        else if (CurrentState == WizardState.Aiming)
        {
            if (TickDownState())
                SetStateFiring();
        }
        else if (CurrentState == WizardState.Firing)
        {
            // SetStateFiring sets the duration to zero, so the first shot fires at once and later
            // shots wait BurstDelay. After the last shot, one more BurstDelay passes before
            // recovery: with BurstCount 1 that is one shot, then recovery 0.5 seconds later.
            if (TickDownState())
            {
                if (m_shotsLeft > 0)
                {
                    Shoot();
                    m_stateDuration = BurstDelay;
                    SetAnimationTrigger("Wizard_Shoot");
                    m_shotsLeft -= 1;
                }
                else
                {
                    SetStateFireRecovery();
                }
            }
        }
        else if (CurrentState == WizardState.FireRecovery)
        {
            if (TickDownState())
                SetStateCooldown();
        }
        else if (CurrentState == WizardState.Cooldown)
        {
            // Cooldown ends when m_shotCooldown runs out, not m_stateDuration.
            if (TickDownCooldown())
            {
                CheckSurrounding();
            }
        }
        else if (CurrentState == WizardState.Idle)
        {
            if (TickDownState())
            {
                // After one second of idling, the wizard charges unless a shot cooldown is still
                // pending.
                if (m_shotCooldown > 0)
                    SetStateCooldown(false);
                else
                    SetStateCharging();
            }
        }

        return pos;
    }

    /// <summary>
    /// Returns true once the duration reaches zero, clamping it there, and keeps returning true
    /// until a SetState method sets a new duration.
    /// </summary>
    bool TickDownState()
    {
        m_stateDuration -= Time.deltaTime;
        if (m_stateDuration <= 0f)
        {
            m_stateDuration = 0;
            return true;
        }
        return false;
    }

    bool TickDownCooldown()
    {
        m_shotCooldown -= Time.deltaTime;
        if (m_shotCooldown <= 0f)
        {
            m_shotCooldown = 0;
            return true;
        }
        return false;
    }

    void CheckSurrounding()
    {
        var p = transform.position;

        if (m_shotCooldown > 0f)
        {
            // A pending cooldown takes priority; false keeps its remaining time instead of
            // restarting it.
            SetStateCooldown(false);
        }
        else if (p.x < m_stopPos && SafeShootSpotClear() && ClaimGroundSlot())
        {
            // The threshold moves just past the current x, so this test still passes on later
            // checks while the wizard stands still.
            m_stopPos = p.x + 0.2f;
            SetStateIdle();
        }
        else
        {
            SetStateWalking();
        }
    }

    bool SafeShootSpotClear()
    {
        var p = Body.transform.position;
        // The ray runs two units forward and 0.25 up, about 2.02 long, against ground and cave
        // layers; the spot is clear only when it hits nothing.
        var dist = new Vector3(Forward * 2f, 0.25f, 0f);
        m_raycastHits.Clear();
        ContactFilter2D filter = new ContactFilter2D();
        filter.SetLayerMask(GameManager.Instance.LayerMask_Ground_And_Cave);
        Physics2D.Raycast(p, dist, filter, m_raycastHits, dist.magnitude);
        return m_raycastHits.Count <= 0;
    }

    protected override void TookDamage(int damage, DamagedBy db)
    {
        ExitOccupiedSlots();
        // Damage past a third of the charge fires a weak wild shot; below that it only cancels the
        // charge.
        if (m_chargePercent > 0.33f)
            Misfire();
        else
            CancelCharge();
    }

    public override void CancelCharge()
    {
        // Does nothing for a dead wizard or when no charge is in progress.
        if (!IsAlive())
            return;
        if (m_chargePercent > 0f)
        {
            VFXManager.Instance.Spawn("ImpactDeflect", EnergyBall.transform.position, Vector3.one * 0.5f, -45f, 0.5f, 1);
            m_chargePercent = 0f;
            // Aiming goes through FireRecovery, which also spends a burst; every other state
            // restarts the full shot cooldown.
            if (CurrentState == WizardState.Charging)
                SetStateCooldown();
            else if (CurrentState == WizardState.Aiming)
                SetStateFireRecovery();
            else
                SetStateCooldown();
        }
    }

    void Misfire()
    {
        // The flag is set only around this one Shoot call, so only this shot is weakened.
        m_shootWild = true;
        Shoot();
        // Counts as a spent burst and drops any shots left in the current burst.
        m_burstsLeft -= 1;
        m_shotsLeft = 0;
        m_chargePercent = 0f;
        if (IsAlive())
            SetStateCooldown();
        m_shootWild = false;
    }

    Vector3 WalkForward(Vector3 pos)
    {
        // x moves by Speed times m_speedMult per second, with the sign of Forward setting the
        // direction.
        pos.x += Time.deltaTime * Speed * m_speedMult * Forward;
        var s = Vector3.one;
        // The x scale is the negative of Forward, so the sprite faces the way it walks.
        s.x = -Forward;
        transform.localScale = s;
        return pos;
    }

    void Shoot()
    {
        var pos = EnergyBall.transform.position;
        float dir = Forward;
        float power = UnityEngine.Random.Range(ShootPowerRange.x, ShootPowerRange.y);
        float angleVar = dir > 0f
            ? UnityEngine.Random.Range(ShootAngleVariance.x, ShootAngleVariance.y)
            : -UnityEngine.Random.Range(ShootAngleVariance.x, ShootAngleVariance.y);
        // With Forward -1, offset 65 and spread 10, the angle is 115 - 10 = 105 degrees.
        float angle = dir > 0.0 ? ShootAngleOffset : 180 - ShootAngleOffset;
        angle += angleVar;
        if (m_shootWild)
        {
            power *= 0.45f;
            // With the defaults, a wild shot at 65 degrees goes to 90, and power 10 drops to 4.5.
            angle += dir > 0.0 ? ShootWildOffset : -ShootWildOffset;
        }
        float radius = 0.2f;
        var boulder = GameManager.Instance.SpawnBoulder(
            GameManager.Instance.LAYER_ANTI_BUILDING_BOULDER, pos, radius, Vector3.zero, 0.0f, 0.0f,
            AmmoPrefab, false, 3f);
        boulder.SetHp(10);
        boulder.Prime();
        if (m_shootWild)
            boulder.SetTriggerLayer(GameManager.Instance.LAYER_BOULDER_TRIGGER);
        float radAngle = Mathf.Deg2Rad * angle;
        // Converts angle and power to a velocity: 90 degrees at power 4.5 gives (0, 4.5).
        Vector3 vel = new Vector3(Mathf.Cos(radAngle) * power, Mathf.Sin(radAngle) * power);
        boulder.SetHitDelay(0.25f);
        // Wild shots ignore ShootVelocityScale and ShootGravityScale.
        if (m_shootWild)
            boulder.Fling(-200f, vel, 1f);
        else
            boulder.Fling(-200f, vel * ShootVelocityScale, ShootGravityScale);
        boulder.ActivateExplodeOnContact();
        AudioManager.PlayShoot();
    }

    protected override void UpdateWalkAnimationFromHp()
    {
        // avoid base method changing the animation
    }

    void SetStateWalking()
    {
        float perc = hp / (float)maxHp;
        // The injured walk is used only when slowed and under half hp: hp 40 of 100 with
        // m_speedMult 0.8 qualifies.
        string key = m_speedMult < 1 && perc < 0.5f ? WalkingInjuredKey : WalkingKey;
        SetAnimationTrigger(key);
        CurrentState = WizardState.Walking;
        m_stateDuration = 1f;
    }

    void SetStateAiming()
    {
        SetAnimationTrigger("Wizard_Aim");
        m_stateDuration = AimTime;
        CurrentState = WizardState.Aiming;
    }

    void SetStateFiring()
    {
        m_stateDuration = 0f;
        m_shotsLeft = BurstCount;
        CurrentState = WizardState.Firing;
    }

    void SetStateCharging()
    {
        SetAnimationTrigger("Wizard_Charge_Up_Shot");
        m_stateDuration = ChargeTime;
        CurrentState = WizardState.Charging;
    }

    void SetStateFireRecovery()
    {
        // Each recovery spends a burst. When none are left, they are refilled and the threshold
        // drops: from x 5 with MovementAfterShots 1, the next stop needs x below 4.
        m_burstsLeft -= 1;
        if (m_burstsLeft <= 0)
        {
            m_burstsLeft = ShotsBeforeMoving;
            m_stopPos = transform.position.x - MovementAfterShots;
        }
        m_chargePercent = 0f;
        SetAnimationTrigger("Wizard_Shoot_Recovery");
        m_stateDuration = 0.6f;
        CurrentState = WizardState.FireRecovery;
    }

    /// <summary>
    /// With resetCooldown false, both the remaining cooldown and the state duration are left as
    /// they are.
    /// </summary>
    void SetStateCooldown(bool resetCooldown = true)
    {
        SetAnimationTrigger("Idle");
        if (resetCooldown)
        {
            m_stateDuration = 0f;
            m_shotCooldown = ShotCooldown;
        }
        CurrentState = WizardState.Cooldown;
    }

    void SetStateIdle()
    {
        SetAnimationTrigger("Idle");
        m_stateDuration = 1f;
        CurrentState = WizardState.Idle;
    }

    protected override void LateUpateHelper()
    {
        // The energy ball shows only while a charge is in progress.
        EnergyBall.gameObject.SetActive(m_chargePercent > 0f);
    }
}
