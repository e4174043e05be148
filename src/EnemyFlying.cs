using UnityEngine;

/// <summary>
/// Enemy Flying
/// </summary>
public class EnemyFlying : Enemy 
{
    public string FlyAnimTrigger = "Flying";
    
    public float ElevationMaxSpeed = 2f;

    // The YOffset parameters drive a Sine wave to make the movement dynamic.
    public float YOffsetTime;   // The time variable used by the Sine function
    public float YOffsetFrequency = 3;  // The frequency of the Sine wave
    public Vector2 YOffsetFrequencyVariance = new Vector2( 1, 1);   // Allows the frequency to be randomized at the start.
    public float YOffsetAmplitude = 1;  // Amplitude which can be modified in the component, or randomized at start
    public Vector2 YOffsetAmplitudeVariance = new Vector2(1, 1);    // Used for randomization of the amplitude
    public float RedirectFactor = 4;
    public HitModifier Rider;
    // The bomb carrying variables are used if the enemy_flying is loaded with a bomb.
    public string BombAmmoPrefab;   // Type of bomb
    public Boulder CarriedAmmo; // The Boulder/Fuse Bomb itself
    private FuseBomb m_bomb;    // Same object as above, only typed specifically. Used because fuse bombs have special properties
    public bool m_isCarryingObject; // just in case you want to check this separate from CarriedAmmo != null
    public GameObject CarryObject;  // Position where the ammo is attached
    //
    // Shooting
    //
    public string AmmoPrefab = "BoulderFireball";
    public float ProjectileRadius = 0.2f;
    public float ChargeCooldown = 2f;
    public float ChargeUpTime = 3f;
    public AnimationCurve ChargeUpScaleCurve = AnimationCurve.Linear( 0f, 0f, 1f, 1f);
    public Vector2 FlyTimeAtStart = new Vector2( 5f, 10f);
    public Vector2 FlyTimeAfterStart = new Vector2( 5f, 10f);
    public Vector2 ShootPowerRange = new Vector2( 8f, 11f);
    public Vector2 ShootAngleVariance = new Vector2( 0f, 15f);
    public float ShootWildOffset = 25f;
    public float ShootAngleOffset = 65f;
    public float ShootGravityScale = 1f;
    public float ShootVelocityScale = 1f;
    public float ShootWildVelocityScale = 0.1f;
    public GameObject EnergyBall;   // Animates during the Fireball charge up
    //
    // State variables
    //
    private float m_flyTime;    // If m_flyTime is greater than 0, the enemy will fly toward the castle
    private float m_chargeUpTime;   // After m_flyTime is spent, the enemy will charge the fireball until m_chargeUpTime is 0
    private float m_chargeCooldown; // The enemy will not charge for a while after each fireball
    private float m_YOffsetFrequency;   // Randomized frequency per each enemy
    private float m_YOffsetAmplitude;   // Randomized amplitude per each enemy
    private float m_sinOffset;  // Base height that the Sine wave is added to
    private bool m_shootWild;   // Used to tell the shooting function whether to shoot at a randomized target angle
    private float m_chargePercent;  // closer to 1 means closer to ball going into the air. Mostly used to track whether the enemy is charging or not (0 = not charging at all).
    private float m_glideSpeed; // Allows the enemy to slow down slightly while charging up or cooling down.
    public Vector3 VelocityWhenFrozen;  // Allows the enemy to fall to the ground below during a powerup effect.
    private bool m_hitGround;
    private float eleDeltRate;
    private float m_levelGroundElevationOffset;
    //
    // Flight properties
    //
    public enum FlightMode
    {
        SineMove,       // Owlman style of movement
        HoverOverGround,    // Level center movement - hover at a certain height above the ground
        SinePlusGround  // Sine movement around a height above the ground
    };

    // It tells UpdateMove how to control the Y position of the enemy.
    FlightMode flightMode = FlightMode.SinePlusGround;
    private float eleDeltMax = 4f;
    public float m_sinOffsetTarget; // The target for m_sinOffset
   
