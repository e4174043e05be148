/*
 * An archer unit that runs a timed state machine. It walks until it is in range and has claimed a
 * ground slot, then halts, loads, aims and fires one arrow, and returns to Pending, which decides
 * again whether to walk or halt. UpdateMovementAi moves to the next state whenever m_stateTimer
 * drops below zero, and each state setter resets that timer and syncs the animators. When allies
 * load, they pick the nearest living non-ally enemy and turn to face it. Non-allies move their
 * stop point toward the player castle after a set number of shots.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyArcher : Enemy
{
    /// <summary>
    /// The declaration order matters because the state is cast to int for the animator's ShootState
    /// parameter, so Pending is 0 and Shoot is 5.
    /// </summary>
    public enum ShooterState {
        Pending,
        Walk,
        Halt,
        Load,
        Aim,
        Shoot,
    }

    public ShooterState m_shooterState;
    public float MarchLenBeforeShooting = 1.0f;
    public GameObject LaunchPoint;
    public float LoadTime = 3.0f;
    public float AimTime = 5.0f;
    public float ShootTime = 0.1f;
    public Projectile.ArrowType ArrowType;
    public int ShotsBeforeMoving = 1;
    public Vector2 MoveAfterShootDist = new Vector2(0, 1);
    public Vector2 TargetMovePosOffset = new Vector2(0, 0);
    public Vector2 ShootPowerRange = new Vector2(8.0f, 11.0f);
    public Vector2 ShootAngleVariance = new Vector2(0, 15);

    // Shoot angle is determined based on direction
    // Right facing       (0 degrees +/- variance)
    // Left facing        (180 degrees +/- variance)
    public float ShootWildOffset = 40;
    public float ShootAngleOffset = 30;

    private int m_shotsLeft = 0;

    private float m_targetXPos;
    private const int AI_TICK_RATE = 15; // Number of frames per tick for AI 
    private bool m_targetInRange;
    private float m_faceDir = 1; // -1 = left, 1 right 
    private float m_distToTarget;

    private float m_stateTimer = 0;
    private float m_targetOffset = 0;

    public SpriteRenderer[] ArrowSprites;
    public Animator ArcherAnimationController;
    private bool m_shootWild = false;
    private bool m_prevWalking;
    private Enemy m_target;

    protected override void Init()
    {
        m_faceDir = Forward;
        m_target = null; 
        m_targetOffset = Random.Range(TargetMovePosOffset.x, TargetMovePosOffset.y);
        // Allies stop at MarchLenBeforeShooting and others at 9.5 minus it, so with 1.0 a non-ally
        // stops at x 8.5. Allies actually measure range against the castle instead, in
        // UpdateStateVars.
        m_targetXPos = IsAlly ? MarchLenBeforeShooting : (9.5f - MarchLenBeforeShooting);
        m_prevWalking = false;
        m_stateTimer = 0;
        m_shooterState = ShooterState.Pending;
        m_targetInRange = false;
        m_shotsLeft = ShotsBeforeMoving;
        UpdateAmmoSprite(Projectile.GetSpriteName(ArrowType, IsAlly));
        base.Init();
    }

    /// <summary>
    /// Movement only happens in Walk, so the archer holds its position while halting, loading,
    /// aiming and shooting.
    /// </summary>
    protected override Vector3 MoveForward(Vector3 position)
    {
        Vector3 newPosition = position;
        if (m_shooterState == ShooterState.Walk) {
            newPosition = base.MoveForward(newPosition); 
        }
        return newPosition;
    }

    protected override void UpdateMovementAi()
    {
        // Range is refreshed every 15th frame instead of every frame; Pending refreshes it
        // directly when it needs it.
        if (Time.frameCount % AI_TICK_RATE == 0) {
            UpdateStateVars();
        }

        m_stateTimer -= Time.deltaTime;
        // The check is strictly below zero, so Pending, whose timer is 0, moves on as soon as one
        // frame's deltaTime has been subtracted.
        if (m_stateTimer < 0) {
            if (LevelManager.Instance.IsLevelOver()) {
                SetStateHalt();
                return;
            }

            if (m_shooterState == ShooterState.Walk) {
                // Snap to target location
                if (m_targetInRange && ClaimGroundSlot()) {
                    SetStateHalt();
                } else {
                    SetStateWalk();
                }
            } else if (m_shooterState == ShooterState.Halt) {
                SetStateLoad();
            } else if (m_shooterState == ShooterState.Load) {
                SetStateAim();
            } else if (m_shooterState == ShooterState.Aim) {
                SetStateShoot();
            } else if (m_shooterState == ShooterState.Shoot) {
                SetStatePending();
            } else if (m_shooterState == ShooterState.Pending) {
                // This recomputes immediately, because a non-ally's stop x may have just moved
                // back after a shot.
                UpdateStateVars();
                if (m_targetInRange && ClaimGroundSlot()) {
                    SetStateHalt();
                } else {
                    SetStateWalk();
                }
            }
        }
    }

    protected override void TookDamage(int damage, Enemy.DamagedBy db)
    {
        // Damage only matters while aiming: it cuts the aim short and forces a wild shot at once.
        if (m_shooterState == ShooterState.Aim) {
            m_shootWild = true;
            SetStateShoot();
        }
    }

    private void SyncAnimationState()
    {
        // m_prevWalking makes the Walking and Idle triggers fire only when the archer enters or
        // leaves Walk, not on every state change.
        if (m_shooterState == ShooterState.Walk && !m_prevWalking) {
            m_prevWalking = true;
            m_animator.SetTrigger(WalkingKey);
        } else if (m_shooterState != ShooterState.Walk && m_prevWalking) {
            m_prevWalking = false;
            m_animator.SetTrigger("Idle");
        }

        ArcherAnimationController.SetInteger("ShootState", (int) m_shooterState);
    }

    private void SetStateLoad()
    {
        FindNewTarget();
        m_shooterState = ShooterState.Load;
        m_stateTimer = LoadTime;
        SyncAnimationState();
    }

    private void SetStateAim()
    {
        m_shooterState = ShooterState.Aim;
        m_stateTimer = AimTime;
        SyncAnimationState();
    }

    private void SetStateShoot()
    {
        m_shooterState = ShooterState.Shoot;
        m_stateTimer = ShootTime;

        m_shotsLeft -= 1;
        // For a non-ally with ShotsBeforeMoving 1, every shot refills the count and lowers the
        // stop x by Random.Range(0,1), for example from 8.5 to somewhere between 7.5 and 8.5.
        if (!IsAlly && m_shotsLeft <= 0) {
            m_shotsLeft = ShotsBeforeMoving;
            m_targetXPos -= Random.Range(MoveAfterShootDist.x, MoveAfterShootDist.y); // March closer to player castle
        } 

        Projectile arrow         = PrefabManager.Instance.GetArrowInstance().GetComponent<Projectile>();
        float shootPower         = Random.Range(ShootPowerRange.x, ShootPowerRange.y);
        // Facing right with offset 30 and variance (0,15) gives 30 to 45 degrees; facing left
        // gives 150 minus 0 to 15, so 135 to 150, the mirror image.
        float randOffset         = m_faceDir > 0 ? Random.Range(ShootAngleVariance.x, ShootAngleVariance.y) : -Random.Range(ShootAngleVariance.x, ShootAngleVariance.y);
        float shootDegreeOffset  = (m_faceDir > 0 ? ShootAngleOffset : 180 - ShootAngleOffset) + randOffset;

        if (m_shootWild) {
            BMObjectiveManager.Instance.ReportEnemyMisfire();
            // The extra 40 degrees point the shot steeper in the facing direction, for example 70
            // to 85 degrees when facing right.
            shootDegreeOffset += m_faceDir > 0 ? ShootWildOffset : -ShootWildOffset;
            // Compared with a normal shot, the wild shot swaps the layer masks, inverts the ally
            // argument and passes true for the next flag.
            arrow.Shoot(this.IsAlly ? GameManager.Instance.LayerMask_EnemyShot : GameManager.Instance.LayerMask_AllyShot, LaunchPoint.transform.position, shootPower, shootDegreeOffset, ArrowType, !IsAlly, true, false);
        } else {
            arrow.Shoot(this.IsAlly ? GameManager.Instance.LayerMask_AllyShot : GameManager.Instance.LayerMask_EnemyShot, LaunchPoint.transform.position, shootPower, shootDegreeOffset, ArrowType, IsAlly, false, false);
        }

        AudioManager.PlayShoot();
        SyncAnimationState();
        // The flag is cleared after firing so that only the shot forced by damage is wild.
        m_shootWild = false;
    }

    private void SetStateHalt()
    {
        // Pinning the stop x to the current x makes a non-ally's distance zero, so it counts as in
        // range on later checks.
        m_targetXPos = transform.position.x;
        m_shooterState = ShooterState.Halt;
        m_stateTimer = 0.5f;
        SyncAnimationState();
    }

    private void SetStateWalk()
    {
        // Held ground slots are released before moving, so a later halt has to claim a slot again.
        ExitOccupiedSlots();
        m_shooterState = ShooterState.Walk;
        m_stateTimer = 0.5f;
        SyncAnimationState();
    }

    private void SetStatePending()
    {
        m_shooterState = ShooterState.Pending;
        m_stateTimer = 0;
        SyncAnimationState();  
    }

    private void UpdateStateVars()
    { 
        if (IsAlly) {
            // An ally is in range once its x reaches the castle x plus its random offset.
            m_distToTarget = LevelManager.Instance.Castle.transform.position.x + (m_targetOffset) - transform.position.x;
        } else {
            // For example, at x 9.0 with a stop x of 8.5 the distance is 0.5, which is not in
            // range; at 8.5 or less it is.
            m_distToTarget = transform.position.x - m_targetXPos;
        }

        m_targetInRange = m_distToTarget <= 0;
    }

    private void UpdateAmmoSprite(string spriteName)
    {
        foreach (SpriteRenderer sr in ArrowSprites) {
            sr.sprite = SpriteManager.Instance.GetSprite(spriteName);
        }
    }

    protected override LayerMask GetGroundLayerMask()
    {
        return LayerMask_Rock_And_Ground_And_Cave; 
    }

    /////////   Ally specific

    protected override void PreDestroyCleanup()
    {
        m_target = null;
    }

    private void FindNewTarget()
    {
        if (IsAlly) {
            AllyFindNewTarget();
        }
    }

    private void AllyFindNewTarget()
    {
        List<Enemy> lEnemies = LevelManager.Instance.GetEnemies();
        float closestDist = float.MaxValue;
        // Enemies within 1.5 units are skipped. If none are left, m_target is null and FaceTarget
        // keeps the current facing.
        float minTargetDist = 1.5f;
        Enemy newTarget = null;
        for (int i = 0; i < lEnemies.Count; i++) {
            Enemy e = lEnemies[i];
            // Dead enemies and allies are never picked as targets.
            if (!e.IsAlive() || e.IsAlly) {
                continue;
            }
            float tempDist = Mathf.Abs(e.transform.position.x - transform.position.x);
            if (tempDist < closestDist && tempDist > minTargetDist) {
                closestDist = tempDist;
                newTarget = e;
            }
        }
        m_target = newTarget;
        FaceTarget();
    }

    private void FaceTarget()
    {
        if (m_target == null) {
            return;
        }
        m_faceDir = (m_target.transform.position.x < transform.position.x) ? -1 : 1;
        Vector3 scale = transform.localScale;
        // The x scale is set to the negative of the facing direction, so an archer facing right
        // has a negative x scale.
        scale.x = -m_faceDir;
        transform.localScale = scale;
    }

    protected override void UpdateWalkAnimationFromHp() {}
}
