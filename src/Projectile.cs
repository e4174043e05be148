/*
 * Simulates one pooled arrow projectile from launch until it returns to the pool. Shoot sets its
 * damage, sprites and VFX from an ArrowType and launches it. Each Update then applies gravity,
 * moves it and calls CheckHits, which raycasts the segment travelled this frame against ground and
 * cave layers, and otherwise against the shooter's layer mask. The result decides whether the
 * projectile sticks, pierces on, deflects, explodes or hides, and hero shots are reported as hit
 * or missed once per shot. While grounded, Update counts m_groundedCooldown down, fades the
 * sprites over the last FADE_DUR seconds and then calls Recycle, which hands the object back
 * through PrefabManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Instances are reused after Recycle, so every per-shot field has to be put back in ResetProj.
/// Shoot runs ResetProj before it activates the object, and any new per-shot state needs a reset
/// line there too.
/// </summary>
public class Projectile : MonoBehaviour
{
    /// <summary>
    /// Basic is pinned to 0 and the other members take consecutive values in declaration order, so
    /// reordering or inserting members changes their integer values.
    /// </summary>
    public enum ArrowType
    {
        Basic = 0,
        Bomb,
        Multi,
        Burst,
        Pierce,
        Blunt,
        Slice,
        Fire,
        Ice,
        Poison,
        Cure,
        Dark,
        Light,
        Shock,
        PoisonGlob,
    }

    /// <summary>
    /// ActivateVFX deactivates everything in VFXGroupAll and then activates only the group that
    /// matches the arrow type. An object is hidden between shots only if it is also listed in
    /// VFXGroupAll.
    /// </summary>
    public GameObject[] VFXGroupFire;
	public GameObject[] VFXGroupIce;
	public GameObject[] VFXGroupAll;
    public GameObject[] VFXGroupPierce;
    public GameObject[] VFXGroupBomb;
    public GameObject[] VFXGroupShock;
    public GameObject[] VFXGroupPoison;
    public GameObject[] VFXGroupPoisonGlob;

    /// <summary>
    /// ResetProj sets this to a fixed layer and a rotating depth. SetHost moves it onto the host
    /// body's layer, just above the body, once the projectile is stuck in an enemy.
    /// </summary>
    public SortingGroup     SortingGroup;
    /// <summary>
    /// World units per second. Update adds Gravity to y each frame and turns the transform to face
    /// this direction, and Deflect scales it and flips its y upward.
    /// </summary>
    public Vector3          Velocity;
    /// <summary>
    /// Shown while flying. StickIn swaps it for ProjStuckSprite, and HideThenRecycle turns both
    /// off.
    /// </summary>
    public SpriteRenderer   ProjSprite;
    public SpriteRenderer   ProjStuckSprite;
    public VFXFireAnimator  Fire;
    public VFXFireAnimator  PoisonBall;
    /// <summary>
    /// Extra renderers that fade together with the two main sprites and are reset to white in
    /// ResetProj.
    /// </summary>
    public SpriteRenderer[] Sprites;
    /// <summary>
    /// Added to Velocity.y every frame, scaled by Time.deltaTime. Negative values pull the
    /// projectile down.
    /// </summary>
    public float Gravity = -9.8f;

	/// <summary>
	/// Damage carried by this shot. InitInfo rebuilds it per shot from the arrow type and upgrade
	/// values, and it is fed to HitModifier.Calculate, to lightning strikes and to non-bomb blasts.
	/// </summary>
	public DamageInfo Info;
	/// <summary>
	/// Enemy the projectile is stuck in, or null. Change it only through SetHost and UnlinkHost, so
	/// the purge handler is always added and removed in pairs.
	/// </summary>
	public Enemy Host;

	/// <summary>
	/// True once the projectile stops flying, whether stuck, landed or hidden; from then on Update
	/// only counts down and fades. It starts true, so a fresh instance does not move until
	/// ResetProj clears it.
	/// </summary>
	private bool   m_grounded = true;
	private Vector3 m_prevPos;
    /// <summary>
    /// Set by the first hit or miss report, so each shot is counted at most once; ResetProj clears
    /// it.
    /// </summary>
    private bool                          m_scoreHit;
	/// <summary>
	/// Seconds left before Recycle while grounded. The last FADE_DUR seconds of it drive the alpha
	/// fade.
	/// </summary>
	private float                         m_groundedCooldown;
	/// <summary>
	/// Also used as the lifetime of area effects, splats and converted boulders, and as the height
	/// the lightning bolt starts above the impact.
	/// </summary>
	private const float                   MAX_GROUNDED_COOLDOWN = 10f;
	/// <summary>
	/// Enemies this shot has already hit. A piercing shot skips them instead of hitting them twice;
	/// Deflect clears the list so a bounced shot can hit them again.
	/// </summary>
	private List<Enemy>                   m_hit             = new List<Enemy>();
	/// <summary>
	/// Buffer for the layer-mask raycast, cleared and refilled each frame rather than created anew.
	/// </summary>
	private List<RaycastHit2D>            m_raycastHits     = new List<RaycastHit2D>();
	private const float                   FADE_DUR = 0.33f;
	/// <summary>
	/// How many more damaging enemy hits a Pierce shot can pass through. ResetProj sets it from
	/// BasicPierce and to 0 for every other type.
	/// </summary>
	private int m_piercePoints=0;
	private Projectile.ArrowType arrowType=Projectile.ArrowType.Basic;


    /// <summary>
    /// GetNextDepth wraps its counter once it reaches this value.
    /// </summary>
    private const int DepthRange = 500;
    /// <summary>
    /// Shared by every projectile, so consecutive shots get different sorting orders and overlap in
    /// a stable order.
    /// </summary>
    public  static int NextDepth = 0;
    /// <summary>
    /// Adds 5 to the shared counter and wraps to 0 at DepthRange. From 490 it returns 495; from 495
    /// the sum reaches 500, so it returns 0, and the first call ever returns 5.
    /// </summary>
    public  static int GetNextDepth()
    {
        NextDepth += 5;
        if (NextDepth >= DepthRange) {
            NextDepth = 0;
        }
        return NextDepth;
    }

    /// <summary>
    /// Cleared at the start of each Update, so Deflect acts at most once per frame even when more
    /// than one hit asks for it.
    /// </summary>
    private bool m_deflectedThisFrame;
	/// <summary>
	/// While positive, Update still moves the projectile but skips CheckHits, so a bounced shot can
	/// leave the surface it hit before it is tested again.
	/// </summary>
	private float m_deflectedCooldown;

    /// <summary>
    /// Chooses between the good and bad basic sprites in UpdateProjSprite.
    /// </summary>
    private bool m_isGood;
    /// <summary>
    /// When set, every hit with a nonzero result reports enemy friendly fire to the objective
    /// manager.
    /// </summary>
    private bool m_isEnemyFriendlyFire;
    /// <summary>
    /// Basic arrows glow only when fired by the hero; InitInfo reads this flag.
    /// </summary>
    private bool m_shotByHero;

    /// <summary>
    /// Layers tested by the second raycast. It also marks hero shots: the Report methods count only
    /// when it equals LayerMask_HeroShot.
    /// </summary>
    private LayerMask m_layerMask;

    /// <summary>
    /// Set by StickIn. If the object is disabled while this is set, for example because the
    /// transform it is parented to is disabled, OnDisable recycles it.
    /// </summary>
    private bool m_pendingRecycle;
    /// <summary>
    /// Guards HideThenRecycle so it runs once per shot; ResetProj clears it.
    /// </summary>
    private bool m_hideThenRecycle;

    /// <summary>
    /// Runs once per frame. A grounded projectile only counts down, fades and finally recycles; a
    /// flying one takes a gravity step, moves, turns to face its direction and tests the path it
    /// just travelled.
    /// </summary>
    private void Update()
    {
		// Cleared every frame, so each frame allows a single Deflect.
		m_deflectedThisFrame = false;
        if (m_grounded)
        {
            // A stuck projectile leaves with its host once the host's hp reaches zero, and a fire
            // arrow also leaves a host that is frozen.
            if ((Host != null && Host.hp <= 0) || 
                (arrowType == Projectile.ArrowType.Fire && Host != null && Host.IsFrozen()))  // We can't stay on fire.
            {
                // Unlinking first removes the purge handler from the host before the projectile is
                // hidden and its timer restarts.
                UnlinkHost();
                HideThenRecycle();
            }
            else if (LevelManager.Instance.IsLevelOver() && m_groundedCooldown > FADE_DUR) {
                m_groundedCooldown = FADE_DUR;
            }

            m_groundedCooldown -= Time.deltaTime;
			// Alpha stays 1 until fewer than FADE_DUR seconds remain. For example, 0.165 s left
			// gives 0.165 / 0.33 = 0.5.
			float alpha = Mathf.Clamp01(m_groundedCooldown / FADE_DUR);
			if (alpha < 1f) {
				Color c = Color.white;
				c.a = alpha;
				ProjSprite.color = ProjStuckSprite.color = c;
                foreach (SpriteRenderer sprite in Sprites) {
                    sprite.color = c;
                }
			}
			// Recycle deactivates the object and releases it to the pool; the cooldown is zeroed
			// first so it never stays negative.
			if (m_groundedCooldown <= 0f) {
				m_groundedCooldown = 0f;
                Recycle();
            }
            // A grounded projectile never moves and never tests for hits.
            return;
        }

        // Velocity changes before position, so this frame's step already includes this frame's
        // gravity.
        Velocity.y += Gravity * Time.deltaTime;

        Vector3 old = transform.position;
        // CheckHits raycasts from m_prevPos to the new position, so colliders lying between the
        // two frame positions are still found.
        m_prevPos = old;
        Vector3 newPos = old + Velocity * Time.deltaTime;
        transform.position = newPos;
        // Faces the sprite along the current velocity, using atan2 of y over x, in degrees.
        transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(Velocity.y, Velocity.x) * Mathf.Rad2Deg);

        // During the deflect cooldown the projectile flies but nothing is tested.
        if (m_deflectedCooldown > 0f) {
            m_deflectedCooldown -= Time.deltaTime;
            return;
        }

		CheckHits(newPos);
    }

	/// <summary>
	/// Counts a hero shot as a hit with LevelManager and the objective manager. The guard makes
	/// only the first report for a shot count and ignores shots on any other layer mask.
	/// </summary>
	void ReportHit()
    {
        if (m_scoreHit || m_layerMask != GameManager.Instance.LayerMask_HeroShot) {
            return;
        }
        m_scoreHit = true;

        LevelManager.Instance.ShotHit();
        BMObjectiveManager.Instance.ReportOnArrowHit();
    }

    /// <summary>
    /// Counts a hero shot as a miss, using the same once-per-shot guard as ReportHit.
    /// </summary>
    void ReportMis()
    {
        if (m_scoreHit || m_layerMask != GameManager.Instance.LayerMask_HeroShot) {
            return;
        }
        m_scoreHit = true;

        LevelManager.Instance.ShotMissed();
        BMObjectiveManager.Instance.ReportOnArrowStopped();
    }

    /// <summary>
    /// Reports the headshot objective and then calls ReportHit to mark the shot scored. The guard
    /// is repeated here, so an already scored shot does not report another headshot.
    /// </summary>
    void ReportHeadshot()
    {
        if (m_scoreHit || m_layerMask != GameManager.Instance.LayerMask_HeroShot) {
            return;
        }
        BMObjectiveManager.Instance.ReportHeadshot();
        ReportHit();
    }

    /// <summary>
    /// Same pattern as ReportHeadshot, for helmet hits.
    /// </summary>
    void ReportHelmetshot()
    {
        if (m_scoreHit || m_layerMask != GameManager.Instance.LayerMask_HeroShot) {
            return;
        }
        BMObjectiveManager.Instance.ReportHelmetshot();
        ReportHit();
    }

    /// <summary>
    /// Same pattern as ReportHeadshot, for body hits.
    /// </summary>
    void ReportBodyshot()
    {
        if (m_scoreHit || m_layerMask != GameManager.Instance.LayerMask_HeroShot) {
            return;
        }
        BMObjectiveManager.Instance.ReportBodyshot();
        ReportHit();
    }

    /// <summary>
    /// Works out everything this frame's segment touched. There are three exclusive cases: the
    /// ground or cave raycast hits, the projectile falls below y = -4, or the layer-mask hits are
    /// scanned for boulders, friend targets and enemies. Local flags record the outcome, and the
    /// code after the branches uses them for deflection, blasts, ground effects, shock strikes,
    /// area effects, final scoring and recycling.
    /// </summary>
    void CheckHits(Vector3 newPos)
    {
        Vector3 delta = newPos - m_prevPos;
		// Ground and cave are tested first. When the segment touches them, the layer-mask raycast
		// is not run at all this frame.
		RaycastHit2D hit = Physics2D.Raycast(m_prevPos, delta, delta.magnitude, 
            GameManager.Instance.LayerMask_Ground_And_Cave);

        Vector3      impactPoint    = Vector3.zero;
        bool         didHit         = false;
		bool         shouldDie      = false;
        bool         didDamage      = false;
        float        impactScale    = 0f;
        string       impactKey      = string.Empty;
        // Ratio of final to base damage from GetImpactInfo. Above 1 marks a crit, which changes
        // impact duration, visuals and the last DeltaHp argument.
        float        resultRatio    = 1f;
        bool         canStickInThings = CanStickInThings();
        bool         scored         = false;
        bool         stuck          = false;
        bool         hitShield      = false;
        bool         hitSomething   = false;
        bool         spawnedBoulder = false;
        // didDamageReaction holds the modifier's override for hits that do damage; reaction holds
        // its reaction for zero-damage hits. The resolution after the loop reads both.
        HitModifier.ZeroDamageReaction didDamageReaction = HitModifier.ZeroDamageReaction.None;
        HitModifier.ZeroDamageReaction reaction          = HitModifier.ZeroDamageReaction.None;
        
		GameConfig   config         = GameManager.Instance.Config;
		// Captured before any deflect changes velocity, so impact sprites keep the incoming angle.
		float pRot = transform.localEulerAngles.z;
        
        // Set only by a ground raycast hit and passed to SpawnAoe as lockPos.
        bool didStick = false;
        
        // Last enemy hit by this shot; the shock strike reads it to decide on arcs and immunity.
        Enemy hitHost = null;

        // Ground or cave hit: the projectile stops at the hit point on this frame.
        if (hit.collider != null)
        {
            m_grounded = true;
            didStick = true;
            transform.position = impactPoint = hit.point;
            // A rock may supply a different transform to stick into through GetStickInBuddy.
            RockPusher rp = hit.collider.gameObject.GetComponent<RockPusher>();
            if (canStickInThings)
            {
                if (rp != null)
                {
                    StickIn(rp.GetStickInBuddy());
                }
                else
                {
                    StickIn();
                }
            }
            else
            {
                // Bomb and Shock arrows cannot stick, so they hide and recycle after a short
                // delay; their blast or strike still fires later in this method because didHit is
                // true.
                HideThenRecycle();
            }

            if (rp != null)
            {
                VFXManager.Instance.CreateDebrisExplosion(
                    "Debris_Rock", impactPoint, Vector2.zero,
                    config.DebrisDirectImpactCount,
                    config.DebrisDirectImpactScale,
                    0f);

                DoDirectImpactVfx("ImpactBlunt", impactPoint, Vector3.one * 0.75f, pRot, config.HitImpactDuration, 0.75f);

                Vector3 rockPos = rp.transform.position;
                float rotVel = 0f;
                // A bomb's push grows with the blast-force upgrade; every other type uses 0.05.
                // With BombBlastForce 5, rockForce = 0.2 + 5 * 0.04 = 0.4.
                float rockForce = arrowType == ArrowType.Bomb ? 0.2f + UpgradeManager.Instance.BombBlastForce * 0.04f : 0.05f;
                const float RockForceMultiplier = 0.15f;
                // Scaled by this frame's travel delta, so faster shots push the rock harder.
                Vector3 totalForce = delta * rockForce;

                if(arrowType == ArrowType.Bomb)
                {
                    // With rockForce 0.4 the radius is 0.25 + 0.06 = 0.31, and SetHp below gets
                    // (int)(5 + 0.62) = 5.
                    float radius = 0.25f + rockForce * 0.15f;
                    // Launch direction is straight up, tilted by up to 25 degrees either way.
                    float angle = Mathf.Deg2Rad * (90f - UnityEngine.Random.Range(-25f, 25f));
                    float blastForce = UpgradeManager.Instance.BombBlastForce * 0.5f;
                    Vector3 boulderForce = new Vector3(blastForce * Mathf.Cos(angle), blastForce * Mathf.Sin(angle), 0f);
                    // Placed one radius out from the impact point along its launch direction.
                    Vector3 boulderPos = impactPoint + boulderForce.normalized * radius;
                    Boulder boulder = GameManager.Instance.SpawnBoulder(
                        GameManager.Instance.LAYER_BOULDER_TRIGGER,
                        boulderPos,
                        radius,
                        boulderForce
						, UnityEngine.Random.Range(-360f, 360f)
						, 0f
                        , rp.BoulderPrefabKey
                        , false
                        , 1f
                        );
                    // Unlike the fire and ice chunks, this bomb chunk is neither primed nor set to
                    // explode on contact and has no hit delay.
                    boulder.SetHp((int)(5 + radius * 2.0f));
                    boulder.SetIceHp(0);
                    boulder.SetLifespan(UnityEngine.Random.Range(100f, 110f));
					boulder.SetBlastImmunity(1.5f);

                    // spawnedBoulder marks that a rock already produced a projectile, so the loose
                    // ice block below is not spawned as well.
                    spawnedBoulder = true;
                }
                else if(arrowType == ArrowType.Fire && UpgradeManager.Instance.FireBlastUnlocked)
                {
                    // Fire and ice rock hits use rockForce 0.05, so the radius is 0.25 + 0.0075 =
                    // 0.2575 and hp truncates to 5.
                    float radius = 0.25f + rockForce * 0.15f;
                    float angle = Mathf.Deg2Rad * (90f - UnityEngine.Random.Range(-25f, 25f));
                    float blastForce = UpgradeManager.Instance.FireBlastForce * 0.75f;
                    Vector3 boulderForce = new Vector3(blastForce * Mathf.Cos(angle), blastForce * Mathf.Sin(angle), 0f);
                    Vector3 boulderPos = impactPoint + boulderForce.normalized * radius;
                    Boulder boulder = GameManager.Instance.SpawnBoulder(
                        GameManager.Instance.LAYER_BOULDER_TRIGGER,
                        boulderPos,
                        radius,
                        boulderForce
						, UnityEngine.Random.Range(-360f, 360f)
                        , 0f
						, "BoulderFireball"
						, false
						, 1f
						);
					boulder.SetHp((int)(5 + radius * 2.0f));
                    boulder.SetIceHp(0);
                    boulder.SetHitDelay(0.5f);
                    // Primed, with explode-on-contact turned on and a hit delay of 0.5 set just
                    // before.
                    boulder.Prime();
					boulder.ActivateExplodeOnContact();
                    boulder.SetLifespan(UnityEngine.Random.Range(100f, 110f));
					boulder.SetBlastImmunity(1.5f);

                    spawnedBoulder = true;
				}
                else if (arrowType == ArrowType.Ice && UpgradeManager.Instance.IceBlastUnlocked)
                {
                    float radius = 0.25f + rockForce * 0.15f;
                    float angle = Mathf.Deg2Rad * (90f - UnityEngine.Random.Range(-25f, 25f));
                    float blastForce = UpgradeManager.Instance.IceBlastForce * 0.75f;
                    Vector3 boulderForce = new Vector3(blastForce * Mathf.Cos(angle), blastForce * Mathf.Sin(angle), 0f);
                    Vector3 boulderPos = impactPoint + boulderForce.normalized * radius;
                    Boulder boulder = GameManager.Instance.SpawnBoulder(
                        GameManager.Instance.LAYER_BOULDER_TRIGGER,
                        boulderPos,
                        radius,
                        boulderForce
                        , UnityEngine.Random.Range(-360f, 360f)
                        , 0f
                        , "BoulderIceball"
                        , false
                        , 1f
                        );
                    boulder.SetHp((int)(5 + radius * 2.0f));
                    // The ice chunk is the only rock chunk given ice hp, 10.
                    boulder.SetIceHp(10);
                    boulder.SetHitDelay(0.5f);
                    boulder.SetLifespan(UnityEngine.Random.Range(100f, 110f));
                    boulder.Prime();
                    boulder.ActivateExplodeOnContact();
                    boulder.SetBlastImmunity(1.5f);
                    
                    spawnedBoulder = true;
                }

                // Spin sign depends on travel direction and on whether the hit lands above or
                // below the rock's centre. Travelling right, a hit above gives -1 and a hit below
                // gives +1; travelling left the signs swap.
                if (delta.x > 0f)
                {
                    rotVel = impactPoint.y > rockPos.y ? -1f : 1f;
                }
                else
                {
                    rotVel = impactPoint.y > rockPos.y ? 1f : -1f;
                }
				// The second argument is 1 - rockForce * 0.15, which is 0.94 for a 0.4 bomb push
				// and 0.9925 otherwise. Spin is the sign times a random 15 to 20 times rockForce.
				rp.DeltaRock(totalForce, 1f - rockForce * RockForceMultiplier, rotVel * UnityEngine.Random.Range(15f, 20f) * rockForce);
            }

            if (!spawnedBoulder)
            {
                // Covers ground hits and rock hits that produced no chunk. An ice arrow drops a
                // loose ice block sized by the ice upgrade: IceBlastForce 4 gives radius 0.25 +
                // 0.2 = 0.45 and a launch speed of 2 within 15 degrees of straight up.
                if (arrowType == ArrowType.Ice)
                {
                    float radius = 0.25f + UpgradeManager.Instance.IceBlastForce * 0.05f;

                    VFXManager.Instance.CreateDebrisExplosion(
                        "Debris_IceCube", impactPoint, Vector2.zero,
                        config.DebrisDirectImpactCount,
                        config.DebrisDirectImpactScale,
                        0f);

                    Vector3 boulderPos = impactPoint;
                    // Raised by its radius, so the block starts sitting on the impact point rather
                    // than inside the ground.
                    boulderPos.y += radius;
                    float angle = Mathf.Deg2Rad * (90f - UnityEngine.Random.Range(-15f, 15f));
                    float blastForce = UpgradeManager.Instance.IceBlastForce * 0.5f;
                    Vector3 boulderForce = new Vector3(blastForce * Mathf.Cos(angle), blastForce * Mathf.Sin(angle), 0f);
                    Boulder boulder = GameManager.Instance.SpawnBoulder(
                        GameManager.Instance.LAYER_BOULDER_TRIGGER,
                        boulderPos,
                        radius,
                        boulderForce
                        , UnityEngine.Random.Range(-360f, 360f)
                        , 0f
                        , "BoulderIceBlock"
                        , false
                        , 1f

                        );
                    // The random spin set in SpawnBoulder is followed by a random starting angle
                    // here.
                    boulder.transform.rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
                    boulder.SetHp(5);
                    boulder.SetIceHp(0);
                    boulder.SetLifespan(UnityEngine.Random.Range(100f, 110f));
                    boulder.SetBlastImmunity(1.5f);
                }
			}

            // A ground hit counts as a hit for blasts and shock strikes, but it is reported as a
            // miss for scoring. ReportMis does nothing if the shot was already scored.
            didHit = true;

            ReportMis();
        }
        else if (newPos.y < -4f)
        {
            m_grounded = true;
            if (canStickInThings)
            {
                // Sticking types lie where they fell for the full grounded time. Bomb and Shock
                // are marked to recycle at the end of this method instead, without blast or
                // strike, since didHit stays false.
                m_groundedCooldown = MAX_GROUNDED_COOLDOWN;
            }
            else
            {
                shouldDie = true;
            }
            ReportMis();
        }
        else 
        {
            // The buffer is reused, so it is cleared before the raycast appends into it.
            m_raycastHits.Clear();
            ContactFilter2D filter = default;
            filter.SetLayerMask(m_layerMask);
            // Collects colliders on m_layerMask along the segment. The loop below stops at the
            // first one that ends the shot.
            Physics2D.Raycast(m_prevPos, delta, filter, m_raycastHits, delta.magnitude);

            Transform parentTrans = null;
            if (m_raycastHits.Count > 0)
            {
                foreach (RaycastHit2D iHit in m_raycastHits)
                {
					// A collider matters only if it carries a HitModifier that names a host or
					// boulder, or if it carries a FriendTarget; anything else is skipped.
					GameObject hitObj = iHit.collider.gameObject;
                    HitModifier hitMod = hitObj.GetComponent<HitModifier>();
                    FriendTarget friendHit = hitObj.GetComponent<FriendTarget>();
                    Enemy host = hitMod != null ? hitMod.Host : null;
                    Boulder boulder = hitMod != null ? hitMod.Boulder : null;

                    // Hits outside the level's horizontal bounds are skipped.
                    if (!LevelManager.InBoundsHoriz(iHit.point.x)) {
                        continue;
                    }
                    
                    if (host == null && boulder == null && friendHit == null)
                    {
						continue;
					}

                    if (boulder != null)
                    {
                        // Boulders are scored without an enemy. The projectile always hides after
                        // hitting one, and the scan stops.
                        HitResult result = CalculateDamage(hitMod);
						Enemy.DamagedBy damagedBy = GetDamagedBy(result);
                        if (result.Value > 0) {
                            didDamage = true;
                        }
                        GetImpactInfo(result, out impactScale, out impactKey, out resultRatio);
                        HideThenRecycle();
                        didHit = true;
                        scored = true;
                        
                        // A zero-damage boulder hit is shown as a crit impact at scale 2,
                        // replacing the key and scale from GetImpactInfo.
                        if (result.Value == 0) {
                            AudioManager.CritHit();

                            impactKey = "ImpactCrit";
                            impactScale = 2f;
                        }

                        DoDirectImpactVfx(impactKey, iHit.point, Vector3.one * impactScale, pRot, config.HitImpactDuration, GetAlphaFromImpactScale(impactScale));

                        // Push taken from the projectile's current velocity, scaled by config;
                        // applied below only when the boulder was not converted.
                        Vector2 hitForce = new Vector2(Velocity.x, Velocity.y) * config.ProjectileToBoulderImpactForceMult;
                        if (arrowType == ArrowType.Ice) {
                            boulder.SetBlastImmunity(0.75f);
                        }
                        bool wasConvertedByHit = false;
                        // A fire arrow turns an unfrozen plain Boulder into a fireball, and
                        // whether it was airborne decides explode-on-contact. ConvertTo returns
                        // the new boulder, which replaces the local reference for the rest of this
                        // hit.
                        if (!boulder.IsFrozen() && arrowType == ArrowType.Fire && boulder.PrefabKey == "Boulder") {
                            bool wasAirborne = boulder.IsAirborne();
                            boulder = boulder.ConvertTo("BoulderFireball", 1f);
                            boulder.Prime();
                            boulder.SetBlastImmunity(1.5f);
                            boulder.SetHitDelay(0.75f);
                            boulder.SetHp(100);
                            boulder.SetLifespan(MAX_GROUNDED_COOLDOWN);
                            if (wasAirborne) {
                                boulder.ActivateExplodeOnContact();
                            } else {
                                boulder.DeactivateExplodeOnContact();
                            }
                            wasConvertedByHit = true;
                        }
                        // Ice arrows convert only plain boulders that are unfrozen and airborne,
                        // and the result always explodes on contact.
                        if (!boulder.IsFrozen() && arrowType == ArrowType.Ice && boulder.PrefabKey == "Boulder"
                            && boulder.IsAirborne() == true) {
                            boulder = boulder.ConvertTo("BoulderIceball", 1f);
                            boulder.Prime();
                            boulder.SetBlastImmunity(1.5f);
                            boulder.SetHitDelay(0.75f);
							boulder.ActivateExplodeOnContact();
							boulder.SetHp(100);
                            boulder.SetLifespan(MAX_GROUNDED_COOLDOWN);
                            wasConvertedByHit = true;
                        }

                        // The converting hit does no damage. Otherwise a frozen boulder loses ice
                        // hp; an unfrozen boulder hit with any ice component is frozen for 60 with
                        // 1 ice hp; anything else lowers its hp.
                        if (result.Value != 0 && !wasConvertedByHit) {
                            if (boulder.IsFrozen()) {
                                VFXManager.Instance.CreateDebrisExplosion(
                                    "Debris_IceCube", iHit.point, Vector2.zero,
                                    config.DebrisDirectImpactCount,
                                    config.DebrisDirectImpactScale,
                                    0f);

                                boulder.DeltaIceHp(-result.Value);
                            }
                            else if (result.TypeIce > 0) {
                                AudioManager.CritHit();
                                DoDirectImpactVfx("ImpactCrit", iHit.point, Vector3.one * 2f, pRot, config.HitImpactDuration);

                                boulder.Freeze(60f);
                                boulder.SetIceHp(1);
                            }
                            else {
                                boulder.DeltaHp(-result.Value, result, damagedBy);
                            }
                        }

                        // A converted boulder is launched at 0.75 of the arrow's velocity. Others
                        // get an impulse at the hit point, and blast-type arrows also refresh
                        // their blast immunity.
                        if (!boulder.IsDead()) {
                            if (wasConvertedByHit) {
                                boulder.rb.velocity = Velocity * 0.75f;
                            }
                            else {
								boulder.ApplyForce(iHit.point, hitForce);
                                if (IsProjBlast()) {
                                    boulder.SetBlastImmunity(1.5f);
                                }
                            }

                            if (boulder.ResetGravityScaleOnHit) {
                                boulder.rb.gravityScale = 1f;
                            }

                            // Explode-on-contact boulders are moved onto the boulder trigger layer
                            // after being hit.
                            if (boulder.ExplodeOnContact) {
                                boulder.SetTriggerLayer(GameManager.Instance.LAYER_BOULDER_TRIGGER);
                            }
						}
						impactPoint = iHit.point;
                        break;
                    }
                    // A friend target gets rock debris and a pierce impact, takes the projectile
                    // stuck in it, costs the level 5 hp and ends the scan.
                    if (friendHit != null) {
                        VFXManager.Instance.CreateDebrisExplosion(
                            "Debris_Rock", iHit.point, Vector2.zero,
                            config.DebrisDirectImpactCount,
                            config.DebrisDirectImpactScale,
                            0f);

                        DoDirectImpactVfx("ImpactPierce", iHit.point, Vector3.one * 1.5f, pRot, config.HitImpactDuration);

                        friendHit.Hit(this);
                        didHit = true;
                        StickIn();

                        LevelManager.Instance.DeltaHp(-5);
                        break;
                    }
					// Each enemy is hit at most once per shot, and dead ones are passed over, so a
					// piercing shot moves on to the next collider.
					if (host != null && !m_hit.Contains(host) && !host.IsDead()) {
						// Unlike boulders, enemy hits pass the host, so Calculate can take it into
						// account.
						HitResult result = CalculateDamage(hitMod, host);
                        GetImpactInfo(result, out impactScale, out impactKey, out resultRatio);
                        if (result.Value > 0) {
                            didDamage = true;
                            didDamageReaction = hitMod.didDamageReactionOverride;
                        }
                        // A negative value is treated as a shield hit. It stops the shot after the
                        // shared hit handling below, with no stick or deflect.
                        if (result.Value < 0) {
                            hitShield = true;
                        }
                        if (result.Value == 0) {
                            reaction = hitMod.zeroDamageReaction;
                        }
                        scored = true;

						// Freezing needs both an ice component and a modifier that allows it; the
						// duration comes from the ice amount.
						if (result.TypeIce > 0 && hitMod.CanBeFrozen) {
							host.Freeze(UpgradeManager.Instance.GetFreezeDuration(result.TypeIce));
						}

						if (result.TypeFire > 0) {
							host.Heat(1000);
						}

                        // A modifier that cancels pierce empties the pierce points, so the damage
                        // check below ends the scan on this enemy.
                        if (result.TypePierce > 0 && hitMod.CancelsPierce) {
                            m_piercePoints = 0;
                        }

						if (result.Value > 0) {
							host.SetDamageVector(Velocity);
						}

                        if (hitMod.CancelsCharge) {
                            host.CancelCharge();
                        }

                        bool canStick = false;
                        // This block runs for any nonzero value, shield hits included, so shields
                        // also spray debris and get reported.
                        if (result.Value != 0)
                        {
                            // Sticking is allowed only for nonzero results on modifiers that
                            // accept projectiles; zero-damage hits stick only through the Stick
                            // reaction below.
                            canStick = hitMod.ProjectilesCanStickIn;
                            if (hitMod.DamagesHost)
                            {
                                // Frozen or ice-type enemies always throw ice cubes. Other debris
                                // types use the modifier's own debris key when set, otherwise the
                                // key for the enemy's debris type.
                                if (host.IsFrozen() || host.spewDebrisType == Enemy.SpewDebrisType.Ice) {
                                    VFXManager.Instance.CreateDebrisExplosion(
                                        "Debris_IceCube", iHit.point, Vector2.zero,
                                        config.DebrisDirectImpactCount,
                                        config.DebrisDirectImpactScale,
                                        0f);
                                }
                                else if (host.spewDebrisType != Enemy.SpewDebrisType.None) {
                                    VFXManager.Instance.CreateDebrisExplosion(
                                        !string.IsNullOrEmpty(hitMod.HitDebrisKey)
                                        ? hitMod.HitDebrisKey
                                        : Enemy.GetDebrisKeyFromType(host.spewDebrisType),
                                        iHit.point, Vector2.zero,
                                        config.DebrisDirectImpactCount,
                                        config.DebrisDirectImpactScale,
                                        0f);
                                }

								Enemy.DamagedBy damagedBy = GetDamagedBy(result);
                                // The damage source is Ice if any ice component is present, Blunt
                                // for blast-type projectiles, and otherwise the largest component
                                // from GetDamagedBy. The last argument says whether resultRatio is
                                // above 1.
                                host.DeltaHp(
                                    -result.Value, result,
                                    result.TypeIce > 0 ? Enemy.DamagedBy.Ice : 
                                    IsProjBlast() ? Enemy.DamagedBy.Blunt : damagedBy,
                                    true, false, resultRatio > 1f);
                            }
                            // A modifier with its own hp loses it too, and once that hp reaches
                            // zero the projectile may no longer stick there.
                            if (hitMod.hp > 0)
                            {
                                hitMod.DeltaHp(-result.Value);
								canStick &= hitMod.hp > 0;
                            }

                            // Hits on allies count as misses; other hits report their location,
                            // then count as hits.
                            if (!host.IsAlly)
                            {
                                if (hitMod.IsHead)
                                {
                                    ReportHeadshot();
                                }
                                else if (hitMod.IsHelmet)
                                {
                                    ReportHelmetshot();
                                }
                                else
                                {
                                    ReportBodyshot();
                                }
                            }
                            else
                            {
                                ReportMis();
                            }

                            if (m_isEnemyFriendlyFire)
                            {
                                BMObjectiveManager.Instance.ReportEnemyFriendlyFire();
                            }
                        }

                        if (result.Value > 0)
                        {
                            // Knockback follows the arrow's direction at a fixed config strength,
                            // for damaging hits only.
                            host.ApplyKnockback(Velocity.normalized * config.KnockbackForce, config.KnockbackDur);
                        }

                        // Crits use the longer crit impact duration and add the crit sprite in
                        // DoDirectImpactVfx.
                        bool wasCrit = resultRatio > 1f;
                        float hitDur = wasCrit ? config.CritImpactDuration : config.HitImpactDuration;
                        
                        DoDirectImpactVfx(impactKey, iHit.point, Vector3.one * impactScale, pRot, hitDur, GetAlphaFromImpactScale(impactScale), wasCrit);

                        // Elemental detonation is tried first, and physical detonation only if the
                        // elemental one did not go off. didHit then becomes whether anything
                        // detonated on this modifier.
                        bool didDetonate = false;
                        if (hitMod != null && (hitMod.ElementalDetonator || hitMod.PhysicalDetonator)) {
                            if (hitMod.ElementalDetonator && result.HasElementalDamage()) {
                                didDetonate = DoElementalDetonation(result, hitMod, iHit.point);
                                // The host's reactive object is turned off only when the collider
                                // that detonated is that object.
                                if (didDetonate && host.ReactiveObject == iHit.collider.gameObject) {
                                    host.DeactivateReactiveObject();
                                }
                            }
                            if (!didDetonate && hitMod.PhysicalDetonator && result.HasPhysicalDamage()) {
                                didDetonate = DoPhysicalDetonation(result, hitMod, iHit.point);
                                if (didDetonate && host.ReactiveObject == iHit.collider.gameObject) {
                                    host.DeactivateReactiveObject();
                                }
                            }
                            didHit = didDetonate;
                        }
                        
						// Recorded before the stop checks so the blast, area effect and shock code
						// after the loop use the last enemy reached.
						impactPoint = iHit.point;
                        parentTrans = iHit.collider.transform;
                        hitHost = host;
                        hitSomething = true;

                        m_hit.Add(host);

                        // A shield hit ends the shot here with didHit false and no pierce points
                        // left. hitShield also keeps didHitButNoDamage false below, so no
                        // zero-damage reaction follows.
                        if (hitShield)
                        {
                            m_piercePoints = 0;

                            HideThenRecycle();
                            didHit = false;
                            break;
                        }

                        // Damage with no pierce points left ends the scan: the projectile sticks
                        // if allowed and nothing detonated, or else hides unless the damage
                        // reaction will deflect it. A Pierce shot with 2 points goes 2 to 1 to 0
                        // on two damaging enemies and stops at the third.
                        if (didDamage && m_piercePoints <= 0) {
                            transform.position = impactPoint;
                            if (!didDetonate && canStick) {
                                StickInHost(parentTrans, host);
                                SpawnAoe(impactPoint, hitMod, false, parentTrans, host);
                                stuck = true;
                            }
                            else if (!WillDeflect(didDamageReaction)) {
                                HideThenRecycle();
                            }
                            // Bomb and Shock count as a hit here even without damage, so their
                            // blast or strike still fires.
                            didHit |= didDamage || AlwaysDetonate();
                            break;
                        }
                        else if (result.Value != 0) {
                            // A nonzero hit that does not end the shot uses one pierce point, and
                            // the scan moves on.
                            m_piercePoints--;
                        }

						// zero damage from here
						else if (AlwaysDetonate()) {
                            m_piercePoints = 0;
                            didHit = true;
                            HideThenRecycle();
                            break;
                        }
                        else if (hitMod.zeroDamageReaction == HitModifier.ZeroDamageReaction.Stick) {
							m_piercePoints = 0;
							didHit = true;
                            canStick = true;
                            StickInHost(parentTrans, host);
                            SpawnAoe(impactPoint, hitMod, false, parentTrans, host);
                            stuck = true;
                            break;
						}
					}
                }
            }

            
        }

		// Set when a damaging hit carries a reaction override; the reaction is carried out further
		// down.
		bool deflect = false;

		// A modifier's damage reaction applies only to damaging hits from arrows other than Bomb
		// and Shock. Deflect and DeflectSkip cancel the hit; Destroy keeps it but removes the
		// projectile.
		if (didDamage && didHit && !AlwaysDetonate() && didDamageReaction != HitModifier.ZeroDamageReaction.None) {
			if (didDamageReaction == HitModifier.ZeroDamageReaction.Deflect) {
                didHit = false;
                deflect = true;
			}
			if (didDamageReaction == HitModifier.ZeroDamageReaction.DeflectSkip) {
                didHit = false;
                deflect = true;
			} else if (didDamageReaction == HitModifier.ZeroDamageReaction.Destroy) {
				deflect = true;
			}
		}

        // Blast-type projectiles explode at the impact point on any hit, ground included. The
        // direct impact sprite is drawn only when no enemy was hit, because the enemy branch
        // already drew one.
        if (IsProjBlast() && didHit) {
			float radius = GetBlastRadius();
			float force = GetBlastForce();

            if (!hitSomething) {
                DoDirectImpactVfx(GetImpactBlastPrefabKey(), impactPoint, Vector3.one * config.BlastImpactScale, pRot, config.BlastImpactDuration);
            }

			// Bombs deal their upgrade's blunt damage; fire and ice blasts reuse Info.
			DamageInfo damage = GetBlastDamageInfo();

			EffectsManager.Instance.AddExplosion(
				damage, impactPoint, force, radius, 
				config.BombBlastDuration, config.BombBlastDuration * 0.5f, 
				config.BlastScaleCurve, config.BlastAlphaCurve);

			// The crack splat is a quarter of the blast radius and lasts MAX_GROUNDED_COOLDOWN.
			LevelManager.Instance.PlaceSplat(impactPoint, radius * 0.25f, 0f, MAX_GROUNDED_COOLDOWN, "VFXCracks");
        }
        else if (m_grounded && !hitSomething) {
            if (arrowType == ArrowType.Ice) {
                VFXManager.Instance.CreateDebrisExplosion(
                        "Debris_IceCube", impactPoint, Vector2.zero,
                        config.DebrisGroundImpactCount,
                        config.DebrisGroundImpactScale,
                        0f);
                AudioManager.PlayHitIce();
            }
            else {
                VFXManager.Instance.Spawn("ImpactNoDamage", impactPoint, Vector3.one * GameManager.Instance.Config.HitGroundVfxScale,
                    0f, GameManager.Instance.Config.HitGroundVfxDuration);
                AudioManager.PlayThud();
            }
        }

        // Arcs chain only from a conductive host. A host still alive is made shock immune, and the
        // strike's damage ratio becomes 0.
        if (IsProjLighting() && didHit)
        {
            int arcCount = hitHost != null && hitHost.Conductive ? UpgradeManager.Instance.ShockArrowArcCount : 0;
            float shockDamageRatio = 1f;
            if (hitHost != null && hitHost.IsAlive()) {
                hitHost.ActivateShockImmunity();
                shockDamageRatio = 0f;
            }
            // Without a host the strike also sets off a small explosion: radius 0.75, force 0.1
            // and three quarters of the bomb blast duration.
            if (hitHost == null) {
                float radius = 0.75f;
                float force = 0.1f;
				DamageInfo damage = GetBlastDamageInfo();
                float dur = config.BombBlastDuration * 0.75f;
                EffectsManager.Instance.AddExplosion(
					damage, impactPoint, force, radius, dur, dur * 0.5f, 
					config.BlastScaleCurve, config.BlastAlphaCurve);

                LevelManager.Instance.PlaceSplat(impactPoint, radius * 0.25f, 0f, MAX_GROUNDED_COOLDOWN, "VFXCracks");
            }
            // The bolt starts MAX_GROUNDED_COOLDOWN (10) units above the impact point and ends on
            // it, carrying Info and the arc settings.
            LightningStrike.Spawn(
                "LightningStrike",
                impactPoint + Vector3.up * MAX_GROUNDED_COOLDOWN,
                impactPoint,
                Info,
                arcCount,
                0.05f,
                UpgradeManager.Instance.ShockArrowArcRange,
				shockDamageRatio,
                "ImpactShock");
            AudioManager.PlayThunder();
        }

        // Area effects appear for blasts and for anything that ended up grounded, unless an enemy
        // hit already spawned one attached to the host. lockPos is true only after a ground
        // raycast hit.
        if ((IsProjBlast() && didHit) || m_grounded)
        {
            if (!stuck) {
                SpawnAoe(impactPoint, null, didStick);
            }
        }

        // A scored hit with neither a hit nor a shield means the target took nothing, so its
        // zero-damage reaction is applied instead.
        bool didHitButNoDamage = scored && !didHit && !hitShield;
        bool willDie = false;
		// Deflect sends the shot back along x and DeflectSkip keeps its x direction. Both mark the
		// shot as dying for scoring, though the projectile keeps flying; Destroy recycles it
		// below.
		if (deflect) {
			if (didDamageReaction == HitModifier.ZeroDamageReaction.Deflect) {
				Deflect(impactPoint);
                willDie = true;
			}
			if (didDamageReaction == HitModifier.ZeroDamageReaction.DeflectSkip) {
				Deflect(impactPoint, 1f);
                willDie = true;
            } else if (didDamageReaction == HitModifier.ZeroDamageReaction.Destroy) {
                shouldDie = true;
            }
		}
        else if (didHitButNoDamage && !didDamage) {
			if (reaction == HitModifier.ZeroDamageReaction.Deflect) {
				Deflect(impactPoint);
                willDie = true;
			}
			if (reaction == HitModifier.ZeroDamageReaction.DeflectSkip) {
				Deflect(impactPoint, 1f);
                willDie = true;
            } else if (reaction == HitModifier.ZeroDamageReaction.Destroy) {
                shouldDie = true;
            }
        }

        // Final scoring for enemy or boulder hits not yet reported: a deflected shot counts as a
        // miss, anything else as a hit.
        if (scored && !m_scoreHit && m_layerMask == GameManager.Instance.LayerMask_HeroShot)
        {
            if (willDie) {
                ReportMis();
            }
            else {
                ReportHit();
            }
        }

        // shouldDie is set only by a fall below -4 for a non-sticking type or by a Destroy
        // reaction.
        if (shouldDie)
        {
            Recycle();
        }
    }

    /// <summary>
    /// Bomb and Shock never deflect; other types deflect when the override is Deflect or
    /// DeflectSkip.
    /// </summary>
    bool WillDeflect(HitModifier.ZeroDamageReaction damageOverride)
    {
        return !AlwaysDetonate() && 
            (
                damageOverride == HitModifier.ZeroDamageReaction.Deflect || 
                damageOverride == HitModifier.ZeroDamageReaction.DeflectSkip
            );
    }

    /// <summary>
    /// Maps impact scale 0 to 1.5 onto alpha 0.2 to 1. Scale 0.75 gives 0.6, and any scale from 1.5
    /// up gives 1.
    /// </summary>
    float GetAlphaFromImpactScale(float impactScale)
    {
        return Mathf.Lerp(0.2f, 1f, Mathf.Clamp01(impactScale / 1.5f));
    }

    /// <summary>
    /// Fire arrows leave a fire area effect on flammable modifiers or, with no modifier, on the
    /// ground. Poison arrows act only on a poisonable host they are stuck to: an existing sickness
    /// effect is refreshed to 10 s and given ModifyTickRate(0.75) rather than stacking a second
    /// one.
    /// </summary>
    void SpawnAoe(Vector3 pos, HitModifier hitMod, bool lockPos, Transform parentTrans = null, Enemy host = null)
    {
        if (arrowType == ArrowType.Fire) {
            if (hitMod == null || hitMod.Flammable) {
                Aoe aoe = EffectsManager.Instance.AddAoe("FireAoe", pos, lockPos, UpgradeManager.Instance.FireAoeScale, MAX_GROUNDED_COOLDOWN,
                    parentTrans, host);
                aoe.damageInfo = new DamageInfo();
                aoe.damageInfo.Fire = UpgradeManager.Instance.FireAoeDamage;
            }
        }
		else if (IsPoison(arrowType) || IsPoisonGlob(arrowType)) {
			if (host != null && host.Poisonable && parentTrans != null) {
				Aoe poison = host.GetAoeStuckToMe(Aoe.AoeType.Sickness);
				float dur = MAX_GROUNDED_COOLDOWN;
				if (poison != null) {
					poison.SetDuration(dur);
					poison.ModifyTickRate(0.75f);
				}
				else {

					Aoe aoe = EffectsManager.Instance.AddAoe("PoisonAoe", pos, lockPos, 1f, dur, parentTrans, host);
					aoe.damageInfo = new DamageInfo();
					aoe.damageInfo.Poison = 1;
				}
			}
		}
    }

    /// <summary>
    /// Exact opposite of AlwaysDetonate: Bomb and Shock never stick and always count as detonating.
    /// </summary>
    bool CanStickInThings()
    {
        return arrowType != ArrowType.Bomb && arrowType != ArrowType.Shock;
    }

    bool AlwaysDetonate()
    {
        return arrowType == ArrowType.Bomb || arrowType == ArrowType.Shock;
    }

	/// <summary>
	/// Explodes with the modifier's own blast damage, radius and force scaled by config boosts, and
	/// only when the arrow's result is positive. Returns whether it went off.
	/// </summary>
	bool DoElementalDetonation(HitResult result, HitModifier mod, Vector3 impactPoint)
	{
		GameConfig config = GameManager.Instance.Config;
		float blastRadius = mod.ElementalDetonatorBlastRadius * config.ReactiveDetonationBlastRadiusBoost;
		float blastForce = mod.ElementalDetonatorBlastForce * config.ReactiveDetonationBlastForceBoost;
        DamageInfo blastDamage = mod.ElementalDetonatorBlastDamage;
        bool didDetonate = false;

        if (result.Value > 0) {
            didDetonate = true;
        }

        if (didDetonate) {
            EffectsManager.Instance.AddExplosion(
                blastDamage, impactPoint, blastForce, blastRadius,
                config.BombBlastDuration, config.BombBlastDuration * 0.5f, config.BlastScaleCurve, config.BlastAlphaCurve);

            LevelManager.Instance.PlaceSplat(impactPoint, blastRadius * 0.25f, 0f, MAX_GROUNDED_COOLDOWN, "VFXCracks");
        }

        return didDetonate;
	}

	/// <summary>
	/// Same as DoElementalDetonation, using the modifier's physical blast settings.
	/// </summary>
	bool DoPhysicalDetonation(HitResult result, HitModifier mod, Vector3 impactPoint)
	{
		GameConfig config = GameManager.Instance.Config;
		float blastRadius = mod.PhysicalDetonatorBlastRadius * config.ReactiveDetonationBlastRadiusBoost;
		float blastForce = mod.PhysicalDetonatorBlastForce * config.ReactiveDetonationBlastForceBoost;
        DamageInfo blastDamage = mod.PhysicalDetonatorBlastDamage;

        bool didDetonate = false;

        if (result.Value > 0) {
            didDetonate = true;
        }

        if (didDetonate) {
            EffectsManager.Instance.AddExplosion(
                blastDamage, impactPoint, blastForce, blastRadius,
                config.BombBlastDuration, config.BombBlastDuration * 0.5f, config.BlastScaleCurve, config.BlastAlphaCurve);

            LevelManager.Instance.PlaceSplat(impactPoint, blastRadius * 0.25f, 0f, MAX_GROUNDED_COOLDOWN, "VFXCracks");
		}

        return didDetonate;
	}

    /// <summary>
    /// Spawns the impact sprite. A crit adds an ImpactCrit sprite 1.5 times larger, and the ice key
    /// also throws ice-cube debris.
    /// </summary>
    public static void DoDirectImpactVfx(string hitKey, Vector3 impactPoint, Vector3 scale, float rotation, float duration, 
        float alpha = 1f, bool wasCrit=false)
    {
        GameConfig config = GameManager.Instance.Config;

        VFXManager.Instance.Spawn(hitKey, impactPoint, scale, rotation, duration, alpha);

        if (wasCrit) {
            VFXManager.Instance.Spawn("ImpactCrit", impactPoint, scale * 1.5f, rotation, duration, alpha);
        }

        if (hitKey == "ImpactIce") {
            VFXManager.Instance.CreateDebrisExplosion(
                        "Debris_IceCube", impactPoint, Vector2.zero,
                        config.DebrisDirectImpactCount,
                        config.DebrisDirectImpactScale,
                        0f);
        }
	}

	/// <summary>
	/// Parents the projectile to the hit collider's transform, then links the host for purge events
	/// and sorting.
	/// </summary>
	void StickInHost(Transform trans, Enemy host)
    {
        StickIn(trans);
        SetHost(host);
    }

    /// <summary>
    /// Removes the handler from any previous host before registering on the new one. Sorting puts
    /// the arrow 8 plus a sub-depth from the host above the host's body.
    /// </summary>
    void SetHost(Enemy host)
    {
        RemoveHostListeners();
        Host = host;
        Host.AddOnPurgeStuckThingsHandler(OnHostPurged);

        SortingGroup.sortingLayerName = host.Body.sortingLayerName;
        SortingGroup.sortingOrder = host.Body.sortingOrder + 8 + host.GetNextSubDepth();
    }

    void RemoveHostListeners()
    {
        if (Host != null) {
            Host.RemoveOnPurgeStuckInThingsHandler(OnHostPurged);
        }
    }

    /// <summary>
    /// Cuts the remaining life to the fade time and grounds the projectile, so it fades out and
    /// recycles.
    /// </summary>
    void OnHostPurged()
    {
        m_groundedCooldown = FADE_DUR;
        m_grounded = true;
    }

    /// <summary>
    /// Bounces at most once per frame. x is scaled by DeflectionFactor and by xdir (-1 reverses it,
    /// 1 keeps it) and y is forced upward. Clearing m_hit and starting the cooldown lets the shot
    /// leave the surface and hit again later.
    /// </summary>
    void Deflect(Vector3 impactPoint, float xdir = -1f)
    {
		if (!m_deflectedThisFrame) {
            GameConfig config = GameManager.Instance.Config;

			AudioManager.PlayHitMetal();
            m_hit.Clear();
			m_deflectedCooldown = GameManager.Instance.Config.DeflectionCooldown;
			m_deflectedThisFrame = true;

            float deflectFactor = GameManager.Instance.Config.DeflectionFactor;
            transform.position = impactPoint;

            float impactVelocity = Velocity.magnitude;
            Velocity.x *= deflectFactor * xdir;
            // With factor 0.5 and velocity (8, -3), Deflect gives (-4, 1.5) and DeflectSkip gives
            // (4, 1.5).
            Velocity.y = Mathf.Abs(Velocity.y) * deflectFactor;

            // Impact size grows with incoming speed, clamped to 1.5; anything at or below 0.2
            // shows no deflect sprite.
            float deflectImpactScale = impactVelocity * config.DeflectImpactScale;
            deflectImpactScale = Mathf.Clamp(deflectImpactScale, 0f, 1.5f);
            if (deflectImpactScale > 0.2f) {
                float pRot = transform.localEulerAngles.z;
                DoDirectImpactVfx("ImpactDeflect", impactPoint, Vector3.one * deflectImpactScale, pRot, config.HitImpactDuration, GetAlphaFromImpactScale(deflectImpactScale));
            }
        }
	}

	/// <summary>
	/// Picks the damage component with the largest value. Strict comparison sends ties to the
	/// earlier type in this order, so Pierce 3 with Fire 3 gives Pierce. Zero or negative results
	/// give Unknown.
	/// </summary>
	public static Enemy.DamagedBy GetDamagedBy(HitResult result)
	{
		Enemy.DamagedBy dBy = Enemy.DamagedBy.Basic;

		float highest = float.MinValue;
		if (result.Value < 0) {
			dBy = Enemy.DamagedBy.Unknown;
		}
		else if (result.Value == 0) {
			dBy = Enemy.DamagedBy.Unknown;
		}
		else {
			if (result.TypeBasic > highest) {
				highest = result.TypeBasic;
				dBy = Enemy.DamagedBy.Basic;
			}
			if (result.TypeBlunt > highest) {
				highest = result.TypeBlunt;
				dBy = Enemy.DamagedBy.Blunt;
			}
			if (result.TypePierce > highest) {
				highest = result.TypePierce;
				dBy = Enemy.DamagedBy.Pierce;
			}
			if (result.TypeSlice > highest) {
				highest = result.TypeSlice;
				dBy = Enemy.DamagedBy.Slice;
			}
			if (result.TypePoison > highest) {
				highest = result.TypePoison;
				dBy = Enemy.DamagedBy.Poison;
			}
			if (result.TypeCure > highest) {
				highest = result.TypeCure;
				dBy = Enemy.DamagedBy.Cure;
			}
			if (result.TypeLight > highest) {
				highest = result.TypeLight;
				dBy = Enemy.DamagedBy.Light;
			}
			if (result.TypeDark > highest) {
				highest = result.TypeDark;
				dBy = Enemy.DamagedBy.Dark;
			}
			if (result.TypeFire > highest) {
				highest = result.TypeFire;
				dBy = Enemy.DamagedBy.Fire;
			}
			if (result.TypeIce > highest) {
				highest = result.TypeIce;
				dBy = Enemy.DamagedBy.Ice;
			}
			if (result.TypeShock > highest) {
				highest = result.TypeShock;
				dBy = Enemy.DamagedBy.Shock;
			}
		}

		return dBy;
	}

    /// <summary>
    /// Defaults to a basic key at scale 1 and ratio 1, and stays there when BaseValue is 0.
    /// Otherwise the ratio picks a scale from the table, multiplied by HitImpactScale. For example,
    /// Value 6 over BaseValue 2 is ratio 3, giving 0.75.
    /// </summary>
    public static void GetImpactInfo(HitResult result, out float impactScale, out string impactKey, out float resultRatio)
    {
        impactKey = "ImpactBasic";
        impactScale = 1f;
        resultRatio = 1f;
        
        if (result.BaseValue == 0)
        {
            return;
        }

        resultRatio = result.Value / result.BaseValue;
        if (result.Value == 0) {
            impactScale = 0.65f;
        }
        else {
            if (result.Value < 0) {
                // Shield results use the size of the ratio, so their scale follows the same table.
                resultRatio = Mathf.Abs(resultRatio);
            }
            if (resultRatio >= 3.0f) {
                impactScale = 0.75f;
            }
            else if (resultRatio >= 2f) {
                impactScale = 0.6f;
            }
            else if (resultRatio > 1f) {
                impactScale = 0.45f;
            }
            else if (resultRatio == 1f) {
                impactScale = 0.35f;
            }
            else if (resultRatio >= 0.5f) {
                impactScale = 0.31f;
            }
            else if (resultRatio >= 0.25f) {
                impactScale = 0.29f;
            }
            else {
                impactScale = 0.25f;
            }
        }
        impactScale = impactScale * GameManager.Instance.Config.HitImpactScale;
        
        float highest = float.MinValue;
        
        // Negative results show a heal impact and zero shows no damage; only positive results
        // choose a key by largest component.
        if (result.Value < 0) {
            impactKey = "ImpactHeal";
            return;
        }
        else if (result.Value == 0) {
            impactKey = "ImpactNoDamage";
            return;
        }

        if (result.TypeBasic > highest) {
            highest = result.TypeBasic;
            impactKey = "ImpactBasic";
        }
        if (result.TypeBlunt > highest) {
            highest = result.TypeBlunt;
            impactKey = "ImpactBlunt";
        }
        if (result.TypePierce > highest) {
            highest = result.TypePierce;
            impactKey = "ImpactPierce";
        }
        // Slice, Cure, Light and Dark can win the comparison but leave the key chosen by the
        // earlier winner.
        if (result.TypeSlice > highest) {
            highest = result.TypeSlice;
        }
        if (result.TypePoison > highest) {
            highest = result.TypePoison;
            impactKey = "ImpactPoison";
        }
        if (result.TypeCure > highest) {
            highest = result.TypeCure;
        }
        if (result.TypeLight > highest) {
            highest = result.TypeLight;
        }
        if (result.TypeDark > highest) {
            highest = result.TypeDark;
        }
        if (result.TypeFire > highest) {
            highest = result.TypeFire;
            impactKey = "ImpactFire";
        }
        if (result.TypeIce > highest) {
            highest = result.TypeIce;
            impactKey = "ImpactIce";
        }
		if (result.TypeShock > highest) {
			highest = result.TypeShock;
			impactKey = "ImpactShock";
        }
	}

    /// <summary>
    /// Colour of the largest component: white for physical types, green for poison, yellow for
    /// fire, cyan for ice. Cure, Light and Dark keep the previous winner's colour, and ties go to
    /// the earlier type.
    /// </summary>
    public static Color GetBlastColor(DamageInfo damage)
    {
        Color color = Color.white;

		float highest = float.MinValue;
		if (damage.Basic > highest) {
			highest = damage.Basic;
			color = Color.white;
		}
		if (damage.Blunt > highest) {
			highest = damage.Blunt;
			color = Color.white;
		}
		if (damage.Pierce > highest) {
			highest = damage.Pierce;
			color = Color.white;
		}
		if (damage.Slice > highest) {
			highest = damage.Slice;
			color = Color.white;
		}
		if (damage.Poison > highest) {
			highest = damage.Poison;
			color = Color.green;
		}
		if (damage.Cure > highest) {
			highest = damage.Cure;
		}
		if (damage.Light > highest) {
			highest = damage.Light;
		}
		if (damage.Dark > highest) {
			highest = damage.Dark;
		}
		if (damage.Fire > highest) {
			highest = damage.Fire;
			color = Color.yellow;
		}
		if (damage.Ice > highest) {
			highest = damage.Ice;
			color = Color.cyan;
		}

		return color;
	}

    /// <summary>
    /// Picks blast sprite, tint and glow from the largest damage component, with ties to the
    /// earlier type. The defaults apply to physical types, and shock alone lowers the glow to 1.2.
    /// </summary>
    public static void GetBlastStyleInfo(DamageInfo damage, out string spriteName, out Color color, out float glow)
    {
        GameConfig config = GameManager.Instance.Config;
        spriteName = "blast_circle";
        // Vector4 converts implicitly to Color, giving RGBA 1, 0.55, 0.15, 1 for types that do not
        // set their own colour.
        color = new Vector4(1.0f, 0.55f, 0.15f, 1.0f);
        glow = 1.6f;
        float highest = float.MinValue;
        if (damage.Basic > highest) {
            highest = damage.Basic;
            spriteName = "blast_circle";
        }
        if (damage.Blunt > highest) {
            highest = damage.Blunt;
            spriteName = "blast_circle";
        }
        if (damage.Pierce > highest) {
            highest = damage.Pierce;
            spriteName = "blast_circle";
        }
        if (damage.Slice > highest) {
            highest = damage.Slice;
            spriteName = "blast_circle";
        }
        if (damage.Poison > highest) {
            highest = damage.Poison;
            spriteName = "blast_circle_poison";
        }
        if (damage.Cure > highest) {
            highest = damage.Cure;
            spriteName = "blast_circle_cure";
        }
        if (damage.Light > highest) {
            highest = damage.Light;
        }
        if (damage.Dark > highest) {
            highest = damage.Dark;
        }
        if (damage.Fire > highest) {
            highest = damage.Fire;
            spriteName = "blast_circle_fire";
            color = config.BlastColorFire;
        }
        if (damage.Ice > highest) {
            highest = damage.Ice;
            spriteName = "blast_circle_ice";
            color = config.BlastColorIce;
        }
		if (damage.Shock > highest) {
			highest = damage.Shock;
            glow = 1.2f;
            spriteName = "blast_circle";
            color = config.BlastColorShock;
        }
	}
    
    /// <summary>
    /// Same sprite choice as GetBlastStyleInfo, except that shock is not considered.
    /// </summary>
    public static string GetBlastSpriteName(DamageInfo damage)
    {
        string spriteName = "blast_circle";
		float highest = float.MinValue;
		if (damage.Basic > highest) {
			highest = damage.Basic;
			spriteName = "blast_circle";
		}
		if (damage.Blunt > highest) {
			highest = damage.Blunt;
			spriteName = "blast_circle";
		}
		if (damage.Pierce > highest) {
			highest = damage.Pierce;
			spriteName = "blast_circle";
		}
		if (damage.Slice > highest) {
			highest = damage.Slice;
			spriteName = "blast_circle";
		}
		if (damage.Poison > highest) {
			highest = damage.Poison;
			spriteName = "blast_circle_poison";
		}
		if (damage.Cure > highest) {
			highest = damage.Cure;
			spriteName = "blast_circle_cure";
		}
		if (damage.Light > highest) {
			highest = damage.Light;
		}
		if (damage.Dark > highest) {
			highest = damage.Dark;
		}
		if (damage.Fire > highest) {
			highest = damage.Fire;
			spriteName = "blast_circle_fire";
		}
		if (damage.Ice > highest) {
			highest = damage.Ice;
			spriteName = "blast_circle_ice";
		}
		return spriteName;
	}

    /// <summary>
    /// Bombs always blast; fire and ice blast only once their blast upgrade is unlocked.
    /// </summary>
    bool IsProjBlast()
    {
        return arrowType == ArrowType.Bomb ||
            (arrowType == ArrowType.Fire && UpgradeManager.Instance.FireBlastUnlocked) ||
            (arrowType == ArrowType.Ice && UpgradeManager.Instance.IceBlastUnlocked);
    }

    bool IsProjLighting()
    {
        return arrowType == ArrowType.Shock;
    }

    /// <summary>
    /// Ice and fire map to their own blast keys and everything else to BombBlast.
    /// </summary>
    string GetBlastPrefabKey()
    {
        if (arrowType == ArrowType.Ice) {
            return "IceBlast";
        }
        else if (arrowType == ArrowType.Fire) {
            return "FireBlast";
        }
        return "BombBlast";
    }

    /// <summary>
    /// Impact sprite for a blast that hit no enemy; bombs use the blunt impact.
    /// </summary>
    string GetImpactBlastPrefabKey()
    {
        if (arrowType == ArrowType.Ice) {
            return "ImpactIce";
        }
        else if (arrowType == ArrowType.Fire) {
            return "ImpactFire";
        }
		return "ImpactBlunt";
	}

    DamageInfo GetBlastDamageInfo()
    {
        var damage = new DamageInfo();
        if (arrowType == ArrowType.Bomb) {
            damage.Blunt = UpgradeManager.Instance.BombBlastDamage;
        }
        else {
            damage = Info;
        }
        return damage;
    }

    /// <summary>
    /// Types other than bomb, ice and fire get radius 0.5.
    /// </summary>
    float GetBlastRadius()
    {
        if (arrowType == ArrowType.Bomb) {
            return UpgradeManager.Instance.BombBlastRadius;
        }
        else if (arrowType == ArrowType.Ice) {
            return UpgradeManager.Instance.IceBlastRadius;
        }
        else if (arrowType == ArrowType.Fire) {
            return UpgradeManager.Instance.FireBlastRadius;
        }
		return 0.5f;
    }

    /// <summary>
    /// Types other than bomb, ice and fire get force 2.
    /// </summary>
    float GetBlastForce()
    {
        if (arrowType == ArrowType.Bomb) {
            return UpgradeManager.Instance.BombBlastForce;
        }
        else if (arrowType == ArrowType.Ice) {
            return UpgradeManager.Instance.IceBlastForce;
        }
        else if (arrowType == ArrowType.Fire) {
            return UpgradeManager.Instance.FireBlastForce;
        }
        return 2f;
    }

	/// <summary>
	/// Has to run after m_shotByHero is set, because basic glow depends on it, and before
	/// ResetProj, which reads arrowType for pierce points.
	/// </summary>
	private void InitInfo(ArrowType type)
    {
        arrowType = type;

        GameConfig config = GameManager.Instance.Config;

        // The sprite's current block is read first, so other properties on it survive when only
        // glow colour and strength are replaced.
        MaterialPropertyBlock props = new MaterialPropertyBlock();
        ProjSprite.GetPropertyBlock(props);

        Color glowColor = config.BasicArrowGlowColor;
        float glowIntensity = m_shotByHero ? config.BasicArrowGlowIntensity : 0f;

		// Exactly one component is filled. Bomb counts as blunt, PoisonGlob as poison, and Basic,
		// Multi and Burst fall through to basic.
		Info = new DamageInfo();
        if (IsBlunt(arrowType)) {
			Info.Blunt = UpgradeManager.Instance.BasicDamage;
		} else if (IsSlice(arrowType)) {
			Info.Slice = UpgradeManager.Instance.BasicDamage;
		} else if (IsPierce(arrowType)) {
			Info.Pierce = UpgradeManager.Instance.BasicDamage;
            glowColor = config.PierceArrowGlowColor;
            glowIntensity = config.PierceArrowGlowIntensity;
		} else if (IsFire(arrowType)) {
			Info.Fire = UpgradeManager.Instance.FireImpactDamage;
            glowColor = config.FireArrowGlowColor;
            glowIntensity = config.FireArrowGlowIntensity;
		} else if (IsIce(arrowType)) {
			Info.Ice = UpgradeManager.Instance.BasicDamage;
            glowColor = config.IceArrowGlowColor;
            glowIntensity = config.IceArrowGlowIntensity;
		} else if (IsPoison(arrowType) || IsPoisonGlob(arrowType)) {
			Info.Poison = UpgradeManager.Instance.BasicPoison;
		} else if (IsCure(arrowType)) {
			Info.Cure = UpgradeManager.Instance.BasicDamage;
		} else if (IsLight(arrowType)) {
			Info.Light = UpgradeManager.Instance.BasicDamage;
		} else if (IsDark(arrowType)) {
			Info.Dark = UpgradeManager.Instance.BasicDamage;
		} else if (IsShock(arrowType)) {
            // Shock carries basic damage plus the arc-damage upgrade in a single component.
            Info.Shock = UpgradeManager.Instance.BasicDamage + UpgradeManager.Instance.ShockArrowArcDamage;
		}
        else {
            Info.Basic = UpgradeManager.Instance.BasicDamage;
        }

        // Only pierce, fire and ice set their own glow; all other types keep the basic colour with
        // hero-only intensity.
        props.SetColor("_TextureGlowColor", glowColor);
        props.SetFloat("_TextureGlow", glowIntensity);

        ProjSprite.SetPropertyBlock(props);
    }

	/// <summary>
	/// enemy stays null for boulders, so boulder damage is worked out without a host.
	/// </summary>
	public HitResult CalculateDamage(HitModifier hitMod, Enemy enemy = null)
	{
		return HitModifier.Calculate(Info, hitMod, enemy);
	}

    /// <summary>
    /// Multi and Burst count as basic here.
    /// </summary>
    public static bool IsBasic(Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.Basic || type == Projectile.ArrowType.Burst ||
            type == ArrowType.Multi;
    }

	/// <summary>
	/// Bomb counts as blunt here, which is why bomb arrows carry blunt damage in InitInfo.
	/// </summary>
	public static bool IsBlunt(Projectile.ArrowType type)
	{
        return type == Projectile.ArrowType.Blunt || type == Projectile.ArrowType.Bomb;
    }

	public static bool IsPierce(Projectile.ArrowType type)
	{
		return type == Projectile.ArrowType.Pierce;
	}

    public static bool IsSlice(Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.Slice;
    }

    public static bool IsFire(Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.Fire;
    }

    public static bool IsIce (Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.Ice;
    }

    public static bool IsPoison(Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.Poison;
    }

    public static bool IsPoisonGlob(Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.PoisonGlob;
    }

    public static bool IsCure(Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.Cure;
    }

	public static bool IsLight(Projectile.ArrowType type)
	{
		return type == Projectile.ArrowType.Light;
	}

	public static bool IsDark(Projectile.ArrowType type)
	{
		return type == Projectile.ArrowType.Dark;
	}

    public static bool IsBomb(Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.Bomb;
    }

    public static bool IsShock(Projectile.ArrowType type)
    {
        return type == Projectile.ArrowType.Shock;
    }

    /// <summary>
    /// Call order matters: flags first, InitInfo sets arrowType, ResetProj relies on it, then
    /// sprites and VFX. Position, velocity and rotation are set before activation so the first
    /// Update starts from pos. Speed 10 at 30 degrees gives velocity (8.66, 5).
    /// </summary>
    public void Shoot(LayerMask layerMask, Vector3 pos, float speed, float angle, ArrowType type, 
        bool isGood = true, bool isEnemyFriendlyFire = false, bool shotByHero = false)
    {
        m_shotByHero   = shotByHero;
        m_layerMask    = layerMask;
        m_isGood       = isGood;
        m_isEnemyFriendlyFire = isEnemyFriendlyFire;

        InitInfo(type);
        ResetProj();
        UpdateProjSprite();
		ActivateVFX();

        transform.position = pos;
        float rad = angle * Mathf.Deg2Rad;
        Velocity = new Vector3(Mathf.Cos(rad) * speed, Mathf.Sin(rad) * speed);
        transform.rotation = Quaternion.Euler(0f, 0f, angle);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides every shared VFX object, then shows at most one group. Types without a group show only
    /// the base sprite.
    /// </summary>
    private void ActivateVFX()
    {
        HideAllVFX();

		if (IsFire(arrowType)) {
            ShowFireArrowVFX();
        } else if (IsIce(arrowType)) {
			ShowIceArrowVFX();
		} else if (IsPierce(arrowType)) {
			ShowPierceArrowVFX();
		} else if (IsBomb(arrowType)) {
			ShowBombArrowVFX();
		} else if (IsShock(arrowType)) {
			ShowShockArrowVFX();
		} else if (IsPoison(arrowType)) {
			ShowPoisonArrowVFX();
		} else if (IsPoisonGlob(arrowType)) {
			ShowPoisonGlobArrowVFX();
		}
	}

	void HideAllVFX()
	{
        foreach (GameObject vfx in VFXGroupAll) {
			vfx.SetActive(false);
		}
	}

	/// <summary>
	/// In flight the flame uses a local rotation of 90; StickIn later switches it to a global
	/// offset with rotation 0.
	/// </summary>
	void ShowFireArrowVFX()
	{
		Fire.gameObject.SetActive(true);
		Fire.GlobalRotationOffset = false;
		Fire.Rotation = 90f;
		foreach (GameObject vfx in VFXGroupFire) {
			vfx.SetActive(true);
		}
	}

	void ShowIceArrowVFX()
	{
		foreach (GameObject vfx in VFXGroupIce) {
			vfx.SetActive(true);
		}
	}

	void ShowBombArrowVFX()
	{
		foreach (GameObject vfx in VFXGroupBomb) {
			vfx.SetActive(true);
		}
	}

	void ShowShockArrowVFX()
	{
		foreach (GameObject vfx in VFXGroupShock) {
			vfx.SetActive(true);
		}
	}

	void ShowPierceArrowVFX()
	{
		foreach (GameObject vfx in VFXGroupPierce) {
			vfx.SetActive(true);
		}
	}
    
	/// <summary>
	/// Poison and poison-glob share the PoisonBall animator, but each has its own VFX group.
	/// </summary>
	void ShowPoisonArrowVFX()
	{
        PoisonBall.gameObject.SetActive(true);
		foreach (GameObject vfx in VFXGroupPoison) {
			vfx.SetActive(true);
		}
	}
    
	void ShowPoisonGlobArrowVFX()
	{
        PoisonBall.gameObject.SetActive(true);
		foreach (GameObject vfx in VFXGroupPoisonGlob) {
			vfx.SetActive(true);
		}
	}

	/// <summary>
	/// Returns every per-shot field to its starting state. m_grounded is cleared last, which lets
	/// Update start flying the projectile.
	/// </summary>
	void ResetProj()
	{
        UnlinkHost();

        m_scoreHit = false;
        Fire.gameObject.SetActive(false);
        Fire.GlobalRotationOffset = false;
        Fire.Rotation = 0f;

        PoisonBall.gameObject.SetActive(false);

        ProjSprite.gameObject.SetActive(true);
        ProjStuckSprite.gameObject.SetActive(false);
        // Flying projectiles sort on a fixed layer with a rotating depth; SetHost changes both
        // when the projectile sticks.
        SortingGroup.sortingLayerName = "Midground_03";
        SortingGroup.sortingOrder = GetNextDepth();

        m_pendingRecycle = false;
        m_hideThenRecycle = false;
		m_deflectedThisFrame = false;
		m_deflectedCooldown = 0f;
        m_hit.Clear();
        m_raycastHits.Clear();
        // Only Pierce arrows start with pierce points, taken from the current upgrade.
        m_piercePoints = arrowType == ArrowType.Pierce ? UpgradeManager.Instance.BasicPierce : 0;

        ProjSprite.color = ProjStuckSprite.color = Color.white;
        foreach (SpriteRenderer sprite in Sprites) {
            sprite.color = Color.white;
        }

		m_groundedCooldown = 0f;
		m_grounded = false;
	}

    void UnlinkHost()
    {
        RemoveHostListeners();
        Host = null;
    }

    /// <summary>
    /// Sprite names come from config by type and good/bad side; the stuck sprite is loaded now so
    /// StickIn only has to toggle objects.
    /// </summary>
    void UpdateProjSprite()
	{
        ProjSprite.sprite = SpriteManager.Instance.GetSprite(GetSpriteName(arrowType, m_isGood));
        ProjStuckSprite.sprite = SpriteManager.Instance.GetSprite(GetStuckSpriteName(arrowType, m_isGood));
	}

    /// <summary>
    /// Types without an entry here, namely Blunt, Slice, Cure, Light and Dark, fall back to the
    /// good basic sprite; only Basic has a bad variant.
    /// </summary>
    public static string GetSpriteName(Projectile.ArrowType arrowType, bool isGood = true)
    {
		GameConfig config = GameManager.Instance.Config;
		string name = config.arrow_basic;
		if (arrowType == Projectile.ArrowType.Basic) {
			name = isGood ? config.arrow_basic : config.arrow_basic_bad;
		} else if (arrowType == Projectile.ArrowType.Bomb) {
			name = config.arrow_bomb;
		} else if (arrowType == Projectile.ArrowType.Multi) {
			name = config.arrow_multi;
		} else if (arrowType == Projectile.ArrowType.Burst) {
			name = config.arrow_rapid;
		} else if (arrowType == Projectile.ArrowType.Pierce) {
			name = config.arrow_pierce;
		} else if (arrowType == Projectile.ArrowType.Fire) {
			name = config.arrow_fire;
		} else if (arrowType == Projectile.ArrowType.Ice) {
			name = config.arrow_ice;
		} else if (arrowType == Projectile.ArrowType.Shock) {
			name = config.arrow_shock;
		} else if (arrowType == Projectile.ArrowType.Poison) {
			name = config.arrow_poison;
		} else if (arrowType == Projectile.ArrowType.PoisonGlob) {
			name = config.arrow_poisonGlob;
		}

		return name;
	}

	/// <summary>
	/// Stuck counterpart of GetSpriteName, with the same fallback and the same single bad variant.
	/// </summary>
	public static string GetStuckSpriteName(Projectile.ArrowType arrowType, bool isGood = true)
    {
		GameConfig config = GameManager.Instance.Config;
		string name = config.arrow_basic_stuck;
		if (arrowType == Projectile.ArrowType.Basic) {
			name = isGood ? config.arrow_basic_stuck : config.arrow_basic_bad_stuck;
		} else if (arrowType == Projectile.ArrowType.Bomb) {
			name = config.arrow_bomb_stuck;
		} else if (arrowType == Projectile.ArrowType.Multi) {
			name = config.arrow_multi_stuck;
		} else if (arrowType == Projectile.ArrowType.Burst) {
			name = config.arrow_rapid_stuck;
		} else if (arrowType == Projectile.ArrowType.Pierce) {
			name = config.arrow_pierce_stuck;
		} else if (arrowType == Projectile.ArrowType.Fire) {
			name = config.arrow_fire_stuck;
		} else if (arrowType == Projectile.ArrowType.Ice) {
			name = config.arrow_ice_stuck;
		} else if (arrowType == Projectile.ArrowType.Shock) {
			name = config.arrow_shock_stuck;
		}
		else if (arrowType == Projectile.ArrowType.Poison) {
			name = config.arrow_poison_stuck;
		}
		else if (arrowType == Projectile.ArrowType.PoisonGlob) {
			name = config.arrow_poisonGlob_stuck;
		}

		return name;
	}

    /// <summary>
    /// Menu icon per type; the same types as in GetSpriteName fall back to the basic icon.
    /// </summary>
    public static string GetSpriteIconName(Projectile.ArrowType arrowType)
    {
		GameConfig config = GameManager.Instance.Config;
		string name = config.arrow_basic_icon;
		if (arrowType == Projectile.ArrowType.Basic) {
			name = config.arrow_basic_icon;
		} else if (arrowType == Projectile.ArrowType.Bomb) {
			name = config.arrow_bomb_icon;
		} else if (arrowType == Projectile.ArrowType.Multi) {
			name = config.arrow_multi_icon;
		} else if (arrowType == Projectile.ArrowType.Burst) {
			name = config.arrow_rapid_icon;
		} else if (arrowType == Projectile.ArrowType.Pierce) {
			name = config.arrow_pierce_icon;
		} else if (arrowType == Projectile.ArrowType.Fire) {
			name = config.arrow_fire_icon;
		} else if (arrowType == Projectile.ArrowType.Ice) {
			name = config.arrow_ice_icon;
		} else if (arrowType == Projectile.ArrowType.Shock) {
			name = config.arrow_shock_icon;
		} else if (arrowType == Projectile.ArrowType.Poison) {
			name = config.arrow_poison_icon;
		} else if (arrowType == Projectile.ArrowType.PoisonGlob) {
            name = config.arrow_poisonGlob_icon;
        }

		return name;
	}

	/// <summary>
	/// m_pendingRecycle is cleared before SetActive(false), so the OnDisable call it triggers does
	/// not run Recycle a second time.
	/// </summary>
	private void Recycle()
    {
        UnlinkHost();
        m_pendingRecycle = false;
        m_hit.Clear();
        m_raycastHits.Clear();
        gameObject.SetActive(false);
        PrefabManager.Instance.ReleaseArrowInstance(gameObject);
    }

    /// <summary>
    /// Detaches from any host transform under the temp container, then lets Update count down 3 s
    /// (0.5 s for Shock) before recycling. Effects spawned on this frame still play while the
    /// projectile is invisible.
    /// </summary>
    void HideThenRecycle()
    {
        if (m_hideThenRecycle) {
            return;
        }

        m_hideThenRecycle = true;

        transform.SetParent(GameManager.Instance.TempContainer.transform);

        m_grounded = true;
        m_groundedCooldown = GetGroundedCooldownForHiding();
        ProjSprite.gameObject.SetActive(false);
        ProjStuckSprite.gameObject.SetActive(false);

        Fire.gameObject.SetActive(false);
        PoisonBall.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hidden Shock arrows wait 0.5 s before recycling; every other type waits 3 s.
    /// </summary>
    float GetGroundedCooldownForHiding()
    {
        if (IsShock(arrowType)) {
            return 0.5f;
        }
        return 3f;
    }

    /// <summary>
    /// Non-sticking types are only grounded with zero cooldown, so the next Update recycles them.
    /// Sticking types swap to the stuck sprite, optionally reparent and stay for
    /// MAX_GROUNDED_COOLDOWN.
    /// </summary>
    public void StickIn(Transform trans = null)
    {
        m_grounded = true;
        m_pendingRecycle = true;

        if (!CanStickInThings())
        {
            m_groundedCooldown = 0f;
            return;
        }

        m_groundedCooldown = MAX_GROUNDED_COOLDOWN;
        if (trans != null) {
            transform.SetParent(trans);
        }
        ProjSprite.gameObject.SetActive(false);
        ProjStuckSprite.gameObject.SetActive(true);
        // A burning arrow keeps its flame, now turned through a global offset instead of the 90
        // degree flight angle.
        if (Fire.gameObject.activeSelf) {
            Fire.GlobalRotationOffset = true;
            Fire.Rotation = 0f;
        }
    }

    /// <summary>
    /// Recycles if the object is disabled while still stuck, so its host links and hit lists are
    /// cleared before it returns to the pool.
    /// </summary>
    private void OnDisable()
    {
        if (m_pendingRecycle) {
            Recycle();
        }
    }
}