    //
    // Methods
    //
    // Initialize the object
    protected override void Init()
    {
        m_goal = -9f;	// Flying enemies terminate their run on the left.
        ResetFlyTime( true);    // FlyTimeAtStart allows for a dynamic approach arc at the start of the level.
        m_chargeUpTime = 0f;    // No fireballs on entry
        m_chargeUpTime = 0f;
        m_chargePercent = 0f;
        m_glideSpeed = 1f;          // Normal glide speed, which can be temporarily reduced while shooting
        m_levelGroundElevationOffset = LevelManager.Instance.CurrentLevelInfo.FlyingElevationOffset;
        if( EnergyBall != null)
        {
            EnergyBall.gameObject.SetActive( false);    // The fireball object is not displayed at start.
        }
        if( Rider != null)
        {
            // Removing the handler before adding it keeps one subscription even when Init runs
            // more than once on a reused object.
            Rider.OnKilled -= OnKilledRider;    // Removing earlier copies of the listener method. 
            Rider.OnKilled += OnKilledRider;
        }
        m_hitGround = false;
        // This is overwritten by Freeze before it is ever used for falling.
        VelocityWhenFrozen = Vector3.one;   // Initialization of the falling vector; values are set in the Freeze function
        // Random phase keeps enemies spawned together from bobbing in step.
        YOffsetTime = Random.Range( 0f, 60f);   // The time is initialized randomly so that each object will fly a random arc.
        m_YOffsetAmplitude = YOffsetAmplitude * Random.Range( YOffsetAmplitudeVariance.x, YOffsetAmplitudeVariance.y);  // The amplitude multiplies the y result of the Sine function.
        m_YOffsetFrequency = YOffsetFrequency * Random.Range( YOffsetFrequencyVariance.x, YOffsetFrequencyVariance.y);  // The frequency is randomized similar to the amplitude.

        m_animator.Play("EnemyFly");
        
        Respawn();
    }
    // This is a flying monster, so the blast will apply horizontal and vertical knockbacks.
    public override void BlastOff( Vector3 blastVector)
    {
        GameConfig gameConfig = GameManager.Instance.Config;
        ApplyKnockback( blastVector * 0.007f, gameConfig.KnockbackDurFlying);
        SetDamageVector( blastVector);
    }
    // Used by blast-off code
    public override bool UseUpwardBlastOff()
    {
        return false;
    }
    // The flytime is the amount of time that an enemy moves toward the castle before charging.
    private void ResetFlyTime( bool startFlyTime = false)
    {
        if( startFlyTime)
        {
            m_flyTime = Random.Range( FlyTimeAtStart.x, FlyTimeAtStart.y);
        }
        else
        {
            m_flyTime = Random.Range( FlyTimeAfterStart.x, FlyTimeAfterStart.y);
        }
        
    }
    // After the enemy sends its fireball, it will wait for some amount of time before charging again.
    private void ResetCooldown()
    {
        // The cooldown is ChargeCooldown scaled by a random factor between 0.75 and 1.25.
        m_chargeCooldown = ChargeCooldown * Random.Range( 0.75f, 1.25f);
    }
    // The charge time is scaled randomly.
    private void ResetChargeUpTime()
    {
        m_chargeUpTime = ChargeUpTime * Random.Range( 0.75f, 1.25f);
    }
    // Self-explanatory
    private void Misfire()
    {
        m_shootWild = true;
        Shoot();
        m_shootWild = false;
    }
    // This function is the means for sending a fireball to the castle.
    private void Shoot()
    {
        VFXManager.Instance.Spawn( "ImpactDeflect", EnergyBall.transform.position, Vector3.one, 0, 0.5f, 1);
        m_chargePercent = 0f;
        m_chargeUpTime = 0f;
        ResetCooldown();
        Vector3 pos = EnergyBall.transform.position;    // This is the starting point of the fireball
        float angle = 0;    // Throw angle of the enemy
        // A level multiplier of 0 is treated as unset and falls back to 1.
        float levelVelMultiplier = LevelManager.Instance.CurrentLevelInfo.ShootSpeedMultiplier != 0 ? LevelManager.Instance.CurrentLevelInfo.ShootSpeedMultiplier : 1; // Ordinarily 1, but can vary per level.
        float force = Random.Range( ShootPowerRange.x, ShootPowerRange.y) * levelVelMultiplier;
        float forward = Forward;    // The direction of the sprite (left or right)
        // If TargetMode is TargetGround, the enemy will shoot at a particular angle. Otherwise it aims at a random height at the castle.
        if( LevelManager.Instance.CurrentLevelInfo.TargetMode == TargetMode.TargetGround)
        {
            float angleOffset = forward > 0 ? Random.Range( ShootAngleVariance.x, ShootAngleVariance.y) : -Random.Range( ShootAngleVariance.x, ShootAngleVariance.y);
            // Add the target-direction angle
            angle = forward > 0 ? ShootAngleOffset : 180 - ShootAngleOffset;
            // Skew the target angle by a random amount derived from the ShootAngleVariance
            angle += angleOffset;
        }
        else
        {
            float yRange = Random.Range( 0f, 10f); // Target height is chosen between 0 and 10 on the Y axis.
            // The target x is 13.5 units to the left of the shot origin, at a random height
            // between 0 and 10.
            Vector3 toTarget = new Vector3( pos.x + -13.5f, yRange, 0) - pos;
            angle = Mathf.Atan2( toTarget.y, toTarget.x) * Mathf.Rad2Deg; // this computes the angle to target
        }
        // When shooting wild, the enemy shoots forward of the sprite by a fixed amount, using the ShootWildOffset parameter
        if( m_shootWild)
        {
            // A wild shot flies at 10% of normal force by default, so it lands short.
            force *= ShootWildVelocityScale;
            angle += forward > 0 ? ShootWildOffset : -ShootWildOffset;      // Shoot forward of the sprite by a set amount.
        }
        Boulder boulder = GameManager.Instance.SpawnBoulder( GameManager.Instance.LAYER_ANTI_BUILDING_BOULDER, pos, ProjectileRadius, Vector3.zero, 0, 0f, AmmoPrefab, false, 3f);
        // With hp 1, a single hit destroys the projectile.
        boulder.SetHp( 1);  // So that the fireball can be destroyed with a sling
        boulder.Prime();
        float rad = Mathf.Deg2Rad * angle;
        Vector3 vel = new Vector3( Mathf.Cos( rad) * force, Mathf.Sin( rad) * force);   // Initial velocity of the projectile
        boulder.SetHitDelay( 0.25f);
        if( m_shootWild)
        {
            // A wild shot uses air factor 1 and unscaled velocity, while an aimed shot uses 0 and
            // ShootVelocityScale.
            boulder.Fling( -200f, vel, 1);
        }
        else
        {
            boulder.Fling( -200f, vel * ShootVelocityScale, 0);
        }
        boulder.ActivateExplodeOnContact();
        AudioManager.PlayShoot();

    }
    // Main Update method for this enemy
    protected override void UpdateMove()
    {


        Vector3 pos = transform.position;   // The current position of the enemy
        if( !IsFrozen())
        {
            if( EnergyBall != null)     // The glide speed varies while fireballs are charged and not charged
            {
                if( m_flyTime > 0f)
                {
                    // A lerp factor of 0.005 per frame makes speed changes gradual and dependent
                    // on the frame rate.
                    m_glideSpeed = Mathf.Lerp( m_glideSpeed, 1f, 0.005f);   // Return to normal speed
                }
                else
                {
                    m_glideSpeed = Mathf.Lerp( m_glideSpeed, 0, 0.005f);    // Slow down to zero
                }
                if( m_flyTime > 0f)
                {
                    // Fly time only counts down once the enemy is left of x = 9, which is where it
                    // spawns. Time spent offscreen before entering does not count.
                    if( pos.x < 9f)
                    {
                        m_flyTime -= Time.deltaTime;

                    }
                    if( m_flyTime <= 0f)
                    {
                        ResetChargeUpTime();    // The enemy will begin charging the fireball
                    }
                }
                else if( m_chargeUpTime > 0f)
                {
                    m_chargeUpTime -= Time.deltaTime;
                    // Progress runs from 0 at the start of the charge to 1 at launch; for example,
                    // with ChargeUpTime 3 and 0.75 s left, percent is 1 - 0.25 = 0.75. The Clamp01
                    // keeps it in range when the randomized charge time exceeds ChargeUpTime.
                    float percent = m_chargePercent = 1f - Mathf.Clamp01(m_chargeUpTime / ChargeUpTime);    // The amount of charge is kept as a percent ratio
                    float evalScale = ChargeUpScaleCurve.Evaluate( percent);    // This allows the size of the fireball to increase with time
                    EnergyBall.transform.localScale = new Vector3( evalScale, evalScale, evalScale);
                    if( m_chargeUpTime <= 0f)
                    {
                        Shoot();    // Launch the fireball
                    }
                }
                else if( m_chargeCooldown > 0f)     // Once the shot is sent, this cycle is used to wait for the next charge cycle
                {
                    m_chargeCooldown -= Time.deltaTime;
                }
                else
                {
                    ResetFlyTime();
                }
                pos.x -= ( Time.deltaTime * Speed * m_glideSpeed);
                // The ball is shown only while a charge is in progress; the cooldown and fly
                // phases hide it.
                EnergyBall.gameObject.SetActive( m_chargeUpTime > 0);   // The ball will be visible only when the charge timer is active
            }
            else
            {
                pos.x -= ( Time.deltaTime * Speed); // If there is no EnergyBall, then the enemy will just fly forward
            }
			
			// These resets run every unfrozen frame, so the next freeze starts a fresh fall.
			m_animator.speed = WalkSpeed;
            m_hitGround = false;
            m_fallDuration = 0f;
            ResetFallVectors();
        }
        else    // The enemy is frozen and falls
        {
            // Once grounded, a frozen enemy stays put and does no further raycasts, which keeps
            // DoFallDamage from firing again on later frames.
            if( m_hitGround)
            {
                return;
            }
            VelocityWhenFrozen.y += Time.deltaTime * GameManager.Instance.Config.FlyingEnemyFreeFall;   // Acceleration due to gravity

            pos += VelocityWhenFrozen * Time.deltaTime;
            // The sine base follows the fall, so the enemy keeps the lower height when it
            // unfreezes instead of snapping back to its old one.
            m_sinOffset += VelocityWhenFrozen.y * Time.deltaTime;
            
            transform.position = pos;
       
            m_animator.speed = 0f;
            TickFallDuration();
            // See if we have hit the ground.
            RaycastHit2D hitResult = Physics2D.Raycast( Body.transform.position, Vector2.up, 1000, LayerMask_Ground);
            if( hitResult.collider != null)
            {
                m_hitGround = true;
                DoFallDamage( hitResult.point);
            }
            return;
        }

        if (flightMode == FlightMode.SineMove)
        {
            // Add an oscillating value to the y-component of the enemy position.
            YOffsetTime += Time.deltaTime;

            float y = Mathf.Sin( YOffsetTime * m_YOffsetFrequency) * m_YOffsetAmplitude;
            // The base height moves toward its target at no more than recovery units per second,
            // and is clamped so it does not overshoot.
            float offset = m_sinOffsetTarget - m_sinOffset;
            float recovery = GameManager.Instance.Config.FlyingEnemyElevationRecovery;
            float recoveryEvent = recovery * Time.deltaTime;
            if( offset > 0)
            {
                if( recoveryEvent > offset) recoveryEvent = offset;
                m_sinOffset += recoveryEvent;
            }
            else
            {
                if( recoveryEvent > -offset) recoveryEvent = -offset;
                m_sinOffset -= recoveryEvent;
            }           
            pos.y = m_sinOffset + y;
            transform.position = pos;

        }
        else if (flightMode == FlightMode.SinePlusGround)
        {
            // Sine wave moves toward a set value -- sinOffsetTarget -- at a limited rate
            YOffsetTime += Time.deltaTime;
            float y = Mathf.Sin(YOffsetTime*m_YOffsetFrequency) * m_YOffsetAmplitude;

            Vector2 groundPtWorld = GroundPointWorld();
            float groundPtToPivot = -GroundPointLocal().y;
            RaycastHit2D hitUp = Physics2D.Raycast(groundPtWorld, Vector2.up, 1000, LayerMask_Ground);
            RaycastHit2D hitDown = Physics2D.Raycast(groundPtWorld, Vector2.down, 1000, LayerMask_Ground);

            // The fallback is the current height plus the offset, used when neither ray hits
            // ground.
            float targetHeight = pos.y + m_levelGroundElevationOffset;
            if (hitUp.collider != null)
            {
                // The upward hit is checked first, so when the ground point is buried the enemy
                // rises above the surface over it.
                targetHeight = hitUp.point.y + groundPtToPivot + m_levelGroundElevationOffset;
            }
            else if (hitDown.collider != null)
            {
                targetHeight = hitDown.point.y + groundPtToPivot + m_levelGroundElevationOffset;
            }

            m_sinOffsetTarget = targetHeight;

           float offset = m_sinOffsetTarget - m_sinOffset;
            float recovery = GameManager.Instance.Config.FlyingEnemyElevationRecovery;

            float recoveryEvent = recovery * Time.deltaTime;
            if( offset > 0)
            {
                if( recoveryEvent > offset) recoveryEvent = offset;
                m_sinOffset += recoveryEvent;
            }
            else
            {
                if( recoveryEvent > -offset) recoveryEvent = -offset;
                m_sinOffset -= recoveryEvent;
            }           
            pos.y = m_sinOffset + y;	// combine sine component with the base height
            transform.position = pos;
        }
        else if (flightMode == FlightMode.HoverOverGround)
        {
            // Hover at a set elevation above the ground
            Vector2 groundPtWorld = GroundPointWorld();
            float groundPtToPivot = -GroundPointLocal().y;
            RaycastHit2D hitUp = Physics2D.Raycast(groundPtWorld, Vector2.up, 1000, LayerMask_Ground);
            RaycastHit2D hitDown = Physics2D.Raycast(groundPtWorld, Vector2.down, 1000, LayerMask_Ground);

            float targetHeight = pos.y + m_levelGroundElevationOffset;
            if (hitUp.collider != null)
            {
                targetHeight = hitUp.point.y + groundPtToPivot + m_levelGroundElevationOffset;
            }
            else if (hitDown.collider != null)
            {
                targetHeight = hitDown.point.y + groundPtToPivot + m_levelGroundElevationOffset;
            }

            float kAirMonsterEaseOutFriction = 0.6f;
            float kAirMonsterEaseOut = 0.95f;

            // Vertical speed decays by 5% per frame before reversing, then accelerates at 0.6 per
            // second squared, capped at eleDeltMax, which is 4.
            if( pos.y > targetHeight)
            {
                // creature is too high; drop
                if(eleDeltRate > 0.01f)
                    eleDeltRate *= kAirMonsterEaseOut;
                else
                {
                    eleDeltRate -= kAirMonsterEaseOutFriction * Time.deltaTime;

                    if (eleDeltRate < -eleDeltMax)
                        eleDeltRate = -eleDeltMax;
                }

                pos.y += eleDeltRate * Time.deltaTime;
            }
            else
            {
                // creature is too low; rise
                if( eleDeltRate < -0.01f)
                    eleDeltRate *= kAirMonsterEaseOut;
                else
                {
                    eleDeltRate += kAirMonsterEaseOutFriction * Time.deltaTime;

                    if( eleDeltRate > eleDeltMax)
                        eleDeltRate = eleDeltMax;
                }

                pos.y += eleDeltRate * Time.deltaTime;
            }

            transform.position = pos;
        }

        // The enemy is removed once it has passed its goal.
        if( ( Forward < 0 && pos.x < m_goal) || ( Forward > 0 && pos.x > m_goal))
        {
            m_doDamage = !IsAlly;
            Destroy();
        }

        // Drop the carried ammo once the enemy reaches the castle.
        if( ( CarriedAmmo != null) && ( pos.x < LevelManager.Instance.Castle.transform.position.x + 0.5f))
        {
           DropAmmo( true);
        }
    }
    // Knockback moves the Sine wave base instead of the Y position directly
    protected override void UpdateKnockbackForce()
    {
        // Hover mode uses the standard knockback. The other modes push the sine base instead,
        // because their y position is recomputed from that base every frame.
        if (flightMode == FlightMode.HoverOverGround)
        {
            base.UpdateKnockbackForce(); // super
        }
        else
        {   if( m_knockbackTimer > 0)
            {
                m_knockbackTimer -= Time.deltaTime;

                // Knockback strength falls off over its duration along the dropoff curve, with
                // time normalized from 1 down to 0.
                float normalized = Mathf.Clamp01(m_knockbackTimer/ m_knockbackDur);
                float eval = GameManager.Instance.ImpactForceDropoffCurve.Evaluate(normalized);
                float power = eval * m_knockbackMag;

                Vector3 pos = transform.position;
                Vector3 shiftFactor = m_knockbackDir * power;

                pos.x += shiftFactor.x;
                m_sinOffset += shiftFactor.y;
                transform.position = pos;
            }
        }
    }
    // Standard freeze call
    public override void Freeze( float duration)
    {
        if( m_state == State.Dying)
        {
            return;
        }
        // Repeated freezes add their durations together.
        m_freezeCooldown += duration;
        VelocityWhenFrozen = Vector3.zero;
        // A frozen enemy starts falling with its flight speed as horizontal velocity and no
        // vertical velocity.
        VelocityWhenFrozen.x = -Speed;
    }
    // Hides the fireball, plays the death animation and drops any carried ammo
    protected override void DoDeathAnimation()
    {
        if( EnergyBall != null)
        {
            EnergyBall.gameObject.SetActive( false);
        }
        if( m_dissolver != null && DissolveOnDeath)
        {
            m_dissolver.FadeOut( DEATH_FADE_DUR, 1);
            SetAnimationTrigger( "Exploded");
        }
        else if( ExplodeOnDeath)
        {
            // Zeroing both knockback values stops any pending knockback movement during the
            // explode animation.
            m_knockbackTimer = m_knockbackDur = 0;
            m_animator.SetTrigger( "Exploded");
        }
        else
        {
            m_animator.SetTrigger( "Killed4");
        }

        if( CarriedAmmo != null)
        {
            DropAmmo( false);
        }

    }
    // An animation swap for non-death conditions
    protected override void SetMovementAnimation()
    {
        m_animator.SetTrigger( FlyAnimTrigger);
    }
    // Resets the enemy's flight state and spawns its carried ammo
    protected override void Respawn()
    {
        // The base height and its target start equal, so elevation recovery has nothing to correct
        // on the first frame. For example, a ground point at local y = -2 gives a base height
        // between 1.4 and 2.0.
        m_sinOffset = m_sinOffsetTarget = -GroundPointLocal().y * Random.Range( 0.7f, 1.0f);    // The base height is proportional to the local coordinate of the ground point
        UpdateSpriteDepth();
        m_doDamage = false;
        EnableColliders();
        // A respawned enemy always starts with hp 2.
        hp = 2;
        
        m_state = State.Moving; // In flight at spawn time
        // The spawn position is at x = 9 plus the level spawn offset, at a random height between
        // 2.5 and 3.5.
        transform.position = m_prevPos = new Vector3( 9f + m_levelSpawnOffset, Random.Range( 2.5f, 3.5f), 0f);
        if( !string.IsNullOrEmpty(BombAmmoPrefab))
        {
            // Only the exact name "FuseBomb" spawns a fuse bomb; any other non-empty name is
            // spawned as a boulder prefab.
            if( BombAmmoPrefab == "FuseBomb")
            {
                SpawnFreeFuseBomb();
            }
            else
            {
                SpawnFreeBoulder();
            }
        }
    }
    // A frozen enemy is not killed until it hits the ground; ice damage never kills it
    protected override void DeathCheck( DamagedBy kb = DamagedBy.Unknown)
    {
        // While frozen and still airborne, or when hurt by ice, hp is pinned at 1 so the enemy
        // survives until it lands. The fall then kills it through the ground hit.
        if ( (IsFrozen() && !m_hitGround) || kb == DamagedBy.Ice)
        {
            hp = 1;
            return;
        }

        if( IsFrozen())
        {
            VFXManager.Instance.CreateDebrisExplosion("Debris_IceCube", transform.position, Vector2.zero, GameManager.Instance.Config.DebrisCount, 1f, 0f);
        }
        else
        {
            VFXManager.Instance.CreateDebrisExplosion(GetDebrisKeyFromType(spewDebrisType), transform.position, Vector2.zero, GameManager.Instance.Config.DebrisKillImpactCount, GameManager.Instance.Config.DebrisKillImpactScale, 0f);
        }
        Killed( kb);
    }
    protected override void TookDamage( int damage, DamagedBy db)
    {
    }
    // Cancels a fireball that is being charged
    public override void CancelCharge()
    {
        if( !IsAlive())
        {
            return;
        }            
        // Only a charge that is in progress is cancelled, and cancelling starts a cooldown just as
        // a shot does.
        if( m_chargePercent > 0)
        {
            VFXManager.Instance.Spawn( "ImpactDeflect", EnergyBall.transform.position, Vector3.one * 0.5f, -45, 0.5f, 1);
            m_chargePercent = 0;
            m_chargeUpTime = 0;
            ResetCooldown();
        }
    }
    // The feet of a flying enemy are at its actual position.
    protected override Vector3 FeetPoint() {
        return transform.position;
    }
    // The next two methods give the ground point used to keep air monsters a certain distance above the ground.
    protected Vector3 GroundPointWorld()
    {
        return GroundPoint.transform.position;
    }

