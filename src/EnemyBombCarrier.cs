/*
 * Drives an enemy that fetches boulders or fuse bombs, then either loads and works a catapult,
 * carries a bomb toward TargetSpot and lights it, or, in the test mode, drops or throws what it
 * picks up. MoveForward, an override of Enemy, ticks the interruption cooldown and hands off to
 * one state machine per CarrierAi value; each machine counts down the state timer, branches on
 * CState (and on COState for the catapult loader) and returns the moved position. The machines
 * share the TargetAmmo, CarriedAmmo and m_bomb references, the distances cached by
 * UpdateTargetInfo, and the SetState helpers that set animation and duration together.
 * LateUpateHelper keeps carried ammo on CarryObject, and the damage overrides can light, put out
 * or knock loose the load.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyBombCarrier : Enemy
{
    /// <summary>
    /// Selects which MoveForward_ method runs; RockThrower has no branch in MoveForward, so a
    /// carrier set to it gets its position back unchanged.
    /// </summary>
    public enum BombCarrierAi
    {
        TestAi,
        SuicideBomber,
        SmartBomber,
        CatapultLoader,
        RockThrower,
    }

    /// <summary>
    /// Carrier phase read by every per-mode state machine; any value a machine has no branch for
    /// falls into that machine's DEFAULT branch, which resets to the idle state matching whether
    /// ammo is held.
    /// </summary>
    public enum CarrierState
    {
        WalkingWithoutAmmo,
        PickingUpAmmo,
        WalkingWithAmmo,
        LoadingCatapult,
        ActivateDevice,
        RepairDevice,
        LightFuse,
        LightFuseGround,
        Dazed,
        IdleWithAmmo,
        IdleWithoutAmmo,
		ThrowAmmo,
    }

    /// <summary>
    /// Operator phase used only by the catapult loader; it mostly selects the animation, and
    /// FiringCatapult is the only value read back in decisions.
    /// </summary>
    public enum CatapultOperatorState
    {
        Idle,
        WalkingToCatapult,
        WalkingToSpot,
        PushingCatapult,
        DeployingCatapult,
        CrankingCatapult,
        LoadingCatapult,
        PrimingCatapult,
        AimingCatapult,
        FiringCatapult,
        FiredCatapult,
        RepairingCatapult,
    }

    /// <summary>
    /// Hand transform that carried ammo is pinned to in LateUpateHelper; also the origin for ammo
    /// searches and for the spawn point in SpawnFreeBomb.
    /// </summary>
    public GameObject       CarryObject;

    public BombCarrierAi    CarrierAi;
    Boulder                 m_lastTarget;
    /// <summary>
    /// Ammo this carrier is heading for, holding or standing beside; DropAmmo keeps it set so a
    /// machine can come back to it or light it.
    /// </summary>
    public Boulder          TargetAmmo;
    /// <summary>
    /// Non-null only between PickupAmmo and DropAmmo or ThrowAmmo; the suicide and test modes skip
    /// their periodic searches while it is set.
    /// </summary>
    public Boulder          CarriedAmmo;
    /// <summary>
    /// World x the bombers head for; also the fallback walk target in UpdateTargetInfo when there
    /// is neither ammo to fetch nor a catapult.
    /// </summary>
    public float            TargetSpot;
    /// <summary>
    /// Catapult whose Operator is this carrier; claimed in FindAndClaimCatapult and released when
    /// it dies or in PreDestroyCleanup.
    /// </summary>
    public EnemyCatapult    TargetCatapult;

    public bool             m_isCarryingObject;
    /// <summary>
    /// Limits the pickup attempt in PickingUpAmmo to one per entry; SetStatePickingUpAmmo clears
    /// it.
    /// </summary>
    bool                    m_triedPickup;
    /// <summary>
    /// FuseBomb component of the target or carried ammo, null for plain boulders; set by the
    /// searches, the spawn methods and PickupAmmo.
    /// </summary>
    FuseBomb                m_bomb;
    /// <summary>
    /// Guards the single TurnOn call in LightFuseGround; SetStateLightFuseGround clears it.
    /// </summary>
    bool                    m_litFuse;
    /// <summary>
    /// Once true, no further free ammo is spawned or searched for; cleared after a load, a lost
    /// target or a fired shot so the catapult loader fetches again.
    /// </summary>
    bool                    m_spawnedFreeBomb;
    /// <summary>
    /// Used both as the speed the catapult is pushed at and as the walk speed of WalkToCatapult
    /// while pushing, so operator and catapult move at the same rate.
    /// </summary>
    public float            PushingSpeed = 0.2f;
    /// <summary>
    /// Fuse length given to spawned bombs; the catapult and sapper spawns scale it by 0.95 to 1.15,
    /// so 20 becomes 19 to 23.
    /// </summary>
    public float            FuseTime = 20.0f;
    /// <summary>
    /// Base radius for the pickup, loading-spot and cranking-spot checks; Walk stops at half of it
    /// and the catapult range checks add 0.3 or 0.55 to it.
    /// </summary>
    public float            PickupRange = 0.5f;
    /// <summary>
    /// Distance from TargetSpot within which a bomber may drop and light its bomb; Init adds a
    /// random offset per carrier.
    /// </summary>
    public float            LightFuseRange = 5f;
    /// <summary>
    /// Seconds a catapult loader waits without a catapult before walking off.
    /// </summary>
    const float WAIT_FOR_CATAPULT_TIME = 15f;
    float                   m_waitForCatapultTime;
    /// <summary>
    /// Set to 3 seconds when damage knocks ammo loose; while positive, IsInterrupted is true and
    /// pickups are refused.
    /// </summary>
    float                   m_interruptionCooldown;

    /// <summary>
    /// Values passed to SetAnimationInt; the numbering has gaps, and 4, 5 and 8 are never set here.
    /// </summary>
    const int               ANIM_STATE_WALK_WITHOUT_AMMO = 0;
    const int               ANIM_STATE_PICKING_UP_AMMO = 1;
    const int               ANIM_STATE_WALK_WITH_AMMO = 2;
    const int               ANIM_STATE_LOAD_AMMO = 3;
    const int               ANIM_STATE_IDLE_WITH_AMMO = 9;
    const int               ANIM_STATE_IDLE_WITHOUT_AMMO = 10;
    const int               ANIM_STATE_PUSH = 11;
    const int               ANIM_STATE_LIGHT_FUSE = 6;
    const int               ANIM_STATE_LIGHT_FUSE_GROUND = 7;
    const int               ANIM_STATE_CRANK = 12;
    const int               ANIM_STATE_REPAIR = 13;
    const int               ANIM_STATE_FIRE_CATAPULT = 14;

    
    /// <summary>
    /// Current carrier phase; changed only through the SetState helpers.
    /// </summary>
    public CarrierState     CState;
    float                   m_lastMoveDir;
    /// <summary>
    /// Countdown of the current state in seconds, lowered by deltaTime in each machine.
    /// </summary>
    float                   m_stateDuration;
    /// <summary>
    /// Starting value of the countdown, used to turn it into a fraction; zero means an untimed
    /// state.
    /// </summary>
    float                   m_stateDurationMax;
    /// <summary>
    /// Progress of a timed state from 0 to 1, computed by UpdateStatePercent; the machines act at
    /// thresholds such as 0.4 and 0.5.
    /// </summary>
    float                   m_stateDurationPerc;
    /// <summary>
    /// Set once a bomber has nothing left to do; UpdateTargetInfo then zeroes the target offset and
    /// the walk states head off via WalkToEnd.
    /// </summary>
    bool                    m_missionComplete;
    /// <summary>
    /// Frame of Init, added to Time.frameCount so the periodic searches of carriers created on
    /// different frames run on different frames.
    /// </summary>
    int                     m_initFrame;
    /// <summary>
    /// Per-carrier offset in [-1, 3) added to LightFuseRange.
    /// </summary>
    float                   m_randomLightFuseRange;
    /// <summary>
    /// Bombs counted by the last AcquireBombTarget; zero makes the suicide bomber give up and walk
    /// off.
    /// </summary>
    int                     m_numBombsOnMap;

    // Catapult Operator
    
    public CatapultOperatorState COState;
    /// <summary>
    /// Latched in-range flag for hysteresis: the operator counts as in range once inside
    /// PickupRange + 0.3 and stays so until beyond PickupRange + 0.55.
    /// </summary>
    bool                    m_catapultInRange;
    /// <summary>
    /// While true, the catapult loader runs GoTransportAmmoForCatapult instead of working the
    /// catapult.
    /// </summary>
    bool                    m_loadCatapultMode;
    /// <summary>
    /// Latch set once the operator has reached the spot behind the back wheel; the thresholds are
    /// in MoveForward_CatapultLoader.
    /// </summary>
    bool                    m_walkedToBack;
    /// <summary>
    /// Latch set once the operator has reached the spot before the front wheel; the thresholds are
    /// in MoveForward_CatapultLoader.
    /// </summary>
    bool                    m_walkedToFront;
    /// <summary>
    /// Delay before the next free ammo is spawned or searched for; set to 0.5 seconds after a load
    /// or a lost target.
    /// </summary>
    float                   m_freeBombCooldown;
    /// <summary>
    /// Prefab names picked at random for catapult ammo; "FuseBomb" and "FuseBombXmas" take the bomb
    /// path. It needs at least one entry, since an empty array makes the index in
    /// GoTransportAmmoForCatapult out of range.
    /// </summary>
    public string[]         CatapultAmmoTypes;
    /// <summary>
    /// Radius around CarryObject within which existing ammo is reused instead of spawned; compared
    /// squared, so 3 becomes 9.
    /// </summary>
    const float             FreeAmmoSearchRange = 3f;

    /// <summary>
    /// Resets all carry and mode state before base.Init; the carrier starts idle with TargetSpot at
    /// its own x, which the bomber and loader modes then replace.
    /// </summary>
    protected override void Init()
    {
        m_initFrame = Time.frameCount;
        TargetSpot = transform.position.x;
        m_lastMoveDir = Forward;
        CState = CarrierState.IdleWithoutAmmo;
        CarriedAmmo = null;
        TargetAmmo = null;
        m_walkedToFront = false;
        m_walkedToBack = false;
        m_isCarryingObject = false;
        m_triedPickup = false;
        m_litFuse = false;
        m_catapultInRange = false;
        m_loadCatapultMode = false;
        m_spawnedFreeBomb = false;
        m_missionComplete = false;
        m_interruptionCooldown = 0f;
        m_waitForCatapultTime = WAIT_FOR_CATAPULT_TIME;

        if(CarrierAi == BombCarrierAi.SuicideBomber || CarrierAi == BombCarrierAi.SmartBomber)
        {
            // With LightFuseRange 5 this gives an effective lighting range of 4 to 8 units.
            m_randomLightFuseRange = Random.Range(-1f, 3f);
            // Each bomber gets its own point within 1.5 units either side of the castle's x.
            TargetSpot = LevelManager.Instance.Castle.transform.position.x + Random.Range(-1.5f, 1.5f);
        }
        else if(CarrierAi == BombCarrierAi.CatapultLoader)
        {
            // Fixed x where a loader waits while it has no catapult.
            TargetSpot = 10f;
        }
        
        base.Init();
    }

    /// <summary>
    /// Sets the animation int to -1, a value none of the ANIM_STATE constants use, before firing
    /// the trigger.
    /// </summary>
    protected override void SetAnimationTrigger(string trigger)
    {
        SetAnimationInt(-1);
        m_animator.SetTrigger(trigger);
    }

    /// <summary>
    /// Used by the test mode; distances are squared and measured from CarryObject. m_bomb is
    /// cleared first, so it ends as the chosen ammo's FuseBomb or null. With no candidate,
    /// TargetSpot is reset to the carrier's own x so it does not walk on.
    /// </summary>
    void AcquireTarget()
    {
        // Find the closest ammo that is moving slowly, alive, not carried and has no lit fuse
        List<Boulder> bl = LevelManager.Instance.GetBoulders();
        TargetAmmo = null;
        float minDist = float.MaxValue;
        
        m_bomb = null;
        foreach(Boulder b in bl)
        {
            FuseBomb fb = b.GetComponent<FuseBomb>();
            if(b.IsCarried())
            {
                continue;
            }
            if(!b.IsMovingSlow())
            {
                continue;
            }
            if(!b.IsAlive())
            {
                continue;
            }
            if(fb != null && fb.IsFuseOn())
            {
                continue;
            }
            
            Vector3 deltaPos = b.transform.position - CarryObject.transform.position;
            float sqDist = deltaPos.sqrMagnitude;
            if (sqDist < minDist)
            {
                minDist = sqDist;
                TargetAmmo = b;
                m_bomb = fb;
            }
        }
        // Uses Unity's object-to-bool conversion, so a destroyed boulder also counts as no target.
        if (TargetAmmo == false)
        {
            TargetSpot = transform.position.x;
        }
    }

    /// <summary>
    /// Counts every boulder carrying a FuseBomb into m_numBombsOnMap, lit or not, carried or not.
    /// If a target is already held it only recounts; otherwise it picks the nearest uncarried,
    /// slow, alive bomb to the carrier's own position, including bombs whose fuse is already lit.
    /// </summary>
    void AcquireBombTarget()
    {
        m_numBombsOnMap = 0;
        List<Boulder> bl = LevelManager.Instance.GetBoulders();
        Vector3 deltaPos;

        if(TargetAmmo != null)
        {
            foreach (Boulder b in bl)
            {
                FuseBomb fb = b.GetComponent<FuseBomb>();
                if (fb != null)
                {
                    m_numBombsOnMap++;
                }            
            }
            // Keeps the existing target, so only the count is refreshed.
            return;
        }
        TargetAmmo = null;
        float minDist = float.MaxValue;

        m_bomb = null;
        m_numBombsOnMap = 0;
        
        foreach (Boulder b in bl)
        {
            FuseBomb fb = b.GetComponent<FuseBomb>();
            if (fb != null)
            {
                m_numBombsOnMap ++;
            }
            if(fb == null)
            {
                continue;
            }
            if(b.IsCarried())
            {
                continue;
            }
            if (!b.IsMovingSlow())
            {
                continue;
            }
            if (!b.IsAlive())
            {
                continue;
            }
            
            deltaPos = b.transform.position - transform.position;
            float sqDist = deltaPos.sqrMagnitude;
            if (sqDist < minDist)
            {
                minDist = sqDist;
                TargetAmmo = b;
                m_bomb = fb;
            }
        }
    }

    /// <summary>
    /// Ticks the interruption cooldown for every mode before dispatching; RockThrower and any other
    /// unlisted value return pos unchanged.
    /// </summary>
    protected override Vector3 MoveForward(Vector3 pos)
    {
        if(m_interruptionCooldown > 0f)
        {
            m_interruptionCooldown -= Time.deltaTime;
        }
        if (CarrierAi == BombCarrierAi.TestAi)
        {
            return MoveForward_TestAi(pos);
        }
        else if(CarrierAi == BombCarrierAi.SuicideBomber)
        {
            return MoveForward_SuicideBomber(pos);
        }
        else if(CarrierAi == BombCarrierAi.SmartBomber)
        {
            return MoveForward_SmartBomber(pos);
        }
        else if(CarrierAi == BombCarrierAi.CatapultLoader)
        {
            return MoveForward_CatapultLoader(pos);
        }
        return pos;
    }

    /// <summary>
    /// True when the target rests beyond x 13 and is not the ammo being carried; the smart bomber
    /// counts that as losing its bomb.
    /// </summary>
    bool TargetAmmoFarAway()
    {
        return (TargetAmmo != null && TargetAmmo.IsResting() && CarriedAmmo != TargetAmmo && TargetAmmo.transform.position.x > 13);
    }

    /// <summary>
    /// Catapult operator loop. With a catapult it walks to the side of it chosen by the latches,
    /// then follows a fixed priority chain: repair, push, deploy, crank, switch to load mode,
    /// prime, fire. With none it waits at TargetSpot and walks off after WAIT_FOR_CATAPULT_TIME.
    /// </summary>
    Vector3 MoveForward_CatapultLoader(Vector3 pos)
    {
        // The claim comes before UpdateTargetInfo so the catapult offsets are computed for this
        // call's catapult.
        FindAndClaimCatapult();
        UpdateTargetInfo();
       
        // STATE / ANIM INPUTS
        m_stateDuration -= Time.deltaTime;
        UpdateStatePercent();
        
        if (TargetCatapult != null)
        {
            bool catapultInRange = false;
            bool walkToBack = false;
            bool walkToFront = false;
            bool deploying = false;

            
            // A catapult needing repair is approached at the front wheel; otherwise the operator
            // goes behind it, then to the pushing spot.
            if(TargetCatapult.NeedsRepair())
            {
                deploying = false;
            }
            else
            {
                deploying = true;
            }

            // The back latch sets once x is at or beyond back wheel x + 1 and clears once x drops
            // below crank spot x - 0.4.
            if(m_walkedToBack == true && m_deltToCrankingSpot > 0.5f)
            {
                m_walkedToBack = false;
            }
            else if(m_walkedToBack == false && m_deltToBackSpot <= 0f)
            {
                m_walkedToBack = true;
            }

            // The front latch sets once x is at or below front wheel x - 1 and clears once x rises
            // above front wheel x + 0.5; the gap between the two stops it from toggling every
            // call.
            if(m_walkedToFront == true && m_deltToFrontSpot < -1.5f)
            {
                m_walkedToFront = false;
            }
            else if(m_walkedToFront == false && m_deltToFrontSpot >= 0f)
            {
                m_walkedToFront = true;
            }

            // Until the matching latch is set the operator only walks; range is checked after
            // that.
            if(m_walkedToBack == false && deploying)
            {
                catapultInRange = false;
                walkToBack = true;
            }
            else if(m_walkedToFront == false && deploying == false)
            {
                catapultInRange = false;
                walkToFront = true;
            }
            else if(deploying)
            {
                if(m_catapultInRange == false)
                {
                    // Example with PickupRange 0.5: the operator enters range at 0.8 from the
                    // pushing spot and stays in range until 1.05.
                    catapultInRange = m_catapultInRange = (m_distToPushingSpot < (PickupRange + 0.3f));
                }
                else
                {
                    catapultInRange = m_catapultInRange = (m_distToPushingSpot < (PickupRange + 0.55f));
                }

            }
            else
            {
                if(m_catapultInRange == false)
                {
                    // For repair, range is measured to the front wheel x with the same two
                    // thresholds.
                    catapultInRange = m_catapultInRange = (m_distToFrontWheel < (PickupRange + 0.3f));
                }
                else
                {
                    catapultInRange = m_catapultInRange = (m_distToFrontWheel < (PickupRange + 0.55f));
                }
            }
            
            // Load mode ends as soon as the catapult is undeployed or needs cranking or repair,
            // dropping any carried ammo, so working the catapult comes first again.
            if (m_loadCatapultMode)
            {
                if (TargetCatapult.Deployed() == false || TargetCatapult.NeedsCranking() || TargetCatapult.NeedsRepair())
                {
                    m_loadCatapultMode = false;
                    if(m_isCarryingObject)
                    {
                        DropAmmo();
                    }
                    else
                    {
                        SetStateIdleWithoutAmmo();
                    }
                    
                }
                else
                {
                    pos = GoTransportAmmoForCatapult(pos);
                }
            }
            else if(catapultInRange == false)
            {
                // Out of range: walk to the spot the latches chose and hold the catapult still
                // with Stop.
                SetCOState_WalkingToCatapult();
                if(walkToBack)
                {
                    pos = WalkToBack(pos);
                }
                else if(walkToFront)
                {
                    pos = WalkToFront(pos);
                }
                else
                {
                    pos = WalkToPushingSpot(pos);
                }
                TargetCatapult.Stop();
            }
            else if(TargetCatapult.NeedsRepair())
            {
                SetCOState_Repairing();
                TargetCatapult.RequestRepair();
            }
            else if (TargetCatapult.ShouldBePushed())
            {
                // Pushing moves the operator toward the back wheel at PushingSpeed while the
                // catapult is pushed at the same speed.
                SetCOState_Pushing();
                pos = WalkToCatapult(pos);
                TargetCatapult.Push(PushingSpeed);
            }
            else if (TargetCatapult.CanDeploy())
            {
                SetCOState_DeployingCatapult();
                TargetCatapult.Deploy();
            }
            else if (TargetCatapult.NeedsCranking())
            {
                // Cranking needs the operator within PickupRange of crank spot x + 0.1.
                if(m_distToCrankingSpot > PickupRange)
                {
                    SetCOState_WalkingToSpot();
                    pos = WalkToCrankingSpot(pos);
                }
                else
                {
                    SetCOState_CrankingCatapult();
                    TargetCatapult.CrankCatapult();
                }
            }
            else if (TargetCatapult.ReadyToLoad() && m_loadCatapultMode == false)
            {
                m_loadCatapultMode = true;
            }
            else if (TargetCatapult.IsLoaded() && TargetCatapult.IsPrimed() == false)
            {
                SetCOState_PrimingCatapult();
                TargetCatapult.PrimeCatapult();
            }
            else if (TargetCatapult.IsAimed() && COState != CatapultOperatorState.FiringCatapult)
            {
                // Entering FiringCatapult sets a 1.5-second timer that the next branch counts
                // down.
                SetCOState_FiringCatapult();
            }
            else if(COState == CatapultOperatorState.FiringCatapult)
            {
                // With the decrement at the top of this method the timer falls by twice deltaTime
                // per frame here, so 1.5 runs out after about 0.75 seconds.
                m_stateDuration -= Time.deltaTime;
                if(m_stateDuration <= 0f)
                {
                    // COState stays FiringCatapult afterwards, so while no earlier branch applies,
                    // this branch calls SetCOState_FiredCatapult again on the next call.
                    SetCOState_FiredCatapult();
                }
            }
            else if (TargetCatapult.IsFiring() == false)
            {
                SetCOState_Idle();
            }
        }
        else if (TargetCatapult == null)
        {
            // The wait time is restarted only when a claimed catapult dies, not when a catapult is
            // claimed.
            m_waitForCatapultTime -= Time.deltaTime;
            if(m_waitForCatapultTime <= 0)
            {
                SetCOState_WalkingToSpot();
                pos = WalkToEnd(pos);
            }
            else
            {
                // Any carried ammo is dropped first; then the carrier walks to TargetSpot and
                // waits there, turned by LookLeft.
                if(m_isCarryingObject)
                {
                    DropAmmo();
                }
                else if(m_distToTarget > PickupRange)
                {
                    SetCOState_WalkingToSpot();
                    pos = Walk(pos);
                }
                else
                {
                    LookLeft();
                    if (m_isCarryingObject)
                    {
                        SetStateIdleWithAmmo();
                    }
                    else
                    {
                        SetStateIdleWithoutAmmo();
                    }
                }
            }
        }
        return pos;
    }

    /// <summary>
    /// Fetch-and-load loop run while load mode is on: makes sure free ammo exists, walks to it,
    /// picks it up part way through the pickup animation, carries it to back wheel x + 0.3 and
    /// loads it once the catapult accepts.
    /// </summary>
    Vector3 GoTransportAmmoForCatapult(Vector3 pos)
    {
        if(m_freeBombCooldown > 0f)
        {
            m_freeBombCooldown -= Time.deltaTime;
        }
        // One spawn or search per load cycle; m_spawnedFreeBomb stays true until the ammo is
        // loaded or lost.
        if(m_spawnedFreeBomb == false && m_freeBombCooldown <= 0f)
        {
            // The integer Random.Range excludes its upper bound, so every index from 0 to Length -
            // 1 can come up.
            int idx = Random.Range(0, CatapultAmmoTypes.Length);
            string at = CatapultAmmoTypes[idx];
            if(at == "FuseBomb" || at == "FuseBombXmas")
            {
                SpawnFreeBombForCatapult(at);
            }
            else
            {
                SpawnFreeAmmoForCatapult(at);
            }
            
        }
        

        // STATE / ANIM INPUTS
        m_stateDuration -= Time.deltaTime;
        // MoveForward_CatapultLoader has already subtracted deltaTime this call, so state timers
        // here run at double speed: a 0.33-second idle ends after about 0.165 seconds.
        UpdateStatePercent();
        
        
        // Refreshes distances after any spawn above so the checks below see the new target.
        UpdateTargetInfo();
        if (TargetAmmo != null)
        {
            // Lost ammo: release it, allow a new spawn after 0.5 seconds and return to idle.
            if (TargetAmmo.IsAlive() == false)
            {
                TargetAmmo.ReleaseClaim();
                m_bomb = null;
                TargetAmmo = null;
                m_freeBombCooldown = 0.5f;
                m_spawnedFreeBomb = false;
                SetStateIdleWithoutAmmo();
            }
            else
            {
                // Replaces the offset from UpdateTargetInfo with the ammo's position even while it
                // is carried, where UpdateTargetInfo would have used the catapult.
                m_deltToTarget = TargetAmmo.transform.position - transform.position;
                m_distToTarget = m_deltToTarget.magnitude;
            }
        }
        if (CState == CarrierState.IdleWithoutAmmo)
        {
            if (m_stateDuration <= 0f)
            {
                if (TargetAmmo != null)
                {
                    
                    if (CanPickupTargetAmmo())
                    {
                        SetStatePickingUpAmmo();
                    }
                    else if (InPickupRangeOfAmmo(-0.5f))
                    {
                        SetStateIdleWithoutAmmo();
                    }
                    else
                    {
                        SetStateWalkingWithoutAmmo();
                    }
                }
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
        }
        else if (CState == CarrierState.PickingUpAmmo)
        {
            // The attempt happens once 40% of the state's duration has passed, uses a range
            // widened by 1 and is made only once per entry.
            if (m_stateDurationPerc >= 0.4f && m_triedPickup == false && IsInterrupted() == false)
            {
                m_triedPickup = true;
                // Try to pick up ammo
                if (CanPickupTargetAmmo(1f))
                {
                    PickupAmmo();
                }
            }
            // When done
            else if (m_stateDuration <= 0f)
            {
                if (m_isCarryingObject)
                {
                    SetStateIdleWithAmmo();
                }
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
        }
        
        
        
        else if (CState == CarrierState.IdleWithAmmo)
        {
            // When done
            if (m_stateDuration <= 0f)
            {
                // Loading starts only within PickupRange of back wheel x + 0.3 and when the
                // catapult reports CanLoad; otherwise the carrier waits idle there.
                if (InLoadingRangeOfCatapult())
                {
                    if (TargetCatapult.CanLoad())
                    {
                        SetStateLoadingCatapult();
                    }
                    else
                    {
                        SetStateIdleWithAmmo();
                    }
                }
                else
                {
                    SetStateWalkingWithAmmo();
                }
            }
        }
        else if (CState == CarrierState.WalkingWithAmmo)
        {
            if (InLoadingRangeOfCatapult())
            {
                SetStateIdleWithAmmo();
            }
            else
            {
                SetCOState_WalkingToSpot();
                pos = WalkToLoadingSpot(pos);
            }
        }
        else if (CState == CarrierState.WalkingWithoutAmmo)
        {
            if (CanPickupTargetAmmo())
            {
                SetStatePickingUpAmmo();
            }
            else if (InPickupRangeOfAmmo())
            {
                SetStateIdleWithoutAmmo();
            }
            else
            {
                SetCOState_WalkingToSpot();
                pos = Walk(pos);
            }
        }
        else if (CState == CarrierState.LoadingCatapult)
        {
            // After the 2-second loading state the load is tried; on failure the carrier returns
            // to idle with ammo and tries again.
            if (m_stateDuration <= 0f)
            {
                TryLoadCatapult();
            }
        }
        else // DEFAULT
        {
            if (m_isCarryingObject)
            {
                SetStateIdleWithAmmo();
            }
            else
            {
                SetStateIdleWithoutAmmo();
            }
        }

        return pos;
    }

    /// <summary>
    /// On success the claim on the ammo moves from this carrier to the catapult's GameObject and
    /// all carry references are cleared, ending load mode and allowing the next spawn after 0.5
    /// seconds.
    /// </summary>
    void TryLoadCatapult()
    {
        if(TargetAmmo != null && TargetCatapult.LoadCatapult(TargetAmmo))
        {
            m_loadCatapultMode = false;
            m_isCarryingObject = false;
            TargetAmmo.ReleaseClaim();
            TargetAmmo.Claim(TargetCatapult.gameObject);
            TargetAmmo = null;
            CarriedAmmo = null;
            m_bomb = null;
            m_spawnedFreeBomb = false;
            m_freeBombCooldown = 0.5f;
            SetStateIdleWithoutAmmo();
        }
        else
        {
            SetStateIdleWithAmmo();
        }
    }

    /// <summary>
    /// SetAnimationInt runs on every call, while COState only changes on entry; the other COState
    /// setters follow the same pattern.
    /// </summary>
    void SetCOState_Pushing()
    {
        SetAnimationInt(ANIM_STATE_PUSH);
        if(COState == CatapultOperatorState.PushingCatapult)
        {
            return;
        }
        COState = CatapultOperatorState.PushingCatapult;
    }

    /// <summary>
    /// No early return, so the state is written again on every call.
    /// </summary>
    void SetCOState_Repairing()
    {
        SetAnimationInt(ANIM_STATE_REPAIR);
        COState = CatapultOperatorState.RepairingCatapult;
    }

    void SetCOState_WalkingToCatapult()
    {
        SetAnimationInt(ANIM_STATE_WALK_WITHOUT_AMMO);
        if(COState == CatapultOperatorState.WalkingToCatapult)
        {
            return;
        }
        COState = CatapultOperatorState.WalkingToCatapult;
    }

    void SetCOState_CrankingCatapult()
    {
        SetAnimationInt(ANIM_STATE_CRANK);
        if(COState == CatapultOperatorState.CrankingCatapult)
        {
            return;
        }
        COState = CatapultOperatorState.CrankingCatapult;
    }

    void SetCOState_PrimingCatapult()
    {
        SetAnimationInt(ANIM_STATE_LIGHT_FUSE);
        if(COState == CatapultOperatorState.PrimingCatapult)
        {
            return;
        }
        COState = CatapultOperatorState.PrimingCatapult;
    }

    void SetCOState_FiringCatapult()
    {
        SetAnimationInt(ANIM_STATE_FIRE_CATAPULT);
        if(COState == CatapultOperatorState.FiringCatapult)
        {
            return;
        }
        // The timer is set only on entry, so repeated calls do not restart it.
        m_stateDuration = 1.5f;
        COState = CatapultOperatorState.FiringCatapult;
    }

    /// <summary>
    /// Fires the catapult and clears the per-shot ammo flags so the next cycle spawns new ammo;
    /// COState is left at FiringCatapult.
    /// </summary>
    void SetCOState_FiredCatapult()
    {
        m_spawnedFreeBomb = false;
        m_bomb = null;
        COState = CatapultOperatorState.FiringCatapult;
        TargetCatapult.FireCatapult();
    }

    void SetCOState_WalkingToSpot()
    {
        // The walk animation follows whether ammo is carried.
        int newState = (m_isCarryingObject == false) ? ANIM_STATE_WALK_WITHOUT_AMMO : ANIM_STATE_WALK_WITH_AMMO;
        SetAnimationInt(newState);
		COState = CatapultOperatorState.WalkingToSpot;
    }

    void SetCOState_DeployingCatapult()
    {
        // Deploying reuses the empty-handed idle animation.
        SetAnimationInt(ANIM_STATE_IDLE_WITHOUT_AMMO);
        if(COState == CatapultOperatorState.DeployingCatapult)
        {
            return;
        }
        COState = CatapultOperatorState.DeployingCatapult;
    }

    void SetCOState_Idle()
    {
        SetAnimationInt(ANIM_STATE_IDLE_WITHOUT_AMMO);
        if(COState == CatapultOperatorState.Idle)
        {
            return;
        }
        COState = CatapultOperatorState.Idle;
    }

    /// <summary>
    /// The catapult's Operator field works as the claim: a dead catapult is released and the wait
    /// timer restarted, then the first alive catapult from GetEnemies with no operator is taken. A
    /// catapult becomes free for another loader only when its operator is cleared here or in
    /// PreDestroyCleanup.
    /// </summary>
    void FindAndClaimCatapult()
    {
        if(TargetCatapult != null && TargetCatapult.IsAlive() == false)
        {
            TargetCatapult.Operator = null;
            TargetCatapult = null;
            m_waitForCatapultTime = WAIT_FOR_CATAPULT_TIME;
        }
        if (TargetCatapult == null)
        {
            foreach(Enemy e in LevelManager.Instance.GetEnemies())
            {
                if(e.IsAlive() == false)
                    continue;
                if(e is EnemyCatapult)
                {
                    EnemyCatapult e_cat = e as EnemyCatapult;
                    if(e_cat.Operator != null)
                        continue;
                    e_cat.Operator = this;
                    TargetCatapult = e_cat;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sapper flow: starts holding a spawned bomb, drops it within lighting range of TargetSpot,
    /// lights it on the ground, picks the lit bomb up again and sets it down once at or left of
    /// TargetSpot and ClaimGroundSlot succeeds, then walks off via WalkToEnd.
    /// </summary>
    Vector3 MoveForward_SmartBomber(Vector3 pos)
    {
         if(m_spawnedFreeBomb == false)
        {
            // Spawns only once; SpawnFreeAmmoForSapper leaves the carrier holding the bomb.
            SpawnFreeAmmoForSapper();
        }

        // STATE / ANIM INPUTS
        m_stateDuration -= Time.deltaTime;
        UpdateStatePercent();
        
        if(m_missionComplete == false)
        {
            // Losing the bomb (no target, target dead, or resting beyond x 13) ends the mission;
            // carried ammo is dropped first.
            if(TargetAmmo == null || TargetAmmo.IsAlive() == false || TargetAmmoFarAway())
            {
                if(TargetAmmo != null && m_isCarryingObject)
                {
                    DropAmmo();
                }
                m_missionComplete = true;
            }
        }
        
        if (CState == CarrierState.IdleWithoutAmmo)
        {
            // When done
            if (m_stateDuration <= 0f)
            {
                if(m_missionComplete)
                {
                    SetStateWalkingWithoutAmmo();
                }
                else if (m_bomb != null)
                {
                    // Unlit bomb at hand and within lighting range: light it where it lies.
                    if (InPickupRangeOfAmmo() && m_bomb.IsFuseOn() == false && InRangeOfSpotForLightingFuse())
                    {
                        SetStateLightFuseGround();
                    }
                    else if (InPickupRangeOfAmmo() && m_bomb.IsFuseOn() && InRangeOfMissionSpot())
                    {
                        m_missionComplete = true;
                        SetStateWalkingWithoutAmmo();   
                    }
                    else if(InPickupRangeOfAmmo())
                    {
                        if(CanPickupTargetAmmo())
                        {
                            SetStatePickingUpAmmo();
                        }
                        else
                        {
                            SetStateIdleWithoutAmmo();
                        }
                        
                    }
                    else
                    {
                        SetStateWalkingWithoutAmmo();
                    }
                }
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
        }
        else if (CState == CarrierState.PickingUpAmmo)
        {
            if (m_stateDurationPerc >= 0.4f && m_triedPickup == false && IsInterrupted() == false)
            {
                m_triedPickup = true;
                // Try to pick up ammo
                if (CanPickupTargetAmmo(1f))
                {
                    PickupAmmo();
                }
            }
            // When done
            else if (m_stateDuration <= 0f)
            {
                if (m_isCarryingObject)
                {
                    SetStateIdleWithAmmo();
                }
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
        }
        
        
        
        else if (CState == CarrierState.IdleWithAmmo)
        {
            // When done
            if (m_stateDuration <= 0f)
            {
                // Setting the bomb down needs a ground slot from ClaimGroundSlot as well as the
                // right position.
                if (InRangeOfSpotForLightingFuse() && m_bomb.IsFuseOn() == false && ClaimGroundSlot())
                {
                    DropAmmo();
                }
                else if (InRangeOfMissionSpot() && ClaimGroundSlot())
                {
                    DropAmmo();
                }
                else
                {
                    SetStateWalkingWithAmmo();
                }
            }
        }
        else if (CState == CarrierState.LightFuseGround)
        {
            
            // The fuse is lit at half of the 1.5-second state, after 0.75 seconds, and only if the
            // carrier is still within pickup range; otherwise it goes back to idle and decides
            // again.
            if (m_stateDurationPerc >= 0.5f && m_litFuse == false)
            {
                if(InPickupRangeOfAmmo())
                {
                    m_litFuse = true;
                    m_bomb.TurnOn();
                }

                // else back off and try things again
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
            else if(m_stateDurationPerc >= 1f)
            {
                SetStateIdleWithoutAmmo();
            }
        }
        else if (CState == CarrierState.WalkingWithAmmo)
        {
            
            // With a lit bomb the carrier moves with WalkToEnd instead of Walk, along Forward,
            // until it is at or left of TargetSpot.
            if(m_bomb.IsFuseOn() && InRangeOfMissionSpot() && ClaimGroundSlot())
            {
                SetStateIdleWithAmmo();
            }
            else if(m_bomb.IsFuseOn() == false && InRangeOfSpotForLightingFuse() && ClaimGroundSlot())
            {
                SetStateIdleWithAmmo();
            }
            else if(m_missionComplete == true || m_bomb.IsFuseOn() == true)
            {
                pos = WalkToEnd(pos);
            }
            else
            {
                pos = Walk(pos);
            }
        }
        else if (CState == CarrierState.WalkingWithoutAmmo)
        {
            if(m_missionComplete)
            {
                pos = WalkToEnd(pos);
            }
            else if (InPickupRangeOfAmmo())
            {
                SetStateIdleWithoutAmmo();
            }
            else
            {
                pos = Walk(pos);
            }
        }
        else // DEFAULT
        {
            if (m_isCarryingObject)
            {
                SetStateIdleWithAmmo();
            }
            else
            {
                SetStateIdleWithoutAmmo();
            }
        }
        // Distances are refreshed after the state logic, so the decisions above used the values
        // from the previous call.
        UpdateTargetInfo();

        return pos;
    }

    /// <summary>
    /// fudge widens the range; with PickupRange 0.5 and fudge 1 the ammo may be up to 1.5 away.
    /// </summary>
    bool CanPickupTargetAmmo(float fudge = 0f)
    {
        return InPickupRangeOfAmmo(fudge) && TargetAmmo.IsCarried() == false && IsInterrupted() == false;
    }
    bool IsInterrupted()
    {
        return (m_interruptionCooldown > 0f);
    }

    #region SUICIDE BOMBER
    /// <summary>
    /// Bomber flow: spawns a bomb 3 units along +x from CarryObject, walks to it, carries it toward
    /// TargetSpot, drops and lights it within range, then picks the lit bomb up again and holds it
    /// at the target. The mission ends when its bomb dies; with no bombs counted on the map the
    /// carrier walks off.
    /// </summary>
    Vector3 MoveForward_SuicideBomber(Vector3 pos)
    {
        if (m_spawnedFreeBomb == false)
        {
            SpawnFreeBomb();
        }

        // Runs every 60 frames, phased by m_initFrame: with an init frame of 7 it runs when
        // Time.frameCount mod 60 is 53. It is skipped while carrying or after the mission, so
        // m_numBombsOnMap is only as fresh as the last run.
        if (CarriedAmmo == null && m_missionComplete == false && ((Time.frameCount + m_initFrame) % 60) == 0)
        {
            AcquireBombTarget();
        }

        // STATE / ANIM INPUTS
        m_stateDuration -= Time.deltaTime;
        UpdateStatePercent();
        
        if (m_missionComplete == false)
        {
            if (m_bomb != null)
            {
                // Once the bomb's boulder is no longer alive the mission is over: drop anything
                // held and start walking.
                if (m_bomb.m_boulder.IsAlive() == false)
                {
                    m_missionComplete = true;
                    if (m_isCarryingObject)
                    {
                        DropAmmo();
                    }
                    SetStateWalkingWithoutAmmo();
                }
            }
        }

        if (CState == CarrierState.IdleWithoutAmmo)
        {
            // When done
            if (m_stateDuration <= 0f)
            {
                // m_numBombsOnMap is only set by AcquireBombTarget, so on a fresh instance it is
                // zero until the first periodic search and this branch is taken.
                if(m_numBombsOnMap == 0)
                {
                    SetStateWalkingWithoutAmmo();
                }
                else if (m_bomb != null)
                {
                    
                    if (InPickupRangeOfAmmo() && m_bomb.IsFuseOn() == false && InRangeOfSpotForLightingFuse())
                    {
                        SetStateLightFuseGround();
                    }
                    else if (InPickupRangeOfAmmo())
                    {
                        SetStatePickingUpAmmo();
                    }
                    else
                    {
                        SetStateWalkingWithoutAmmo();
                    }
                }
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
        }
        else if (CState == CarrierState.PickingUpAmmo)
        {
            if (m_stateDurationPerc >= 0.4f && m_triedPickup == false && IsInterrupted() == false)
            {
                m_triedPickup = true;
                // Try to pick up ammo
                if (CanPickupTargetAmmo(1f))
                {
                    PickupAmmo();
                }
            }
            // When done
            else if (m_stateDuration <= 0f)
            {
                if (m_isCarryingObject)
                {
                    SetStateIdleWithAmmo();
                }
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
        }
        
        
        
        else if (CState == CarrierState.IdleWithAmmo)
        {
            // When done
            if (m_stateDuration <= 0f)
            {
                // Unlit bomb within lighting range: set it down so IdleWithoutAmmo can light it on
                // the ground.
                if (InRangeOfSpotForLightingFuse() && m_bomb.IsFuseOn() == false)
                {
                    DropAmmo();
                }
                else if (m_bomb.IsFuseOn() && InSpotRange())
                {
                    SetStateIdleWithAmmo();
                }
                else
                {
                    SetStateWalkingWithAmmo();
                }
            }
        }
        else if (CState == CarrierState.LightFuseGround)
        {
            
            if (m_stateDurationPerc >= 0.5f && m_litFuse == false)
            {
                if(InPickupRangeOfAmmo())
                {
                    m_litFuse = true;
                    m_bomb.TurnOn();
                }

                // else back off and try things again
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
            else if(m_stateDurationPerc >= 1f)
            {
                SetStateIdleWithoutAmmo();
            }
        }
        else if (CState == CarrierState.WalkingWithAmmo)
        {
            
            // While carrying, UpdateTargetInfo measures to the catapult if one is set, else to
            // TargetSpot, so InSpotRange means within 0.5 of that.
            if((m_bomb.IsFuseOn() && InSpotRange()) || (m_bomb.IsFuseOn() == false && InRangeOfSpotForLightingFuse()))
            {
                SetStateIdleWithAmmo();
            }
            else if(m_missionComplete == true)
            {
                pos = WalkToEnd(pos);
            }
            else
            {
                pos = Walk(pos);
            }
        }
        else if (CState == CarrierState.WalkingWithoutAmmo)
        {
            if(m_missionComplete || m_numBombsOnMap == 0)
            {
                pos = WalkToEnd(pos);
            }
            else if (InPickupRangeOfAmmo())
            {
                SetStateIdleWithoutAmmo();
            }
            else
            {
                pos = Walk(pos);
            }
        }
        else // DEFAULT
        {
            if (m_isCarryingObject)
            {
                SetStateIdleWithAmmo();
            }
            else
            {
                SetStateIdleWithoutAmmo();
            }
        }
        UpdateTargetInfo();

        return pos;
    }
    /// <summary>
    /// Releases carried ammo; DropAmmo changes state only while IsAlive is still true.
    /// </summary>
    protected override void DropStuffOnDeath()
    {
        if(m_isCarryingObject && TargetAmmo != null)
        {
            DropAmmo();
        }
    }
    /// <summary>
    /// Area fire damage lights a carried bomb and calls ReduceFuse with 0.85; other area damage, or
    /// a plain boulder in hand, has no effect here.
    /// </summary>
    protected override void TookAoEDamage(int damage, DamagedBy db)
    {
        if(m_isCarryingObject && m_bomb != null && db == DamagedBy.Fire)
        {
            m_bomb.TurnOn();
            m_bomb.ReduceFuse(0.85f);
        }
    }
    /// <summary>
    /// Hits other than fire or ice knock any carried ammo loose and block pickups for 3 seconds.
    /// Fire lights a carried bomb and calls ReduceFuse with 0.75; ice puts the fuse out and drops
    /// the bomb with the same 3-second block. Fire or ice on a plain boulder in hand does nothing.
    /// </summary>
    protected override void TookDamage(int damage, DamagedBy db)
    {
        if(db != DamagedBy.Fire && db != DamagedBy.Ice)
        {
            if(m_isCarryingObject)
            {
                m_interruptionCooldown = 3f;
                DropAmmo();
            }
        }
        else if(m_isCarryingObject && m_bomb != null)
        {
            if(db == DamagedBy.Fire)
            {
                m_bomb.TurnOn();
                m_bomb.ReduceFuse(0.75f);
            }
            else if(db == DamagedBy.Ice)
            {
                m_bomb.TurnOff();
                m_interruptionCooldown = 3f;
                DropAmmo();
            }
        }
    }

    /// <summary>
    /// Reuses the nearest unlit, uncarried, slow, alive bomb within FreeAmmoSearchRange of
    /// CarryObject; otherwise spawns a new unlit bomb at x 9.5 with its fuse scaled by 0.95 to
    /// 1.15. Either way it becomes TargetAmmo and the carrier goes idle.
    /// </summary>
    void SpawnFreeBombForCatapult(string ammoPrefab = "FuseBomb")
    {  
        m_spawnedFreeBomb = true;
        List<Boulder> bl = LevelManager.Instance.GetBoulders();
        float minDist = float.MaxValue;

        Vector3 deltaPos;
        FuseBomb existingBomb = null;
        float sqDist = 0f;
        float minSqDist = FreeAmmoSearchRange * FreeAmmoSearchRange;
        foreach (Boulder b in bl)
        {
            FuseBomb fb = b.GetComponent<FuseBomb>();
            if(fb == null)
            {
                continue;
            }
            else if(fb.IsFuseOn())
            {
                continue;
            }
            else if(b.IsCarried())
            {
                continue;
            }
            else if(b.IsMovingSlow() == false)
            {
                continue;
            }
            else if(b.IsAlive() == false)
            {
                continue;
            }

            deltaPos = b.transform.position - CarryObject.transform.position;
            sqDist = deltaPos.sqrMagnitude;
            
            // A candidate must lie inside the 3-unit radius (9 squared) and be closer than every
            // earlier one.
            if (sqDist <= minSqDist && sqDist < minDist)
            {
                minDist = sqDist;
                existingBomb = fb;
            }
        }
        if(existingBomb != null)
        {
            m_bomb = existingBomb;
        }
        else
        {
            Vector3 pos = new Vector3(9.5f, 0f, 0f);
            var lss = LevelManager.Instance.GetSlotByPos(pos);
            // The height is the y of the slot found at x 9.5 plus 1, so the bomb starts above that
            // slot.
            pos.y = lss.gameObject.transform.position.y + 1f;
            m_bomb = GameManager.Instance.SpawnFuseBomb(GameManager.Instance.LAYER_BOULDER_TRIGGER, pos, 0.15f, Vector3.zero, 0f, Color.red, FuseTime * Random.Range(0.95f, 1.15f), true, 0f, ammoPrefab);
            m_bomb.SetHp(m_bomb.StatHp);
            m_bomb.TurnOff();
        }
        TargetAmmo = m_bomb.m_boulder;
        
        
        SetStateIdleWithoutAmmo();
    }

    /// <summary>
    /// Always spawns a new unlit bomb at x 9.5 with 200 HP, claims it and puts it straight into the
    /// carrier's hands without the pickup animation.
    /// </summary>
    void SpawnFreeAmmoForSapper()
    {  
        m_spawnedFreeBomb = true;    

        Vector3 pos = new Vector3(9.5f, 0f, 0f);
        var lss = LevelManager.Instance.GetSlotByPos(pos);
        pos.y = lss.gameObject.transform.position.y + 1f;

        int r = Random.Range(0, 3);

        m_bomb = GameManager.Instance.SpawnFuseBomb(GameManager.Instance.LAYER_BOULDER_TRIGGER, pos, 0.15f, Vector3.zero, 0f, Color.red, FuseTime * Random.Range(0.95f, 1.15f), true, 0f, "FuseBomb");
        m_bomb.TurnOff();

        TargetAmmo = m_bomb.m_boulder; 
        TargetAmmo.SetHp(200);
        TargetAmmo.Claim(gameObject);
        PickupAmmo();
        
        SetStateIdleWithAmmo();
    }

    /// <summary>
    /// Non-bomb catapult ammo: reuses the nearest unclaimed, uncarried, slow, alive boulder with
    /// radius 0.15 to 0.24 within 3 units of CarryObject, else spawns one of radius 0.2 with 10 HP
    /// at x 9.5; either way this carrier claims it.
    /// </summary>
    void SpawnFreeAmmoForCatapult(string ammoPrefab)
    {  
        m_spawnedFreeBomb = true;
        List<Boulder> bl = LevelManager.Instance.GetBoulders();
        float minDist = float.MaxValue;

        Vector3 deltaPos;
        Boulder existingAmmo = null;
        float sqDist = 0f;
        float minSqDist = FreeAmmoSearchRange * FreeAmmoSearchRange;
        foreach (Boulder b in bl)
        {
            if(b.IsClaimed())
            {
                continue;
            }
            else if(b.IsCarried())
            {
                continue;
            }
            else if(b.IsMovingSlow() == false)
            {
                continue;
            }
            else if(b.IsAlive() == false)
            {
                continue;
            }
            else if(b.Radius < 0.15f || b.Radius > 0.24f)
            {
                continue;
            }
            
            deltaPos = b.transform.position - CarryObject.transform.position;
            sqDist = deltaPos.sqrMagnitude;
            
            if (sqDist <= minSqDist && sqDist < minDist)
            {
                minDist = sqDist;
                existingAmmo = b;
            }
        }
        if(existingAmmo != null)
        {
            TargetAmmo = existingAmmo;
            TargetAmmo.Claim(gameObject);
        }
        else
        {
            Vector3 pos = new Vector3(9.5f, 0f, 0f);
            var lss = LevelManager.Instance.GetSlotByPos(pos);
            pos.y = lss.gameObject.transform.position.y + 1f;
            TargetAmmo = GameManager.Instance.SpawnBoulder(GameManager.Instance.LAYER_ANTI_BUILDING_BOULDER, pos, 0.2f, Vector3.zero, 0f, 0f, ammoPrefab);
            TargetAmmo.SetHp(10);
            TargetAmmo.Claim(gameObject);
        }
        SetStateIdleWithoutAmmo();
    }

    /// <summary>
    /// The suicide bomber's bomb: spawned unlit, 3 units along +x from CarryObject at slot height
    /// plus 1, with the unscaled FuseTime and full HP, and left on the ground for the carrier to
    /// walk to.
    /// </summary>
    void SpawnFreeBomb()
    {  
        m_spawnedFreeBomb = true;        

        Vector3 pos = CarryObject.transform.position;
        pos.x += 3f;
        var lss = LevelManager.Instance.GetSlotByPos(pos);
        pos.y = lss.gameObject.transform.position.y + 1f;

        m_bomb = GameManager.Instance.SpawnFuseBomb(GameManager.Instance.LAYER_ANTI_BUILDING_BOULDER, pos, 0.15f, Vector3.zero, 0f, Color.red, FuseTime);
        m_bomb.SetHp(m_bomb.StatHp);
        m_bomb.TurnOff();

        TargetAmmo = m_bomb.m_boulder;

        SetStateIdleWithoutAmmo();
    }
    #endregion

    /// <summary>
    /// Generic carrier: every 60 frames while empty-handed it picks the nearest usable ammo, picks
    /// it up, sets TargetSpot 2 units ahead in its last move direction and walks there, then drops
    /// and lights a bomb or throws anything else. This mode has no LoadingCatapult branch, so that
    /// state falls to DEFAULT and returns to idle with ammo.
    /// </summary>
    Vector3 MoveForward_TestAi(Vector3 pos)
    {
        if (CarriedAmmo == null && ((Time.frameCount + m_initFrame) % 60) == 0)
        {
            AcquireTarget();
        }

        // STATE / ANIM INPUTS
        m_stateDuration -= Time.deltaTime;
        UpdateStatePercent();
        
        if (CState == CarrierState.IdleWithoutAmmo)
        {
            // When done
            if (m_stateDuration <= 0f)
            {
                if (TargetAmmo != null)
                {
                    if (InPickupRangeOfAmmo())
                    {
                        SetStatePickingUpAmmo();
                    }
                    else
                    {
                        SetStateWalkingWithoutAmmo();
                    }
                }
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
        }
        else if (CState == CarrierState.IdleWithAmmo)
        {
            // When done
            if (m_stateDuration <= 0f)
            {
                if (TargetCatapult != null)
                {
                    if (InLoadingRangeOfCatapult())
                    {
                        if (TargetCatapult.CanLoad())
                        {
                            SetStateLoadingCatapult();
                        }
                        else
                        {
                            SetStateIdleWithAmmo();
                        }
                    }
                    else
                    {
                        SetStateWalkingWithAmmo();
                    }
                }
                else if (InSpotRange())
                {
                    // A bomb is dropped and lit on the ground; anything else is thrown.
                    if (m_bomb != null)
                    {
                        DropAmmo();
                        SetStateLightFuseGround();
                    }
                    else
                    {
                        SetStateThrowAmmo();
                    }
                }
                else
                {
                    SetStateWalkingWithAmmo();
                }
            }
        }
        
        else if (CState == CarrierState.LightFuseGround)
        {
            
            if (m_stateDurationPerc >= 0.5f && m_litFuse == false)
            {
                if(InPickupRangeOfAmmo())
                {
                    m_litFuse = true;
                    m_bomb.TurnOn();
                }

                // else back off and try things again
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
            else if(m_stateDurationPerc >= 1f)
            {
                // Unlike the bomber modes, after lighting the test carrier walks on empty-handed.
                SetStateWalkingWithoutAmmo();
            }
        }
        else if (CState == CarrierState.PickingUpAmmo)
        {
            if (m_stateDurationPerc >= 0.4f && m_triedPickup == false && IsInterrupted() == false)
            {
                m_triedPickup = true;
                // Try to pick up ammo
                if (CanPickupTargetAmmo(1f))
                {
                    PickupAmmo();
                    if (m_bomb != null)
                    {
                        // A bomb's fuse is switched off once it is in hand.
                        m_bomb.TurnOff();
                    }
                    // Example: at x 4 with last move direction -1, TargetSpot becomes 2.
                    TargetSpot = transform.position.x + m_lastMoveDir * 2;
                }
            }
            // When done
            else if (m_stateDuration <= 0f)
            {
                if (m_isCarryingObject)
                {
                    SetStateIdleWithAmmo();
                }
                else
                {
                    SetStateIdleWithoutAmmo();
                }
            }
        }
        else if (CState == CarrierState.WalkingWithAmmo)
        {
            if (TargetCatapult != null && InLoadingRangeOfCatapult())
            {
                SetStateIdleWithAmmo();
            }
            else if (InSpotRange())
            {
                SetStateIdleWithAmmo();
            }
            else
            {
                pos = Walk(pos);
            }
        }
        else if (CState == CarrierState.WalkingWithoutAmmo)
        {
            if (InPickupRangeOfAmmo())
            {
                SetStateIdleWithoutAmmo();
            }
            else
            {
                pos = Walk(pos);
            }
        }
        else if (CState == CarrierState.ThrowAmmo)
        {
            // The throw happens at half of the 1-second state, after 0.5 seconds.
            if (m_stateDurationPerc >= 0.5f)
            {
                ThrowAmmo();
                SetStateIdleWithoutAmmo();
            }
        }
        else // DEFAULT
        {
            if (m_isCarryingObject)
            {
                SetStateIdleWithAmmo();
            }
            else
            {
                SetStateIdleWithoutAmmo();
            }
        }
        UpdateTargetInfo();

        return pos;
    }

    /// <summary>
    /// Attaches TargetAmmo: caches its FuseBomb if it has one, draws it 9 sorting orders above
    /// Body, marks it carried and records it as CarriedAmmo, after which LateUpateHelper moves it
    /// with CarryObject. Without a target it logs a warning and does nothing.
    /// </summary>
    void PickupAmmo()
    {
        if (TargetAmmo == null)
        {
            Debug.LogWarning("Can't pickup ammo because TargetAmmo is null");
            return;
        }
        FuseBomb fb = TargetAmmo.GetComponent<FuseBomb>();
        if (fb != null)
        {
            m_bomb = fb;
        }

        TargetAmmo.SetSortingDepthAndLayer(Body.sortingOrder + 9, Body.sortingLayerName);
        m_isCarryingObject = true;
        TargetAmmo.ActivateCarried();
        CarriedAmmo = TargetAmmo;
    }

    /// <summary>
    /// Counterpart of PickupAmmo: gives the ammo a 1-second hit delay, moves it back to the
    /// Midground_04 layer at a fresh depth, unmarks it carried and releases its claim. TargetAmmo
    /// is kept so the carrier can come back to it.
    /// </summary>
    void DropAmmo()
    {
        if (m_isCarryingObject == false)
        {
            Debug.LogWarning("Can't drop ammo because not carrying object");
            return;
        }
        if (TargetAmmo == null)
        {
            Debug.LogWarning("Can't drop ammo because TargetAmmo is null");
            return;
        }
        // Relies on CarriedAmmo being set while carrying; PickupAmmo sets it to the same boulder
        // as TargetAmmo.
        CarriedAmmo.SetHitDelay(1.0f);
        CarriedAmmo = null;
        m_isCarryingObject = false;
        TargetAmmo.SetSortingDepthAndLayer(Boulder.GetNextDepth(), "Midground_04");
        TargetAmmo.DeactivateCarried();
        TargetAmmo.ReleaseClaim();
        // Skipped when dead, so a drop from DropStuffOnDeath does not restart the state machine.
        if(IsAlive())
        {
            SetStateIdleWithoutAmmo();
        }
    }

    /// <summary>
    /// Releases the carried ammo like DropAmmo but with a 0.5-second hit delay, toggles any fuse
    /// and passes it to Fling with 200 times the last move direction and a random vector whose x is
    /// -3 to 3 scaled by the negated direction and whose y is 5 to 9.
    /// </summary>
    void ThrowAmmo()
    {
        if (m_isCarryingObject == false)
        {
            Debug.LogWarning("Can't throw ammo because not carrying object");
            return;
        }
        CarriedAmmo.SetHitDelay(0.5f); // 0.5 second throw delay
        m_isCarryingObject = false;
        CarriedAmmo = null;
        TargetAmmo.SetSortingDepthAndLayer(Boulder.GetNextDepth(), "Midground_04");
        TargetAmmo.DeactivateCarried();
        FuseBomb fb = TargetAmmo.GetComponent<FuseBomb>();
        if(fb != null)
        {
            fb.ToggleFuse();
        }
        TargetAmmo.Fling(200f * m_lastMoveDir, new Vector3(-m_lastMoveDir * Random.Range(-3f, 3f), Random.Range(5f, 9f), 0f), 1f);
        TargetAmmo.ReleaseClaim();
    }

    bool InLoadingRangeOfCatapult()
    {
        if (TargetCatapult == null)
            return false;
        // The loading spot is back wheel x + 0.3, measured along x only.
        return (m_distToLoadingSpot <= PickupRange);
    }

    bool InPickupRangeOfAmmo(float fudge = 0f)
    {
        if (TargetAmmo == null)
            return false;
        return (m_distToTarget <= PickupRange + fudge);
    }

    bool InRangeOfSpotForLightingFuse()
    {
        // Example: LightFuseRange 5 and an offset of 1.2 allow lighting within 6.2 of TargetSpot.
        return (m_distToTargetSpot <= LightFuseRange + m_randomLightFuseRange);
    }

    bool InRangeOfMissionSpot()
    {
        // Not a distance: true anywhere at or left of TargetSpot.
        return (transform.position.x <= TargetSpot);
    }

    bool InSpotRange()
    {
        // Uses the general target distance, so what it measures depends on the target
        // UpdateTargetInfo chose.
        return m_distToTarget <= 0.5f;
    }

    /// <summary>
    /// Offsets (delt, target minus self) and absolute distances (dist) cached by UpdateTargetInfo
    /// and read by the range checks and walk helpers; most are x only.
    /// </summary>
    Vector3 m_deltToTarget = Vector3.zero;
    float m_distToCatapult = 0f;
    float m_deltToBackSpot = 0f;
    float m_distToPushingSpot = 0f;
    float m_deltToPushingSpot = 0f;
    float m_deltToCrankingSpot = 0f;
    float m_distToCrankingSpot = 0f;
    float m_distToLoadingSpot = 0f;
    float m_deltToLoadingSpot = 0f;
    float m_distToTarget = 0f;
    float m_distToTargetSpot = 0f;
    float m_deltToFrontSpot = 0f;
    float m_distToFrontSpot = 0f;
    float m_deltToFrontWheel = 0f;
    float m_distToFrontWheel = 0f;
    Vector3 m_deltToCatapult;
    /// <summary>
    /// Recomputes the cache. Catapult spots are x positions relative to its parts: back spot at
    /// back wheel + 1, loading spot at back wheel + 0.3, pushing and cranking spots at crank spot +
    /// 0.1, front spot at front wheel - 1. The general target is the ammo while not carrying, else
    /// the catapult, else TargetSpot at the carrier's own height.
    /// </summary>
    void UpdateTargetInfo()
    {
        if(m_missionComplete)
        {
            // After the mission the target is the carrier itself, so distance checks read zero.
            m_deltToTarget = Vector3.zero;
            m_deltToCatapult = Vector3.zero;
            m_distToTarget = 0f;
            return;
        }
        m_deltToTarget = Vector3.zero;
        
        Vector3 myPos = transform.position;
        Vector3 spotPos = myPos;
        spotPos.x = TargetSpot;
        // The two points differ only in x, so this is the absolute gap between TargetSpot and the
        // carrier's x.
        m_distToTargetSpot = (spotPos - myPos).magnitude;
        if (TargetCatapult != null)
        {

            m_deltToCatapult = TargetCatapult.WheelBack.transform.position - myPos;
            m_distToCatapult = m_deltToCatapult.magnitude;
            m_deltToBackSpot = TargetCatapult.WheelBack.transform.position.x + 1.0f - myPos.x;
            m_deltToPushingSpot = TargetCatapult.CrankSpot.transform.position.x + 0.1f - myPos.x;
            m_distToPushingSpot = Mathf.Abs(m_deltToPushingSpot);
            m_deltToCrankingSpot = TargetCatapult.CrankSpot.transform.position.x + 0.1f - myPos.x;
            m_distToCrankingSpot = Mathf.Abs(m_deltToCrankingSpot);
            m_deltToFrontSpot = TargetCatapult.WheelFront.transform.position.x - 1.0f - myPos.x;
            m_distToFrontSpot = Mathf.Abs(m_distToFrontSpot);
            m_deltToFrontWheel =  TargetCatapult.WheelFront.transform.position.x - 0.0f - myPos.x;
            m_distToFrontWheel = Mathf.Abs(m_deltToFrontWheel);
            m_deltToLoadingSpot = TargetCatapult.WheelBack.transform.position.x + 0.3f - myPos.x;
            m_distToLoadingSpot = Mathf.Abs(m_deltToLoadingSpot);
        }
        if (TargetAmmo != null && m_isCarryingObject == false)
        {
            m_deltToTarget = TargetAmmo.transform.position - myPos;
        }
        else if (TargetCatapult != null)
        {
            m_deltToTarget = TargetCatapult.transform.position - myPos;
        }
        else
        {
            m_deltToTarget = spotPos - myPos;
        }
        m_distToTarget = m_deltToTarget.magnitude;
    }

    /// <summary>
    /// Walks along Forward with no stopping point; m_speedMult is not set here, so the value left
    /// by the last helper applies.
    /// </summary>
    Vector3 WalkToEnd(Vector3 pos)
    {
        pos.x += Time.deltaTime * Speed * m_speedMult * Forward;
        SetLookDir(-Forward);
        return pos;
    }

    /// <summary>
    /// Moves at PushingSpeed toward the back wheel and stops within PickupRange; with a zero x
    /// offset the last direction and multiplier are kept.
    /// </summary>
    Vector3 WalkToCatapult(Vector3 pos)
    {
        if (m_distToCatapult <= PickupRange)
        {
            m_speedMult = 0f;
        }
        else if (m_deltToCatapult.x > 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = 1f;
        }
        else if (m_deltToCatapult.x < 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = -1f;
        }
        pos.x += Time.deltaTime * PushingSpeed * m_speedMult * m_lastMoveDir;
        SetLookDir(-m_lastMoveDir);
        return pos;
    }

    /// <summary>
    /// Same pattern at full Speed, without clamping, so the final step can pass the spot by up to
    /// one frame of movement.
    /// </summary>
    Vector3 WalkToCrankingSpot(Vector3 pos)
    {
        if (m_distToCrankingSpot <= PickupRange)
        {
            m_speedMult = 0f;
        }
        else if (m_deltToCrankingSpot > 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = 1f;
        }
        else if (m_deltToCrankingSpot < 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = -1f;
        }
        
        pos.x += Time.deltaTime * Speed * m_speedMult * m_lastMoveDir;
        SetLookDir(-m_lastMoveDir);
        return pos;
    }

    /// <summary>
    /// Same pattern as WalkToCrankingSpot, aimed at back wheel x + 0.3.
    /// </summary>
    Vector3 WalkToLoadingSpot(Vector3 pos)
    {
        if (m_distToLoadingSpot <= PickupRange)
        {
            m_speedMult = 0f;
        }
        else if (m_deltToLoadingSpot > 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = 1f;
        }
        else if (m_deltToLoadingSpot < 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = -1f;
        }
        pos.x += Time.deltaTime * Speed * m_speedMult * m_lastMoveDir;
        SetLookDir(-m_lastMoveDir);
        return pos;
    }

    /// <summary>
    /// Only ever moves in +x; at or beyond the back spot it stands still, facing as for -x.
    /// </summary>
    Vector3 WalkToBack(Vector3 pos)
    {
        if (m_deltToBackSpot <= 0f)
        {
            m_speedMult = 0f;
            m_lastMoveDir = -1f;
        }
        else if (m_deltToBackSpot > 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = 1f;
        }
        pos.x += Time.deltaTime * Speed * m_speedMult * m_lastMoveDir;
        SetLookDir(-m_lastMoveDir);
        return pos;
    }


    /// <summary>
    /// Only ever moves in -x; at or left of the front spot it stands still.
    /// </summary>
    Vector3 WalkToFront(Vector3 pos)
    {
        if (m_deltToFrontSpot < 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = -1f;
        }
        else if (m_deltToFrontSpot >= 0f)
        {
            m_speedMult = 0f;
            m_lastMoveDir = 1f;
        }
        pos.x += Time.deltaTime * Speed * m_speedMult * m_lastMoveDir;
        SetLookDir(-m_lastMoveDir);
        return pos;
    }

    /// <summary>
    /// Clamps the step so it lands on the pushing spot instead of passing it. Example: 0.05 to go
    /// and a step of 0.1 moves 0.05.
    /// </summary>
    Vector3 WalkToPushingSpot(Vector3 pos)
    {
        float deltToPush = 0f;
        if (m_distToPushingSpot < PickupRange)
        {
            m_speedMult = 0f;
        }
        else if (m_deltToPushingSpot > 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = 1f;
            deltToPush = Time.deltaTime * Speed * m_speedMult * m_lastMoveDir;
            if (deltToPush > m_deltToPushingSpot)
            {
                deltToPush = m_deltToPushingSpot;
            }
        }
        else if (m_deltToPushingSpot < 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = -1f;

            deltToPush = Time.deltaTime * Speed * m_speedMult * m_lastMoveDir;
            if (deltToPush < m_deltToPushingSpot)
            {
                deltToPush = m_deltToPushingSpot;
            }
        }
        pos.x += deltToPush;
        SetLookDir(-m_lastMoveDir);
        return pos;
    }

    /// <summary>
    /// Moves toward the general target along x, stops within half of PickupRange (0.25 by default)
    /// and clamps the last step as WalkToPushingSpot does.
    /// </summary>
    Vector3 Walk(Vector3 pos)
    {
        float walkLeft = PickupRange * 0.5f;
        float deltMove = 0f;
        if (m_distToTarget <= walkLeft)
        {
            m_speedMult = 0f;
        }
        else if (m_deltToTarget.x > 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = 1f;
            deltMove = Time.deltaTime * Speed * m_speedMult * m_lastMoveDir;
            if (deltMove > m_deltToTarget.x)
            {
                deltMove = m_deltToTarget.x;
            }
        }
        else if (m_deltToTarget.x < 0f)
        {
            m_speedMult = 1f;
            m_lastMoveDir = -1f;

            deltMove = Time.deltaTime * Speed * m_speedMult * m_lastMoveDir;
            if (deltMove < m_deltToTarget.x)
            {
                deltMove = m_deltToTarget.x;
            }
        }
        pos.x += deltMove;
        SetLookDir(-m_lastMoveDir);
        return pos;
    }

    /// <summary>
    /// Flips the sprite through localScale.x at most once per 0.5 seconds; calls inside that window
    /// are ignored.
    /// </summary>
    void SetLookDir(float dir)
    {
        if(Time.time < m_lastLookTS)
        {
            return;
        }
        m_lastLookTS = Time.time + 0.5f;
        Vector3 ls = Vector3.one;
        ls.x = dir;
        transform.localScale = ls;
    }
	
	/// <summary>
	/// Sets localScale.x to 1, the facing SetLookDir gives when moving in -x, without the throttle,
	/// and sets m_lastMoveDir to 1.
	/// </summary>
	void LookLeft()
    {
        m_lastMoveDir = 1f;
        Vector3 ls = Vector3.one;
        ls.x = m_lastMoveDir;
        transform.localScale = ls;
    }
    float m_lastLookTS;

    /// <summary>
    /// Walking states have zero duration, so their progress stays 0 and they end only on a branch
    /// condition.
    /// </summary>
    void SetStateWalkingWithAmmo()
    {
        ExitOccupiedSlots();
        SetAnimationInt(ANIM_STATE_WALK_WITH_AMMO);
        SetStateDuration(0f);
        CState = CarrierState.WalkingWithAmmo;
    }

    void SetStateWalkingWithoutAmmo()
    {
        ExitOccupiedSlots();
        SetAnimationInt(ANIM_STATE_WALK_WITHOUT_AMMO);
        SetStateDuration(0f);
        CState = CarrierState.WalkingWithoutAmmo;
    }

    /// <summary>
    /// Idle states last 0.33 seconds before the machine decides again.
    /// </summary>
    void SetStateIdleWithoutAmmo()
    {
        SetAnimationInt(ANIM_STATE_IDLE_WITHOUT_AMMO);
        SetStateDuration(0.33f);
        CState = CarrierState.IdleWithoutAmmo;
    }

    void SetStateIdleWithAmmo()
    {
        SetAnimationInt(ANIM_STATE_IDLE_WITH_AMMO);
        SetStateDuration(0.33f);
        CState = CarrierState.IdleWithAmmo;
    }

    void SetStateLoadingCatapult()
    {
        SetAnimationInt(ANIM_STATE_LOAD_AMMO);
        SetStateDuration(2f);
        CState = CarrierState.LoadingCatapult;
    }

    void SetStatePickingUpAmmo()
    {
        m_triedPickup = false;
        SetAnimationInt(ANIM_STATE_PICKING_UP_AMMO);
        SetStateDuration(1f); // 1 second animation
        CState = CarrierState.PickingUpAmmo;
    }

    /// <summary>
    /// None of the MoveForward_ methods has a LightFuse branch, so this state would fall to
    /// DEFAULT.
    /// </summary>
    void SetStateLightFuse()
    {
        SetAnimationInt(ANIM_STATE_IDLE_WITHOUT_AMMO);
        SetStateDuration(1f);
        CState = CarrierState.LightFuse;
    }

    void SetStateThrowAmmo()
    {
        SetAnimationInt(ANIM_STATE_LOAD_AMMO);
        SetStateDuration(1f);
        CState = CarrierState.ThrowAmmo;
    }

    void SetStateLightFuseGround()
    {
        m_litFuse = false;
        SetAnimationInt(ANIM_STATE_LIGHT_FUSE_GROUND);
        SetStateDuration(1.5f);
        CState = CarrierState.LightFuseGround;
    }

    /// <summary>
    /// Zero marks an untimed state. For timed states progress starts at 1 until UpdateStatePercent
    /// recomputes it at the start of the next call.
    /// </summary>
    void SetStateDuration(float dur)
    {
        m_stateDurationMax = m_stateDuration = dur;
        if (m_stateDurationMax == 0)
        {
            m_stateDurationPerc = 0f;
        }
        else
        {
            m_stateDurationPerc = 1f;
        }
    }

    /// <summary>
    /// Example: a 1-second state with 0.6 left gives 1 - 0.6 = 0.4, the point where a pickup is
    /// tried.
    /// </summary>
    void UpdateStatePercent()
    {
        if (m_stateDurationMax == 0)
        {
            m_stateDurationPerc = 0f;
        }
        else
        {
            m_stateDurationPerc = 1f - Mathf.Clamp01(m_stateDuration / m_stateDurationMax);
        }
    }

    /// <summary>
    /// Snaps carried ammo to CarryObject's position and rotation after movement, so it follows the
    /// hand.
    /// </summary>
    protected override void LateUpateHelper()
    {
        if (m_isCarryingObject && TargetAmmo != null)
        {
            TargetAmmo.transform.position = CarryObject.transform.position;
            TargetAmmo.transform.rotation = CarryObject.transform.rotation;
        }
    }
    /// <summary>
    /// Releases the Operator claim so another loader can take the catapult.
    /// </summary>
    protected override void PreDestroyCleanup()
    {
        if (TargetCatapult != null)
        {
            TargetCatapult.Operator = null;
            TargetCatapult = null;
        }        
    }
    /// <summary>
    /// Left empty, so the walk animation does not change with HP.
    /// </summary>
    protected override void UpdateWalkAnimationFromHp()
    {

    }
}
