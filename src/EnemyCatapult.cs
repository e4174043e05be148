/*
 * Runs the catapult enemy as a per-frame state machine. Public methods such as Push, Deploy,
 * CrankCatapult, PrimeCatapult, FireCatapult and RequestRepair only post a RequestedState.
 * MoveForward_Manual accepts that request if its guard passes, clears it, advances CurrentState on
 * timers, and then animates a fallen or recovering counterweight. The usual cycle is Deploying,
 * Deployed, Cranking, Cranked, Loading (started by LoadCatapult), Loaded, Priming, Primed, Aiming,
 * Aimed, Firing, Fired, Cooldown, then Deployed or Stopped again. Progress flags such as
 * m_cranked, m_loaded, m_primed and m_aimed are kept apart from CurrentState, and the query
 * methods read them. Part kills, damage types and repairs interrupt or roll back this cycle.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class EnemyCatapult : Enemy
{
    public enum CatapultState
    {
        None,
        Stopped,
        Moving,
        Deploying,
        Deployed,
        Cranking,
        Cranked,
        Loading,
        Loaded,
        Priming,
        Primed,
        Aiming,
        Aimed,
        Firing,
        Fired,
        Cooldown,
        Repairing,
        Repaired,
        Disabled,
    };

    /// <summary>
    /// Bomb carrier whose alive and unfrozen state gates cranking, priming, aiming, firing and
    /// manual movement through IsOperatorActive; PreDestroyCleanup unlinks it.
    /// </summary>
    public EnemyBombCarrier Operator;
    [SerializeField] public GameObject[] Wheels;
    [SerializeField] public GameObject[] AlwaysPointUp;
    [SerializeField] public GameObject AmmoSpot;
    [SerializeField] public Animator ArmAnimator;
    [SerializeField] public Animator AmmoAnimator;
    [SerializeField] public SortingGroup FgSortingGroup;
    [SerializeField] public SortingGroup BgSortingGroup;
    [SerializeField] public SortingGroup WheelSortingGroup;
    [SerializeField] public HitModifier WheelFront;
    [SerializeField] public HitModifier WheelBack;
    [SerializeField] public HitModifier CounterWeight;
    [SerializeField] public GameObject CrankSpot;
    [SerializeField] public GameObject OneWheelDeadGroundPoint;
    [SerializeField] public GameObject TwoWheelsDeadGroundPoint;
    /// <summary>
    /// Init sets m_stopPos to 9 minus this value, so the default of 1 makes the catapult count as
    /// in range once its x is at or below 8.
    /// </summary>
    [SerializeField] public float TravelBeforeDeploy = 1f;
    [SerializeField] public float ShootPowerScale = .2f;
    [SerializeField] public float ShootGravityScale = .2f;
    /// <summary>
    /// Shoot picks a launch power uniformly between x and y.
    /// </summary>
    [SerializeField] public Vector2 ShootPowerRange = new Vector2(8f, 11f);
    /// <summary>
    /// Shoot adds a random extra angle between x and y degrees, mirrored when facing left.
    /// </summary>
    [SerializeField] public Vector2 ShootAngleVariance = new Vector2(0f, 15f);
    [SerializeField] public float ShootWildOffset = 25f;
    /// <summary>
    /// Base launch angle in degrees when Forward is positive; when facing the other way Shoot uses
    /// 180 minus this value.
    /// </summary>
    [SerializeField] public float ShootAngleOffset = 65f;
    [SerializeField] public float WheelSpeed = 1f;
    /// <summary>
    /// Length in seconds of one load-prime-shoot loop in MoveForward_AutoPilot.
    /// </summary>
    [SerializeField] public float ShootCycleTime = 10f;
    [SerializeField] public float CrankTime = 10f;
    /// <summary>
    /// Seconds after the first completed crank before ReadyToLoad can return true; it counts down
    /// in MoveForward_Manual only while m_cranked is set.
    /// </summary>
    [SerializeField] public float LoadDelay = 2f;
    [SerializeField] public float LoadTime = 5f;
    [SerializeField] public float PrimeTime = 2f;
    [SerializeField] public float AimTime = 2f;
    [SerializeField] public float FireTime = .5f;
    [SerializeField] public float ShotCooldown = 3f;
    /// <summary>
    /// Number of non-wild shots from one spot before m_stopPos is pulled back by MovementAfterShots
    /// and the catapult stops.
    /// </summary>
    [SerializeField] public int ShotsBeforeMoving = 1;
    [SerializeField] public float MovementAfterShots = 1f;
    /// <summary>
    /// Set by Shoot and cleared when a new firing starts, so the autopilot fires at most once per
    /// cycle.
    /// </summary>
    private bool m_shot = false;
    /// <summary>
    /// Counts down toward zero as shots land; refilled from ShotsBeforeMoving.
    /// </summary>
    private int m_shotsPerSpot = 0;
    /// <summary>
    /// x position at or below which the catapult counts as in range. First deployment and the count
    /// of shots per spot move it.
    /// </summary>
    private float m_stopPos = 0f;
    /// <summary>
    /// Drives the arm only in MoveForward_AutoPilot.
    /// </summary>
    [SerializeField] public AnimationCurve TestLoadCurve;
    [SerializeField] public AnimationCurve CrankCurve;
    [SerializeField] public AnimationCurve LoadCurve;
    [SerializeField] public AnimationCurve FireCurve;
    /// <summary>
    /// Single request slot read and cleared once per manual update, so a later request in the same
    /// frame replaces an earlier one.
    /// </summary>
    [SerializeField] public CatapultState RequestedState = CatapultState.Stopped;
    [SerializeField] public CatapultState CurrentState = CatapultState.Stopped;
    /// <summary>
    /// Last value sent to the arm animator. The counterweight drop and its recovery integrate from
    /// it.
    /// </summary>
    private float m_lastCrankPercent = 0f;
    private float m_lastLoadPercent = 0f;
    private bool m_counterWeightDead = false;
    /// <summary>
    /// Seconds after a counterweight repair during which CanStartCranking is false while the arm
    /// eases back to zero.
    /// </summary>
    private float m_counterWeightJustRepairedCooldown = 0f;
    private float m_counterWeightDropVel;
    /// <summary>
    /// Acceleration, in animator percent per second squared, of the falling or recovering arm.
    /// </summary>
    private const float m_counterWeightDropAcc = 2f;
    private bool m_backWheelDead = false;
    private bool m_frontWheelDead = false;
    private float m_crankTime = 0f;
    private float m_loadDelay = 0f;
    private float m_loadTime = 0f;
    private float m_primeTime = 0f;
    private float m_aimTime = 0f;
    private float m_fireTime = 0f;
    private float m_shotCooldown = 0f;
    private float m_percTester = 0f;
    private bool m_cranked = false;
    private bool m_loaded = false;
    private bool m_primed = false;
    private bool m_aimed = false;
    private bool m_shootWild = false;
    private bool m_ammoHandedOff = false;
    private Boulder m_ammo = null;
    private FuseBomb m_fuseBomb = null;
    private bool m_deployed = false;
    private float m_requestedSpeed = 0f;
    /// <summary>
    /// False while held ammo eases toward AmmoSpot; once the ammo is primed it snaps there every
    /// late update.
    /// </summary>
    private bool m_ammoPosLockedIn = false;

    /// <summary>
    /// Shared by cranking, the firing swing and the counterweight animation, which all drive the
    /// same "percent" parameter.
    /// </summary>
    public void SetCrankPercent(float perc)
    {
        m_lastCrankPercent = perc;
        ArmAnimator.SetFloat("percent", perc);
    }

    public void SetLoadPercent(float perc)
    {
        m_lastLoadPercent = perc;
        AmmoAnimator.SetFloat("percent", perc);
    }

    /// <summary>
    /// Wheels draw on top, with the front and back groups one and two orders below. For example, a
    /// next depth of 50 gives 50, 49 and 48.
    /// </summary>
    protected override void UpdateSpriteDepth()
    {
        int nextDepth = Enemy.GetNextDepth();
        WheelSortingGroup.sortingOrder = nextDepth;
        FgSortingGroup.sortingOrder = nextDepth - 1;
        BgSortingGroup.sortingOrder = nextDepth - 2;
    }

    /// <summary>
    /// Resets every stage flag and timer so a reused catapult starts stopped and unloaded. Each
    /// handler is removed before it is added, so repeated Init calls leave one subscription per
    /// event.
    /// </summary>
    protected override void Init()
    {
        RequestedState = CatapultState.Stopped;
        CurrentState = CatapultState.Stopped;
        m_deployed = false;
        m_backWheelDead = false;
        m_frontWheelDead = false;
        m_counterWeightDead = false;
        m_counterWeightJustRepairedCooldown = 0f;
        // Inherited tilt offset; each dead wheel shifts it by 12 degrees.
        m_targetAngleOffset = 0f;
        OnKilled -= CatapultKilled;
        OnKilled += CatapultKilled;

        WheelBack.OnKilled -= OnBackWheelDead;
        WheelBack.OnKilled += OnBackWheelDead;
        WheelFront.OnKilled -= OnFrontWheelDead;
        WheelFront.OnKilled += OnFrontWheelDead;
        CounterWeight.OnKilled -= OnCounterWeightDead;
        CounterWeight.OnKilled += OnCounterWeightDead;

        m_ammoHandedOff = false;
        m_ammoPosLockedIn = false;
        m_loaded = false;
        m_primed = false;
        m_aimed = false;
        m_shot = false;
        m_cranked = false;
        m_loadDelay = 0f;
        m_ammo = null;
        m_fuseBomb = null;
        m_percTester = 0f;
        m_crankTime = 0f;
        m_loadTime = 0f;
        m_primeTime = 0f;
        m_fireTime = 0f;
        m_shotCooldown = 0f;
        m_shotsPerSpot = ShotsBeforeMoving;
        m_stopPos = 9f - TravelBeforeDeploy;
        base.Init();
    }

    /// <summary>
    /// Chooses the ground reference by how many wheels are gone, so a catapult on broken wheels
    /// sits lower.
    /// </summary>
    protected override Vector3 FeetPoint()
    {
        Vector3 ground;
        if (m_backWheelDead && m_frontWheelDead)
        {
            ground = TwoWheelsDeadGroundPoint.transform.position;
        }
        else if (m_backWheelDead || m_frontWheelDead)
        {
            ground = OneWheelDeadGroundPoint.transform.position;
        }
        else
        {
            ground = GroundPoint.transform.position;
        }

        return ground;
    }

    /// <summary>
    /// Repeated kill events are ignored. Any held ammo is thrown off, the crank is lost and the
    /// catapult becomes Disabled. Zeroing the drop velocity makes the arm fall from rest in the
    /// counterweight animation.
    /// </summary>
    private void OnCounterWeightDead()
    {
        if (m_counterWeightDead)
        {
            return;
        }
        FlingAmmo();
        m_cranked = false;
        m_crankTime = 0f;
        m_counterWeightDropVel = 0f;
        m_counterWeightDead = true;
        SetStateDisabled();
        ResetRepairTime();
    }

    /// <summary>
    /// OnHostInit restores the part. The 3-second cooldown blocks cranking while the arm swings
    /// back to zero from where it fell.
    /// </summary>
    private void RepairCounterWeight()
    {
        if (!m_counterWeightDead)
        {
            return;
        }
        CounterWeight.OnHostInit();
        m_counterWeightDead = false;
        m_counterWeightDropVel = 0f;
        m_counterWeightJustRepairedCooldown = 3f;
    }

    /// <summary>
    /// Marks the catapult as planted and tilts it 12 degrees one way. The front wheel tilts it the
    /// other way, so with both wheels dead the offsets cancel out.
    /// </summary>
    private void OnBackWheelDead()
    {
        if (m_backWheelDead)
        {
            return;
        }
        m_backWheelDead = true;
        m_deployed = true;
        m_targetAngleOffset -= 12f;
        ResetRepairTime();
    }

    /// <summary>
    /// Undoes exactly the tilt added when the back wheel died.
    /// </summary>
    private void RepairBackWheel()
    {
        if (!m_backWheelDead)
        {
            return;
        }
        WheelBack.OnHostInit();
        m_backWheelDead = false;
        m_targetAngleOffset += 12f;
    }

    private void OnFrontWheelDead()
    {
        if (m_frontWheelDead)
        {
            return;
        }
        m_frontWheelDead = true;
        m_deployed = true;
        m_targetAngleOffset += 12f;
        ResetRepairTime();
    }

    /// <summary>
    /// Undoes exactly the tilt added when the front wheel died.
    /// </summary>
    private void RepairFrontWheel()
    {
        if (!m_frontWheelDead)
        {
            return;
        }
        WheelFront.OnHostInit();
        m_frontWheelDead = false;
        m_targetAngleOffset -= 12f;
    }

    /// <summary>
    /// Returns false while any part needs repair, and false once in range if the catapult is
    /// already deployed or may deploy now. Otherwise it still needs to be pushed forward.
    /// </summary>
    public bool ShouldBePushed()
    {
        if (NeedsRepair())
        {
            return false;
        }
        if (InRangeOfTarget() && (m_deployed || CanDeploy()))
        {
            return false;
        }
        return true;
    }

    public bool InRangeOfTarget()
    {
        return this.transform.position.x <= m_stopPos;
    }

    public bool NeedsRepair()
    {
        return m_frontWheelDead || m_backWheelDead || m_counterWeightDead;
    }

    /// <summary>
    /// Routes the base movement hook into the manual state machine. The autopilot path is not used
    /// here.
    /// </summary>
    protected override Vector3 MoveForward(Vector3 position)
    {
        return MoveForward_Manual(position);
    }

    public bool Deployed()
    {
        return m_deployed;
    }

    /// <summary>
    /// Also needs a free ground slot, so two catapults cannot deploy on the same slot.
    /// </summary>
    public bool CanDeploy()
    {
        return !m_deployed && this.transform.position.x <= m_stopPos && CanClaimGroundSlot();
    }

    public void Deploy()
    {
        RequestedState = CatapultState.Deploying;
    }


    /// <summary>
    /// The speed is stored and applied each frame by MoveForwardByRequestedSpeed while the state is
    /// Moving.
    /// </summary>
    public void Push(float speed)
    {
        m_requestedSpeed = speed;
        RequestedState = CatapultState.Moving;
    }

    public void Stop()
    {
        RequestedState = CatapultState.Stopped;
    }

    public void PrimeCatapult()
    {
        RequestedState = CatapultState.Priming;
    }

    public void FireCatapult()
    {
        RequestedState = CatapultState.Firing;
    }

    /// <summary>
    /// The stage queries combine their flag with ArmWorks, so a dead catapult or a broken
    /// counterweight reports not ready even when flags remain set.
    /// </summary>
    public bool IsAimed()
    {
        return m_aimed && ArmWorks();
    }

    public bool IsLoading()
    {
        return CurrentState == CatapultState.Loading;
    }

    public bool IsPrimed()
    {
        return m_primed && ArmWorks();
    }

    public bool IsLoaded()
    {
        return m_loaded && ArmWorks();
    }

    public bool IsCranked()
    {
        return m_cranked && ArmWorks();
    }

    /// <summary>
    /// True only after the crank is complete and LoadDelay has run out, with nothing loaded or
    /// handed over yet.
    /// </summary>
    public bool ReadyToLoad()
    {
        return IsCranked() && m_loadDelay <= 0f && !m_loaded && !m_ammoHandedOff;
    }

    public bool CanLoad()
    {
        return ReadyToLoad() && !IsFrozen() && IsAlive();
    }

    /// <summary>
    /// Loading is about to begin or resume. Ammo has been handed over, but loading is not running
    /// or done, and the arm is not firing.
    /// </summary>
    public bool CanStartLoading()
    {
        return m_ammoHandedOff && CurrentState != CatapultState.Loading && !m_loaded &&
            CurrentState != CatapultState.Firing && CurrentState != CatapultState.Fired;
    }

    public bool IsFiring()
    {
        return CurrentState == CatapultState.Firing;
    }

    public bool ArmWorks()
    {
        return IsAlive() && !m_counterWeightDead;
    }

    /// <summary>
    /// Refuses while frozen or while already holding ammo. The ammo is drawn 10 orders behind the
    /// front group, looking for its FuseBomb, which may be null; later calls check for that.
    /// Loading then starts directly, without a request.
    /// </summary>
    public bool LoadCatapult(Boulder ammo)
    {
        if (IsFrozen())
        {
            return false;
        }
        if (m_ammo != null)
        {
            return false;
        }
        m_ammoHandedOff = true;
        m_ammoPosLockedIn = false;
        m_ammo = ammo;
        m_ammo.SetSortingDepthAndLayer(FgSortingGroup.sortingOrder - 10, FgSortingGroup.sortingLayerName);
        m_ammo.ActivateCarried();
        m_fuseBomb = m_ammo.GetComponent<FuseBomb>();
        SetStateLoading();
        return true;
    }

    public void CrankCatapult()
    {
        RequestedState = CatapultState.Cranking;
    }

    /// <summary>
    /// Waits for the post-repair cooldown, requires deployment, and refuses a second crank.
    /// </summary>
    public bool CanStartCranking()
    {
        return m_counterWeightJustRepairedCooldown <= 0f && m_deployed && !m_cranked && ArmWorks();
    }

    public bool NeedsLoading()
    {
        return m_deployed && m_cranked && !m_ammoHandedOff;
    }

    /// <summary>
    /// m_cranked is already cleared in Fired and Cooldown. Excluding those states, and Firing,
    /// stops a new crank being asked for before the shot cycle ends.
    /// </summary>
    public bool NeedsCranking()
    {
        return m_deployed && !m_cranked && CurrentState != CatapultState.Firing && CurrentState != CatapultState.Fired && CurrentState != CatapultState.Cooldown;
    }

    public bool CanStartMoving()
    {
        return WheelsWork();
    }

    /// <summary>
    /// m_state comes from the base class. Stopping is refused during Loading, Firing and Fired so
    /// those steps run to completion.
    /// </summary>
    public bool CanStop()
    {
        return m_state != State.Idle && CurrentState != CatapultState.Fired && CurrentState != CatapultState.Loading && CurrentState != CatapultState.Firing;
    }

    public bool WheelsWork()
    {
        return !m_backWheelDead && !m_frontWheelDead;
    }

    public bool IsCranking()
    {
        return CurrentState == CatapultState.Cranking;
    }

    public void RequestRepair()
    {
        RequestedState = CatapultState.Repairing;
    }

    /// <summary>
    /// On the first deployment the stop position is pinned just ahead of the current x, so small
    /// drift keeps InRangeOfTarget true. For example, deploying at 7.5 sets m_stopPos to 7.7.
    /// </summary>
    private void SetStateDeployed()
    {
        if (!m_deployed)
        {
            m_deployed = true;
            m_stopPos = transform.position.x + .2f;
        }
        CurrentState = CatapultState.Deployed;
    }

    private void SetStateCranking()
    {
        CurrentState = CatapultState.Cranking;
    }

    /// <summary>
    /// Re-entering would reset m_fireTime and restart the swing, so repeated fire requests are
    /// ignored.
    /// </summary>
    private void SetStateFiring()
    {
        if (CurrentState == CatapultState.Firing)
        {
            return;
        }
        m_shot = false;
        m_fireTime = 0f;
        CurrentState = CatapultState.Firing;
    }

    /// <summary>
    /// Fresh ammo invalidates any earlier prime or aim, so those flags and timers restart along
    /// with the load timer.
    /// </summary>
    private void SetStateLoading()
    {
        m_aimed = false;
        m_primed = false;
        m_primeTime = 0f;
        m_loaded = false;
        m_loadTime = 0f;
        CurrentState = CatapultState.Loading;
    }

    private void SetStatePriming()
    {
        CurrentState = CatapultState.Priming;
    }


    private void SetStateRepairing()
    {
        CurrentState = CatapultState.Repairing;
    }

    private void SetStateRepaired()
    {
        CurrentState = CatapultState.Repaired;
    }

    /// <summary>
    /// Entering Primed lights the ammo through PrimeAmmo, which does nothing if the ammo is already
    /// primed.
    /// </summary>
    private void SetStatePrimed()
    {
        CurrentState = CatapultState.Primed;
        PrimeAmmo();
    }

    private void SetStateAiming()
    {
        m_shootWild = false;
        m_aimTime = 0f;
        CurrentState = CatapultState.Aiming;
    }

    private void SetStateAimed()
    {
        m_aimed = true;
        CurrentState = CatapultState.Aimed;
    }

    private void SetStateMoving()
    {
        CurrentState = CatapultState.Moving;
    }

    private void SetStateStop()
    {
        CurrentState = CatapultState.Stopped;
    }

    /// <summary>
    /// The load delay starts only on the first crank. Damage that sends an already cranked catapult
    /// back here does not restart it.
    /// </summary>
    private void SetStateCranked()
    {
        if (!m_cranked)
        {
            m_cranked = true;
            m_loadDelay = LoadDelay;
        }
        CurrentState = CatapultState.Cranked;
    }

    private void SetStateLoaded()
    {
        m_loaded = true;
        CurrentState = CatapultState.Loaded;
    }

    /// <summary>
    /// Clears every progress flag so the next shot needs a full crank, load, prime and aim. Shoot
    /// also clears the ammo handoff.
    /// </summary>
    private void SetStateFired()
    {
        m_cranked = false;
        m_primed = false;
        m_loaded = false;
        m_aimed = false;
        m_crankTime = 0f;
        CurrentState = CatapultState.Fired;
    }

    private void SetStateCooldown()
    {
        m_shotCooldown = ShotCooldown;
        CurrentState = CatapultState.Cooldown;
    }

    private void SetStateDisabled()
    {
        CurrentState = CatapultState.Disabled;
    }


    /// <summary>
    /// If no ground slot can be claimed, CurrentState is unchanged. Because the request is cleared
    /// each frame, the caller must ask again.
    /// </summary>
    private void SetStateDeploy()
    {
        if (ClaimGroundSlot())
        {
            CurrentState = CatapultState.Deploying;
        }
    }

    /// <summary>
    /// Three phases each frame: accept at most one request from the guarded chain, advance the
    /// current state by its timer, then animate the counterweight if it is dead or just repaired. A
    /// repair request is checked outside the chain, but RequestedState holds one value, so only one
    /// of the two can match.
    /// </summary>
    private Vector3 MoveForward_Manual(Vector3 position)
    {
        Vector3 pos = position;

        if (RequestedState == CatapultState.Repairing && NeedsRepair())
        {
            SetStateRepairing();
        }

        if (RequestedState == CatapultState.Stopped && CanStop())
        {
            SetStateStop();
        }
        else if (RequestedState == CatapultState.Deploying && CanDeploy())
        {
            SetStateDeploy();
        }
        else if (RequestedState == CatapultState.Moving && CanStartMoving())
        {
            SetStateMoving();
        }
        else if (RequestedState == CatapultState.Cranking && CanStartCranking())
        {
            SetStateCranking();
        }
        else if (RequestedState == CatapultState.Priming && IsLoaded() && !IsPrimed())
        {
            SetStatePriming();
        }
        else if (RequestedState == CatapultState.Firing && IsAimed())
        {
            SetStateFiring();
        }

        // A request whose guard failed is dropped rather than queued.
        RequestedState = CatapultState.None;

        // The load delay counts down in any state while cranked.
        if (m_cranked && m_loadDelay > 0f)
        {
            m_loadDelay -= Time.deltaTime;
        }

        // Disabled ends by itself only when no part needs repair; a repair request can also move
        // the catapult to Repairing first.
        if (CurrentState == CatapultState.Disabled)
        {
            if (!NeedsRepair())
            {
                SetStateStop();
            }
        }
        else if (CurrentState == CatapultState.Stopped)
        {
            TransitionHelper();
        }
        else if (CurrentState == CatapultState.Deployed)
        {
            // do nothing
        }
        else if (CurrentState == CatapultState.Moving)
        {
            // The catapult moves only while the operator is active and both wheels work. Moving
            // un-deploys it, so it must deploy again. Wheels spin by deltaTime times WheelSpeed
            // times speed, in degrees.
            if (IsOperatorActive() && WheelsWork())
            {
                ExitOccupiedSlots();
                pos = MoveForwardByRequestedSpeed(pos);
                m_deployed = false;
                float spinAmount = Time.deltaTime * WheelSpeed * Velocity.magnitude;
                foreach (GameObject WheelGameObject in Wheels)
                {
                    float rot = WheelGameObject.transform.localRotation.eulerAngles.z;
                    rot += spinAmount;
                    WheelGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, rot);
                }
            }
        }
        else if (CurrentState == CatapultState.Deploying)
        {
            SetStateDeployed();
        }
        else if (CurrentState == CatapultState.Cranking)
        {
            // Crank time builds only while the operator is active, so a frozen operator pauses the
            // crank. For example, with CrankTime 10, after 4 seconds the progress is 0.4 and the
            // arm shows CrankCurve at 0.4.
            if (IsOperatorActive())
            {
                m_crankTime += Time.deltaTime;
                float crankperc = Mathf.Clamp01(m_crankTime / CrankTime);
                float p = CrankCurve.Evaluate(crankperc);
                SetCrankPercent(p);
                if (crankperc >= 1f)
                {
                    SetStateCranked();
                }
            }
        }
        else if (CurrentState == CatapultState.Cranked)
        {
            // nothin
        }
        else if (CurrentState == CatapultState.Loading)
        {
            // Loading is not gated on the operator and keeps its timer. With LoadTime 5 it
            // finishes after 5 seconds of this state.
            m_loadTime += Time.deltaTime;
            float loadPerc = Mathf.Clamp01(m_loadTime / LoadTime);
            float p = LoadCurve.Evaluate(loadPerc);
            SetLoadPercent(p);
            if (loadPerc >= 1f)
            {
                SetStateLoaded();
            }
        }
        else if (CurrentState == CatapultState.Loaded)
        {
            // nothing
        }
        else if (CurrentState == CatapultState.Priming)
        {
            if (IsOperatorActive())
            {
                m_primeTime += Time.deltaTime;
                float primeperc = Mathf.Clamp01(m_primeTime / PrimeTime);
                if (primeperc >= 1f)
                {
                    SetStatePrimed();
                }
            }
        }
        else if (CurrentState == CatapultState.Primed)
        {
            // Primed lasts a single frame before aiming starts.
            SetStateAiming();
        }
        else if (CurrentState == CatapultState.Aiming)
        {
            if (IsOperatorActive())
            {
                m_aimTime += Time.deltaTime;
                float aimperc = Mathf.Clamp01(m_aimTime / AimTime);
                if (aimperc >= 1f)
                {
                    SetStateAimed();
                }
            }
        }
        else if (CurrentState == CatapultState.Aimed)
        {
            // nothing
        }
        else if (CurrentState == CatapultState.Firing)
        {
            // The firing swing reuses the arm parameter with FireCurve, replacing the crank pose.
            if (IsOperatorActive())
            {
                m_fireTime += Time.deltaTime;
                float fireperc = Mathf.Clamp01(m_fireTime / FireTime);
                float p = FireCurve.Evaluate(fireperc);
                SetCrankPercent(p);
                if (fireperc >= 1f)
                {
                    SetStateFired();
                }
            }
        }
        else if (CurrentState == CatapultState.Fired)
        {
            // A wild shot does not count toward moving on from this spot.
            if (!m_shootWild)
            {
                m_shotsPerSpot--;
            }
            Shoot();
            SetStateCooldown();
        }
        else if (CurrentState == CatapultState.Cooldown)
        {
            // Once the cooldown ends, a spent spot pulls m_stopPos back by MovementAfterShots (for
            // example 8 to 7) and stops, so the catapult must be pushed again. Otherwise it
            // redeploys if it can claim a ground slot, or stops.
            m_shotCooldown -= Time.deltaTime;
            if (m_shotCooldown <= 0f)
            {
                if (m_shotsPerSpot <= 0)
                {
                    m_stopPos -= MovementAfterShots;
                    m_shotsPerSpot = ShotsBeforeMoving;
                    SetStateStop();
                }
                else if (ClaimGroundSlot())
                {
                    SetStateDeployed();
                }
                else
                {
                    SetStateStop();
                }
            }
        }
        else if (CurrentState == CatapultState.Repairing)
        {
            // The base Repair runs every frame. FinishedRepair fixes one part per completed repair
            // and restarts the timer while more parts remain.
            Repair();
            if (!NeedsRepair())
            {
                SetStateRepaired();
            }
        }
        else if (CurrentState == CatapultState.Repaired)
        {
            SetStateStop();
        }

        // The dead counterweight lets the arm fall with growing speed until about 0.99. Starting
        // from rest at 0, after half a second the velocity is about 1 and the percent has risen by
        // about 0.25.
        if (m_counterWeightDead)
        {
            if (m_lastCrankPercent < 0.99f)
            {
                m_counterWeightDropVel += m_counterWeightDropAcc * Time.deltaTime;
                m_lastCrankPercent += m_counterWeightDropVel * Time.deltaTime;
            }
            SetCrankPercent(m_lastCrankPercent);
        }
        else if (m_counterWeightJustRepairedCooldown > 0f)
        {
            m_counterWeightJustRepairedCooldown -= Time.deltaTime;
            if (m_lastCrankPercent > 0f)
            {
                m_counterWeightDropVel += m_counterWeightDropAcc * Time.deltaTime;
                m_lastCrankPercent -= m_counterWeightDropVel * Time.deltaTime;
                if (m_lastCrankPercent <= 0f)
                {
                    m_lastCrankPercent = 0f;
                }
            }
            SetCrankPercent(m_lastCrankPercent);
        }

        return pos;
    }

    /// <summary>
    /// Fixes one part per call in the order front wheel, back wheel, counterweight. With all three
    /// broken, three repair cycles are needed.
    /// </summary>
    override protected void FinishedRepair()
    {
        if (m_frontWheelDead)
        {
            RepairFrontWheel();
        }
        else if (m_backWheelDead)
        {
            RepairBackWheel();
        }
        else if (m_counterWeightDead)
        {
            RepairCounterWeight();
        }

        if (NeedsRepair())
        {
            ResetRepairTime();
        }
    }

    /// <summary>
    /// Resumes work that a stop interrupted. Ammo that is handed over but not fully loaded goes
    /// back to Loading without resetting its timer. Primed but unaimed ammo goes back to Aiming.
    /// </summary>
    private void TransitionHelper()
    {
        if (m_ammoHandedOff && m_lastLoadPercent < 1f && CurrentState != CatapultState.Loading)
        {
            CurrentState = CatapultState.Loading;
            return;
        }
        if (m_primed && !m_aimed)
        {
            CurrentState = CatapultState.Aiming;
            return;
        }
    }

    private bool IsOperatorActive()
    {
        return Operator != null && Operator.IsAlive() && !Operator.IsFrozen();
    }

    /// <summary>
    /// Moves along Forward scaled by the requested speed and the base speed multiplier. The sprite
    /// is mirrored with scale.x = -Forward, so Forward 1 gives a scale of -1.
    /// </summary>
    private Vector3 MoveForwardByRequestedSpeed(Vector3 pos)
    {
        pos.x += Time.deltaTime * m_requestedSpeed * m_speedMult * Forward;
        Vector3 scale = Vector3.one;
        scale.x = -Forward;
        this.transform.localScale = scale;
        return pos;
    }

    /// <summary>
    /// Self-driven variant with one looping timer. Past the cycle midpoint it spawns a fuse bomb,
    /// past 0.65 it lights the fuse, at 0.89 it shoots, and below 0.1 it rearms. For example, with
    /// ShootCycleTime 10 and 23 seconds elapsed, the cycle position is 0.3.
    /// </summary>
    private Vector3 MoveForward_AutoPilot(Vector3 position)
    {
        Vector3 pos = position;
        float counterPos = this.transform.position.x;
        if (m_counterWeightDead)
        {
            if (m_lastCrankPercent < .99f)
            {
                m_counterWeightDropVel += m_counterWeightDropAcc * Time.deltaTime;
                m_lastCrankPercent += m_counterWeightDropVel * Time.deltaTime;
                if (m_lastCrankPercent > .99f)
                {
                    m_lastCrankPercent = .99f;
                }
            }
            SetCrankPercent(m_lastCrankPercent);
        }
        else if (m_deployed && m_shotsPerSpot > 0 && ClaimGroundSlot())
        {
            m_percTester += Time.deltaTime;
            float perc = m_percTester % ShootCycleTime / ShootCycleTime;
            float p = TestLoadCurve.Evaluate(perc);
            if (perc > .5f && !m_loaded && !m_shot)
            {
                m_loaded = true;
                // The spawned fuse bomb is filled to full HP and switched off until PrimeAmmo
                // lights it.
                m_fuseBomb = GameManager.Instance.SpawnFuseBomb(GameManager.Instance.LAYER_BOULDER_TRIGGER, AmmoSpot.transform.position, .15f, Vector3.zero, 0f, Color.red, 20f, true, 0f, "FuseBomb", true);
                m_fuseBomb.SetHp(m_fuseBomb.StatHp);
                m_fuseBomb.TurnOff();
                m_ammo = m_fuseBomb.m_boulder;
                m_ammo.SetSortingDepthAndLayer(FgSortingGroup.sortingOrder - 10, FgSortingGroup.sortingLayerName);
            }
            if (m_fuseBomb != null && perc > .65f)
            {
                if (!m_fuseBomb.IsFuseOn())
                {
                    PrimeAmmo();
                }
            }
            // The shot needs live ammo. This path always pulls the stop position back by exactly 1
            // when the spot is spent.
            if (perc >= .89f && !m_shot && m_ammo != null && m_ammo.IsAlive())
            {
                m_shotsPerSpot--;
                if (m_shotsPerSpot <= 0)
                {
                    m_stopPos -= 1f;
                    m_shotsPerSpot = ShotsBeforeMoving;
                }
                Shoot();
            }
            else if (perc <= .1f && m_shot)
            {
                m_shot = false;
            }
            SetCrankPercent(p);
        }
        else if (WheelsWork())
        {
            ExitOccupiedSlots();
            pos = base.MoveForward(pos);
            m_deployed = false;
            // On passing the stop position it deploys there and pins m_stopPos to that x.
            if (counterPos <= m_stopPos)
            {
                m_deployed = true;
                m_stopPos = counterPos;
            }

            float spinAmount = Time.deltaTime * WheelSpeed * Velocity.magnitude;
            foreach (GameObject WheelGameObject in Wheels)
            {
                float rot = WheelGameObject.transform.localRotation.eulerAngles.z;
                rot += spinAmount;
                WheelGameObject.transform.localRotation = Quaternion.Euler(0f, 0f, rot);
            }
        }

        return pos;
    }

    /// <summary>
    /// Resets all progress, including the handoff, so even with no ammo the cycle restarts. For
    /// example, with Forward 1, offset 65 and variance 10 the angle is 75 degrees; facing left it
    /// is 180 - 65 - 10 = 105. A wild shot uses 0.65 of the power and adds ShootWildOffset.
    /// </summary>
    private void Shoot()
    {
        m_cranked = false;
        m_crankTime = 0f;
        m_loaded = false;
        m_primed = false;
        m_aimed = false;
        m_ammoHandedOff = false;
        m_ammoPosLockedIn = false;
        m_shot = true;
        if (m_ammo != null)
        {
            float dir = Forward;
            float power = Random.Range(ShootPowerRange.x, ShootPowerRange.y);
            float angleVar = dir > 0f ? Random.Range(ShootAngleVariance.x, ShootAngleVariance.y) : -(Random.Range(ShootAngleVariance.x, ShootAngleVariance.y));
            float angle = dir > 0f ? ShootAngleOffset : 180f - ShootAngleOffset;
            angle += angleVar;
            if (m_shootWild)
            {
                power *= .65f;
                angle += dir > 0f ? ShootWildOffset : -ShootWildOffset;
            }
            float radAngle = Mathf.Deg2Rad * angle;
            // Converts the angle and power into an x/y force. A wild shot then uses a fixed 0.45
            // scale and gravity 1 instead of the tuned scales.
            Vector3 force = new Vector3(Mathf.Cos(radAngle) * power, Mathf.Sin(radAngle) * power);
            m_ammo.SetHitDelay(1f);
            if (m_shootWild)
            {
                m_ammo.Fling(-200, force * .45f, 1f);
            }
            else
            {
                m_ammo.Fling(-200, force * ShootPowerScale, ShootGravityScale);
            }
            // After launch the ammo explodes on contact. Its claim is released, it moves to the
            // midground layer, and both references are dropped so LateUpateHelper no longer moves
            // it.
            m_ammo.ActivateExplodeOnContact();
            m_ammo.ReleaseClaim();
            m_ammo.SetSortingDepthAndLayer(Boulder.GetNextDepth(), "Midground_04");
            m_ammo = null;
            m_fuseBomb = null;
            AudioManager.PlayShoot();
        }
        m_shootWild = false;
    }

    /// <summary>
    /// Keeps the AlwaysPointUp objects at world identity rotation however the body tilts. Unprimed
    /// ammo eases 2.5% per frame toward AmmoSpot; primed ammo locks in and follows exactly. Ammo
    /// that died is forgotten.
    /// </summary>
    override protected void LateUpateHelper()
    {
        foreach (GameObject go in AlwaysPointUp)
        {
            go.transform.rotation = Quaternion.identity;
        }
        if (m_ammo != null)
        {
            if (!m_ammo.IsAlive())
            {
                m_ammo = null;
            }
            else
            {
                if (m_ammoPosLockedIn)
                {
                    m_ammo.transform.position = AmmoSpot.transform.position;
                    m_ammo.transform.rotation = AmmoSpot.transform.rotation;
                }
                else
                {
                    m_ammo.transform.position = Vector3.Lerp(m_ammo.transform.position, AmmoSpot.transform.position, .025f);
                    m_ammo.transform.rotation = Quaternion.Lerp(m_ammo.transform.rotation, AmmoSpot.transform.rotation, .025f);
                    if (m_primed)
                    {
                        m_ammoPosLockedIn = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// When the catapult dies, any held ammo is thrown off.
    /// </summary>
    private void CatapultKilled()
    {
        FlingAmmo();
    }

    /// <summary>
    /// Throws held ammo with a random spin and an upward pop and clears all ammo flags. m_cranked
    /// stays set, so a reload does not need a new crank.
    /// </summary>
    private void FlingAmmo()
    {
        if (m_ammo != null)
        {
            m_ammo.Fling(Random.Range(-500, 500), new Vector3(Random.Range(-2f, 2f), Random.Range(2f, 4f), 0f), 1f);
            m_ammo.ReleaseClaim();
            m_ammo = null;
            m_fuseBomb = null;
            m_loaded = false;
            m_primed = false;
            m_ammoHandedOff = false;
            m_ammoPosLockedIn = false;
        }
    }

    /// <summary>
    /// Damage hits only the loading, priming and aiming stages; other states ignore it here. Fire
    /// lights the ammo before it is thrown. Ice unprimes and freezes it. While primed, non-ice
    /// damage throws the ammo and then swings the empty arm. While aiming, ice rolls back to
    /// priming and any other damage fires a wild shot.
    /// </summary>
    override protected void TookDamage(int damage, DamagedBy db)
    {
        if (CurrentState == CatapultState.Loaded || CurrentState == CatapultState.Loading)
        {
            // drop load, go back to crank
            if (db == DamagedBy.Fire)
            {
                PrimeAmmo();
            }
            else if (db == DamagedBy.Ice)
            {
                UnprimeAmmo();
                FreezeAmmo();
            }
            FlingAmmo();
            SetStateCranked();
        }
        else if (CurrentState == CatapultState.Primed || CurrentState == CatapultState.Priming)
        {
            if (db == DamagedBy.Ice)
            {
                UnprimeAmmo();
                FreezeAmmo();
                FlingAmmo();
                SetStateCranked();
            }
            else
            {
                if (db == DamagedBy.Fire)
                {
                    PrimeAmmo();
                }
                FlingAmmo();
                SetStateFiring();
            }
        }
        else if (CurrentState == CatapultState.Aimed || CurrentState == CatapultState.Aiming)
        {
            if (db == DamagedBy.Ice)
            {
                UnprimeAmmo();
                m_primeTime = 0f;
                m_aimed = false;
                SetStatePriming();
            }
            else
            {
                m_shootWild = true;
                SetStateFiring();
            }
        }
    }

    /// <summary>
    /// Does nothing when already primed, so the fuse and the ammo Prime call happen at most once
    /// per load.
    /// </summary>
    private void PrimeAmmo()
    {
        if (m_primed)
        {
            return;
        }
        if (m_fuseBomb != null)
        {
            m_fuseBomb.TurnOn();
        }
        if (m_ammo != null)
        {
            m_ammo.Prime();
        }
        m_primed = true;
    }

    /// <summary>
    /// Turns the fuse off and clears the flag. The earlier call to the ammo's Prime is not reversed
    /// here.
    /// </summary>
    private void UnprimeAmmo()
    {
        if (!m_primed)
        {
            return;
        }
        if (m_fuseBomb != null)
        {
            m_fuseBomb.TurnOff();
        }
        m_primed = false;
    }

    /// <summary>
    /// Freezes the fuse bomb's boulder for PrimeTime seconds with 1 ice HP. Ammo without a FuseBomb
    /// is left alone.
    /// </summary>
    public void FreezeAmmo()
    {
        if (m_fuseBomb != null)
        {
            m_fuseBomb.m_boulder.Freeze(PrimeTime);
            m_fuseBomb.m_boulder.SetIceHp(1);
        }
    }

    /// <summary>
    /// Unlinks the operator in both directions so it stops targeting a catapult that is being
    /// destroyed.
    /// </summary>
    override protected void PreDestroyCleanup()
    {
        if (Operator != null)
        {
            Operator.TargetCatapult = null;
            Operator = null;
        }
    }

    override protected void UpdateWalkAnimationFromHp()
    {
        // doesn't do anything
    }
}