    protected Vector3 GroundPointLocal()
    {
        return GroundPoint.transform.localPosition;
    }

    protected override bool ShouldDoSplat()
    {
        // A splat plays only when the enemy was killed by falling.
        return killedBy == DamagedBy.Falling;
    }
    // Overrides a base method to make this enemy neutral for flag capture
    protected override void CheckEnemyEnemyFlagCapture()
    {
    }
    // This method keeps the carried ammo attached to the carry point
    protected override void LateUpateHelper()
    {
        if( m_isCarryingObject && CarriedAmmo != null)
        {
            CarryObject.SetActive( true);
            CarriedAmmo.transform.position = CarryObject.transform.position;
            CarriedAmmo.transform.rotation = CarryObject.transform.rotation;
        }
        else if( CarryObject != null)
        {
            CarryObject.SetActive( false);
        }
    }
    private void SpawnFreeFuseBomb() {
        Vector3 pos = CarryObject.transform.position;
        int scaler = Random.Range( 0, 3);
        float r = 0.12f;
        float lifespan = 1000f;
        m_bomb = GameManager.Instance.SpawnFuseBomb( GameManager.Instance.LAYER_BOULDER_TRIGGER, pos, r, Vector3.zero, 0f, Color.red, lifespan, true, 0f, "FuseBomb", false);
        m_bomb.TurnOn();
        CarriedAmmo = m_bomb.m_boulder;
        // The ammo is sorted 9 above the body so it draws in front of the carrier.
        CarriedAmmo.SetSortingDepthAndLayer(Body.sortingOrder + 9, Body.sortingLayerName);
        m_isCarryingObject = true;
        CarriedAmmo.ActivateCarried();
        CarriedAmmo.SetLifespan( lifespan);
        CarriedAmmo.SetHp( 10);
        // Claiming ties the ammo to this enemy until the claim is released in DropAmmo.
        CarriedAmmo.Claim( gameObject);
    }

    private void SpawnFreeBoulder() {
        Vector3 pos = CarryObject.transform.position;
        int scaler = Random.Range( 0, 3);
        float r = 0.2f;
        CarriedAmmo = GameManager.Instance.SpawnBoulder( GameManager.Instance.LAYER_ANTI_BUILDING_BOULDER, pos, r, Vector3.zero, 0f, 0f, BombAmmoPrefab, false, 1f);
        CarriedAmmo.SetSortingDepthAndLayer(Body.sortingOrder + 9, Body.sortingLayerName);
        m_isCarryingObject = true;
        CarriedAmmo.ActivateCarried();
        CarriedAmmo.SetLifespan(1000);
        CarriedAmmo.SetHp(10);
        CarriedAmmo.Claim(gameObject);
    }

    private void DropAmmo( bool droppedOnPurpose = false) {
        // Guards against a second drop, for example death after the rider has already released the
        // ammo.
        if (!m_isCarryingObject) {
            Debug.LogWarning ("Can't drop ammo because not carrying object");
            return;
        }

        // A fuse bomb gets a 3-second fuse when released, whatever its settings were while it was
        // carried.
        if ((m_bomb != null)) {
            m_bomb.SetFuseDuration( 3f);
            m_bomb.TurnOn();
        }

        // The fling direction is opposite to the sign of the horizontal velocity.
        float dir = Velocity.x < 0 ? 1f : -1f;
        // Velocity is divided by deltaTime, which turns it into a per-second rate before the ammo
        // is flung.
        Vector2 vel = Velocity / Time.deltaTime;
        float airFactor = 1f;
        CarriedAmmo.SetHitDelay( 0.25f);
        CarriedAmmo.SetSortingDepthAndLayer(Boulder.GetNextDepth(), "Midground_04");
        CarriedAmmo.DeactivateCarried();
        CarriedAmmo.ReleaseClaim();
        if( droppedOnPurpose)
        {	// activate as DANGER
            CarriedAmmo.Prime();
            CarriedAmmo.ActivateExplodeOnContact();
            // A purposeful drop near the castle uses a smaller air factor than the default of 1.
            airFactor = 0.3f;
        }
        // A fuse bomb, or ammo released by death or a killed rider, moves to the boulder trigger
        // layer. Deliberately dropped boulders keep their anti-building layer.
        if ((m_bomb != null) || !droppedOnPurpose) {
            CarriedAmmo.SetTriggerLayer (GameManager.Instance.LAYER_BOULDER_TRIGGER);
        }


        CarriedAmmo.Fling (dir * Random.Range (400f, 500f), vel, airFactor);
        // Every reference to the ammo is cleared, so the drop runs only once and the LateUpdate
        // helper stops pinning it to the carry point.
        m_bomb = null;
        CarriedAmmo = null;
        m_isCarryingObject = false;
    }
    // Destroys the carried ammo when the enemy is removed without doing damage
    protected override void PreDestroyCleanup()
    {
        // The ammo is destroyed only when the enemy leaves without dealing damage. When damage is
        // dealt, DoDamageOnExit has already consumed the ammo.
        if( CarriedAmmo != null && !m_doDamage)
        {
            HitResult result = new HitResult();
            // The ammo takes 1000 points of damage, which is enough to kill it given the hp of 10
            // set when it is spawned.
            result.TypeBasic = -1000;
            CarriedAmmo.DeltaHp( -1000, result, DamagedBy.Basic);

            CarriedAmmo = null;
            m_bomb = null;
        }
    }    
    // Applies the enemy's damage, plus that of its carried ammo, when it exits
    public override void DoDamageOnExit()
    {
        // Castle damage is the enemy's remaining hp plus the ammo's damage. For example, hp 2 and
        // ammo worth 3 gives 5.
        int totalDamage = hp;


        if (CarriedAmmo != null)
        {
            CarriedAmmo.DestroyCarried();
            // A fuse bomb reports its own exit damage; any other carried boulder uses its
            // DamageToHero value.
            int carriedAmmoDamage = m_bomb != null ? m_bomb.DamageOnExitValue() : CarriedAmmo.DamageToHero;
            Debug.Log( "carriedAmmoDamage: " +carriedAmmoDamage);
            totalDamage += carriedAmmoDamage;
            
            CarriedAmmo = null;
            m_bomb = null;
        }

        LevelManager.Instance.DoDamage(totalDamage);
    }    
    // Called when the Rider is killed
    public void OnKilledRider()
    {
        if( CarriedAmmo != null)
        {
            DropAmmo( false);
        }

        // A very long fly time keeps the enemy out of the charge cycle after its rider dies, so it
        // effectively stops shooting.
        m_flyTime = 1000;

        // CancelCharge is called after the fly time is set, so the cooldown it starts never leads
        // to a new charge.
        CancelCharge();
    }
    protected override void UpdateWalkAnimationFromHp()
    {
    }

}
