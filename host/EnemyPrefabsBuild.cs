using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// The builders behind <see cref="EnemyPrefabs"/>: one per script class, each giving the prefab
/// just the children and components its script looks up. The root's pivot is the middle of the
/// body (BodyGroup sits there, as ResetBody puts it back to the root); GroundPoint is under the
/// feet. Hit parts carry a HitModifier and a non-trigger CircleCollider2D on the "Enemy" layer
/// ("Friend" for allies).
/// </summary>
public static partial class EnemyPrefabs
{
    /// <summary>What the shared body builder made, for the per-class builders to wire.</summary>
    class Parts
    {
        public GameObject GroundPoint;
        public GameObject BodyGroup;
        public SpriteRenderer Body;
        public HitModifier BodyHit;
        public GameObject Head;
        public HitModifier Helmet;
        public HitModifier Shield;
        public SpriteRenderer FrozenFg;
        public SpriteRenderer FrozenBg;
        public SpriteRenderer[] OtherParts = new SpriteRenderer[0];
        public SpriteRenderer[] DamageParts = new SpriteRenderer[0];
    }

    // ---------------------------------------------------------------- Enemy (walkers and allies)

    static void BuildWalker(GameObject root, Spec s, GameAssets a)
    {
        Enemy e = Build.Add<Enemy>(root);
        Parts p = Body(root, s, a);
        Wire(e, root, s, p, a);
        Kinematic(root);
    }

    // ---------------------------------------------------------------- EnemyArcher

    static void BuildArcher(GameObject root, Spec s, GameAssets a)
    {
        EnemyArcher e = Build.Add<EnemyArcher>(root);
        Parts p = Body(root, s, a);
        Wire(e, root, s, p, a);
        Kinematic(root);

        // The bow arm has its own animator, driven by the ShootState integer.
        GameObject arms = Build.Child(p.BodyGroup, "Arms", s.Layer, new Vector3(-0.2f * s.Size, 0.1f * s.Size, 0f));
        SpriteRenderer bow = SpriteOn(arms, a, s.Art + "_bow", 2);
        e.ArcherAnimationController = Build.Add<Animator>(arms);
        GameObject arrow = Build.Child(arms, "Arrow", s.Layer, new Vector3(-0.1f * s.Size, 0f, 0f));
        SpriteRenderer arrowSprite = SpriteOn(arrow, a, "arrow_basic_bad", 3);
        e.ArrowSprites = new[] { arrowSprite };
        e.LaunchPoint = Build.Child(arms, "LaunchPoint", s.Layer, new Vector3(-0.25f * s.Size, 0f, 0f));
        e.OtherParts = Append(e.OtherParts, bow, arrowSprite);
        e.HideOnDeath = new[] { arms };

        e.ArrowType = Projectile.ArrowType.Basic;
        // Shots that carry from the archer's stop (x 7 for enemies) to the castle at x -7.5; an
        // ally's from in front of the castle to the middle of the field.
        e.MarchLenBeforeShooting = s.Ally ? 0f : 2.5f;
        e.ShootPowerRange = s.Ally ? new Vector2(8f, 9.5f) : new Vector2(11f, 13f);
        e.ShootAngleOffset = 35f;
        e.ShootAngleVariance = new Vector2(0f, 10f);
        e.ShootWildOffset = 40f;
        e.LoadTime = 2f;
        e.AimTime = 2.5f;
        e.ShotsBeforeMoving = 2;
        e.MoveAfterShootDist = new Vector2(0.5f, 1.5f);
        // Allies stand a little ahead of the castle, spread out.
        e.TargetMovePosOffset = s.Ally ? new Vector2(1.5f, 3f) : Vector2.zero;
    }

    // ---------------------------------------------------------------- EnemyWizard

    static void BuildWizard(GameObject root, Spec s, GameAssets a)
    {
        EnemyWizard e = Build.Add<EnemyWizard>(root);
        Parts p = Body(root, s, a);
        Wire(e, root, s, p, a);
        Kinematic(root);

        GameObject staff = Build.Child(p.BodyGroup, "Staff", s.Layer, new Vector3(-0.25f * s.Size, 0.1f * s.Size, 0f));
        SpriteRenderer staffSprite = SpriteOn(staff, a, s.Art + "_staff", 2);
        e.EnergyBall = Build.Child(staff, "EnergyBall", s.Layer, new Vector3(0f, 0.35f * s.Size, 0f));
        SpriteOn(e.EnergyBall, a, s.Art + "_energy_ball", 4);
        e.EnergyBall.SetActive(false);
        e.OtherParts = Append(e.OtherParts, staffSprite);

        e.AmmoPrefab = s.Ammo;
        e.BurstCount = s.Burst;
        e.BurstDelay = 0.4f;
        // Deploys once left of x 6; the lob carries about 10-14 units, onto the castle.
        e.TravelBeforeDeploy = 3f;
        e.MovementAfterShots = 1f;
        e.ShootPowerRange = new Vector2(9f, 10.5f);
        e.ShootAngleOffset = 45f;
        e.ShootAngleVariance = new Vector2(0f, 10f);
        e.ShootGravityScale = 0.8f;
        e.ShootVelocityScale = 1f;
        e.ChargeTime = 2.5f;
        e.AimTime = 1f;
        e.ShotCooldown = 3f;
        e.ShotsBeforeMoving = 2;
    }

    // ---------------------------------------------------------------- EnemyFlying

    static void BuildFlyer(GameObject root, Spec s, GameAssets a)
    {
        EnemyFlying e = Build.Add<EnemyFlying>(root);
        Parts p = Body(root, s, a);
        Wire(e, root, s, p, a);
        Kinematic(root);
        // Flyers take blasts as knockback (the body stays kinematic) and keep their rotation.
        e.AlignWithGround = false;
        // The ground point hangs below the flyer: its depth is the height kept over the ground
        // (plus the level's FlyingElevationOffset), randomized per spawn.
        p.GroundPoint.transform.localPosition = new Vector3(0f, -2.5f, 0f);
        Build.Add<GroundPointRandomizer>(p.GroundPoint, r =>
        {
            r.Range = new Vector2(2.2f, 3.2f);
            r.FrequencyOffsetMode = GroundPointRandomizer.RandomMode.AtStart;
        });

        e.FlyAnimTrigger = "Flying";
        e.YOffsetFrequency = 2f;
        e.YOffsetFrequencyVariance = new Vector2(0.8f, 1.2f);
        e.YOffsetAmplitude = 0.3f;
        e.YOffsetAmplitudeVariance = new Vector2(0.7f, 1.3f);
        e.FlyTimeAtStart = new Vector2(4f, 7f);
        e.FlyTimeAfterStart = new Vector2(3f, 6f);
        e.ChargeUpTime = 2.5f;
        e.ChargeCooldown = 2f;
        e.ShootPowerRange = new Vector2(8f, 10f);

        if (s.EnergyBall)
        {
            e.AmmoPrefab = s.Ammo;
            e.EnergyBall = Build.Child(p.BodyGroup, "EnergyBall", s.Layer, new Vector3(-0.6f * s.Size, 0.1f * s.Size, 0f));
            SpriteOn(e.EnergyBall, a, s.Art + "_energy_ball", 4);
            e.EnergyBall.SetActive(false);
        }
        if (s.Rider)
        {
            GameObject rider = Build.Child(p.BodyGroup, "Rider", s.Layer, new Vector3(0.05f * s.Size, 0.4f * s.Size, 0f));
            SpriteRenderer riderSprite = SpriteOn(rider, a, s.Art + "_rider", 1);
            Build.Add<CircleCollider2D>(rider, c => c.radius = 0.18f * s.Size);
            // Shooting the rider knocks it off: it has its own hp, falls, and does not hurt the mount.
            e.Rider = Build.Add<HitModifier>(rider, h =>
            {
                h.hp = 1;
                h.DamagesHost = false;
                h.FlingOnDeath = true;
                h.deathSound = Enemy.DeathSound.Humanoid;
                h.hitSound = Enemy.DeathSound.HitFlesh;
            });
            e.OtherParts = Append(e.OtherParts, riderSprite);
        }
        // The carry point is always there: LateUpdate hides it when nothing is carried.
        e.CarryObject = Build.Child(p.BodyGroup, "CarryObject", s.Layer, new Vector3(0f, -0.45f * s.Size, 0f));
        e.CarryObject.SetActive(false);
        e.BombAmmoPrefab = s.BombAmmo ?? string.Empty;
    }

    // ---------------------------------------------------------------- EnemyBombCarrier

    static void BuildBombCarrier(GameObject root, Spec s, GameAssets a)
    {
        EnemyBombCarrier e = Build.Add<EnemyBombCarrier>(root);
        Parts p = Body(root, s, a);
        Wire(e, root, s, p, a);
        Kinematic(root);

        // The ammo is held over the head.
        e.CarryObject = Build.Child(p.BodyGroup, "CarryObject", s.Layer, new Vector3(0f, 0.75f * s.Size, 0f));
        e.CarrierAi = s.Ai;
        e.CatapultAmmoTypes = s.CatapultAmmo;
        e.PickupRange = 0.5f;
        e.PushingSpeed = 0.35f;
        e.FuseTime = 20f;
        e.LightFuseRange = 5f;
        // A suicide bomber's bomb appears 3 behind it, and a bomb at x 14 or more is removed at
        // once: spawning 1 nearer keeps the bomb of one third in its wave (x 11.25) on the ground.
        e.SpawnOffset = s.Ai == EnemyBombCarrier.BombCarrierAi.SuicideBomber ? -1f : 0f;
    }

    // ---------------------------------------------------------------- EnemyCatapult

    static void BuildCatapult(GameObject root, Spec s, GameAssets a)
    {
        EnemyCatapult e = Build.Add<EnemyCatapult>(root);
        Build.Add<Animator>(root);
        Build.Add<Dissolver>(root);
        Kinematic(root);
        float k = s.Size;
        string layer = s.Layer;

        // Facing left (Forward -1, x scale +1): the front wheel is at -x, the back wheel and the
        // crank at +x, where the crew pushes.
        GameObject ground = Build.Child(root, "GroundPoint", layer, new Vector3(0f, -0.65f * k, 0f));
        GameObject oneDead = Build.Child(root, "OneWheelDeadGroundPoint", layer, new Vector3(0f, -0.5f * k, 0f));
        GameObject twoDead = Build.Child(root, "TwoWheelsDeadGroundPoint", layer, new Vector3(0f, -0.38f * k, 0f));
        GameObject bodyGroup = Build.Child(root, "BodyGroup", layer);

        GameObject bg = Build.Child(bodyGroup, "Bg", layer);
        SortingGroup bgGroup = Build.Add<SortingGroup>(bg);
        SpriteOn(bg, a, s.Art + "_bg", 0);

        GameObject fg = Build.Child(bodyGroup, "Fg", layer);
        SortingGroup fgGroup = Build.Add<SortingGroup>(fg);
        GameObject frame = Build.Child(fg, "Frame", layer);
        SpriteRenderer body = SpriteOn(frame, a, s.Art + "_frame", 0);
        Build.Add<CircleCollider2D>(frame, c => c.radius = 0.4f * k);
        HitModifier bodyHit = Build.Add<HitModifier>(frame, h => Mods(h, s));

        GameObject arm = Build.Child(fg, "Arm", layer, new Vector3(0.1f * k, 0.2f * k, 0f));
        SpriteOn(arm, a, s.Art + "_arm", 1);
        Animator armAnimator = Build.Add<Animator>(arm);
        GameObject bucket = Build.Child(arm, "Bucket", layer, new Vector3(0.5f * k, 0.25f * k, 0f));
        SpriteOn(bucket, a, s.Art + "_bucket", 2);
        Animator ammoAnimator = Build.Add<Animator>(bucket);
        GameObject ammoSpot = Build.Child(bucket, "AmmoSpot", layer, new Vector3(0f, 0.1f * k, 0f));

        GameObject weight = Build.Child(fg, "CounterWeight", layer, new Vector3(-0.3f * k, 0.1f * k, 0f));
        SpriteOn(weight, a, s.Art + "_counterweight", 3);
        Build.Add<CircleCollider2D>(weight, c => c.radius = 0.18f * k);
        HitModifier counterWeight = Build.Add<HitModifier>(weight, h => Part(h, s, 3));

        GameObject wheels = Build.Child(bodyGroup, "Wheels", layer);
        SortingGroup wheelGroup = Build.Add<SortingGroup>(wheels);
        GameObject front = Build.Child(wheels, "WheelFront", layer, new Vector3(-0.55f * k, -0.4f * k, 0f));
        SpriteOn(front, a, s.Art + "_wheel", 0);
        Build.Add<CircleCollider2D>(front, c => c.radius = 0.25f * k);
        HitModifier wheelFront = Build.Add<HitModifier>(front, h => Part(h, s, 2));
        GameObject back = Build.Child(wheels, "WheelBack", layer, new Vector3(0.55f * k, -0.4f * k, 0f));
        SpriteOn(back, a, s.Art + "_wheel", 0);
        Build.Add<CircleCollider2D>(back, c => c.radius = 0.25f * k);
        HitModifier wheelBack = Build.Add<HitModifier>(back, h => Part(h, s, 2));

        GameObject crank = Build.Child(root, "CrankSpot", layer, new Vector3(1.05f * k, -0.3f * k, 0f));
        GameObject flag = Build.Child(bodyGroup, "Flag", layer, new Vector3(0.6f * k, 0.5f * k, 0f));
        SpriteOn(flag, a, s.Art + "_flag", 4);

        GameObject repair = Build.Child(root, "RepairIndicator", layer, new Vector3(0f, -0.9f * k, 0f));
        SpriteOn(repair, a, "icon_repair", 0);
        repair.SetActive(false);
        SpriteRenderer boss = Indicator(root, "BossIndicator", a, "icon_boss", layer);

        e.PrefabKey = s.Key;
        e.StatHp = s.Hp;
        e.StatSpeed = s.Speed;
        e.StatSpeedVariance = Vector2.one;
        e.Width = s.Width;
        e.Forward = -1f;
        e.GroundPoint = ground;
        e.BodyGroup = bodyGroup;
        e.Body = body;
        e.BodyHitModifier = bodyHit;
        e.BossIndicator = boss;
        e.RepairIndicator = repair;
        e.OtherParts = new SpriteRenderer[0];
        e.DamageParts = new[] { body };
        e.HideOnDeath = new[] { flag };
        e.AoEDamageOverrides = new HitModifier[0];
        e.RepairTime = 4f;
        // It rolls with the ground (and tilts, once moving, when a wheel is broken). AlwaysRotate
        // would turn it to -90 degrees wherever no ground is under it yet (a zero ground normal).
        e.AlignWithGround = true;
        e.AlwaysRotate = false;
        e.KnockbackModifier = 0f;
        e.GroundSlotRange = 2;
        e.spewDebrisType = s.Debris;
        e.SplatVfxKey = s.Splat;
        e.deathSound = s.DeathSound;
        e.Conductive = s.Conductive;
        e.Poisonable = s.Poisonable;

        e.Wheels = new[] { front, back };
        e.AlwaysPointUp = new[] { flag };
        e.AmmoSpot = ammoSpot;
        e.ArmAnimator = armAnimator;
        e.AmmoAnimator = ammoAnimator;
        e.FgSortingGroup = fgGroup;
        e.BgSortingGroup = bgGroup;
        e.WheelSortingGroup = wheelGroup;
        e.WheelFront = wheelFront;
        e.WheelBack = wheelBack;
        e.CounterWeight = counterWeight;
        e.CrankSpot = crank;
        e.OneWheelDeadGroundPoint = oneDead;
        e.TwoWheelsDeadGroundPoint = twoDead;
        e.TravelBeforeDeploy = 2.5f;
        // A lob that carries 12-17 units, from about x 6 onto the castle at x -7.5.
        e.ShootPowerScale = 1f;
        e.ShootGravityScale = 1f;
        e.ShootPowerRange = new Vector2(11f, 12.5f);
        e.ShootAngleOffset = 50f;
        e.ShootAngleVariance = new Vector2(0f, 8f);
        e.CrankTime = 4f;
        e.LoadDelay = 1f;
        e.LoadTime = 2f;
        e.PrimeTime = 1.5f;
        e.AimTime = 1.5f;
        e.FireTime = 0.5f;
        e.ShotCooldown = 3f;
        e.ShotsBeforeMoving = s.ShotsBeforeMoving;
        e.MovementAfterShots = 1f;
        e.TestLoadCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        e.CrankCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        e.LoadCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        // Firing swings the arm from cranked (1) back to rest (0).
        e.FireCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
    }

    // ---------------------------------------------------------------- shared parts

    /// <summary>
    /// The parts every walker and flyer has: GroundPoint, BodyGroup with the Body hit part, a Head
    /// (or not, by shape), helmet and shield where the data asks, the ice overlays, and the cover,
    /// boss and ally indicators.
    /// </summary>
    static Parts Body(GameObject root, Spec s, GameAssets a)
    {
        Parts p = new Parts();
        float k = s.Size;
        string layer = s.Layer;
        Build.Add<Animator>(root);
        Build.Add<Dissolver>(root);

        Vector2 bodyAt, headAt;
        float bodyR, headR, feet;
        switch (s.Shape)
        {
            case Shape.Beast:
                bodyAt = new Vector2(0.1f, 0f); bodyR = 0.35f; headAt = new Vector2(-0.4f, 0.15f); headR = 0.18f; feet = -0.5f;
                break;
            case Shape.Blob:
                bodyAt = Vector2.zero; bodyR = 0.45f; headAt = Vector2.zero; headR = 0f; feet = -0.5f;
                break;
            case Shape.Winged:
                bodyAt = Vector2.zero; bodyR = 0.35f; headAt = new Vector2(-0.45f, 0.15f); headR = 0.16f; feet = -0.45f;
                break;
            case Shape.Skull:
                bodyAt = Vector2.zero; bodyR = 0.45f; headAt = Vector2.zero; headR = 0f; feet = -0.5f;
                break;
            default:
                bodyAt = new Vector2(0f, -0.05f); bodyR = 0.3f; headAt = new Vector2(0f, 0.33f); headR = 0.16f; feet = -0.5f;
                break;
        }

        p.GroundPoint = Build.Child(root, "GroundPoint", layer, new Vector3(0f, feet * k, 0f));
        p.BodyGroup = Build.Child(root, "BodyGroup", layer);

        GameObject body = Build.Child(p.BodyGroup, "Body", layer, bodyAt * k);
        p.Body = SpriteOn(body, a, s.Art + "_body", 0);
        Build.Add<CircleCollider2D>(body, c => c.radius = bodyR * k);
        p.BodyHit = Build.Add<HitModifier>(body, h => Mods(h, s));
        if (s.RandomScale != Vector2.zero)
        {
            Build.Add<RandomScale>(body, r => r.ScaleRange = s.RandomScale);
        }

        SpriteRenderer headSprite = null;
        if (headR > 0f)
        {
            p.Head = Build.Child(p.BodyGroup, "Head", layer, headAt * k);
            headSprite = SpriteOn(p.Head, a, s.Art + "_head", 1);
            Build.Add<CircleCollider2D>(p.Head, c => c.radius = headR * k);
            HitModifier head = Build.Add<HitModifier>(p.Head, h =>
            {
                Mods(h, s);
                h.IsHead = true;
                h.BasicMult = s.HeadMult;
                h.PierceMult = s.HeadMult * s.PierceMult;
                h.BluntMult = s.HeadMult;
                h.SliceMult = s.HeadMult;
            });
            if (s.Faces > 0)
            {
                GameObject face = Build.Child(p.Head, "Face", layer);
                SpriteRenderer faceSprite = SpriteOn(face, a, s.Art + "_face_01", 2);
                Sprite[] faces = new Sprite[s.Faces];
                for (int i = 0; i < s.Faces; i++)
                {
                    faces[i] = a.Sprite(string.Format("{0}_face_{1:00}", s.Art, i + 1));
                }
                Build.Add<RandomFace>(face, f =>
                {
                    f.Face = faceSprite;
                    f.faces = faces;
                });
                p.OtherParts = Append(p.OtherParts, faceSprite);
            }
            if (s.HelmetHp > 0)
            {
                // The helmet covers the head: it takes the hit, does not hurt the wearer, and
                // when it breaks the head under it becomes hittable.
                GameObject helmet = Build.Child(p.BodyGroup, "Helmet", layer, (headAt + new Vector2(0f, 0.03f)) * k);
                SpriteRenderer helmetSprite = SpriteOn(Build.Child(helmet, "HelmetSprite", layer), a, s.Art + "_helmet", 3);
                Build.Add<CircleCollider2D>(helmet, c => c.radius = (headR + 0.04f) * k);
                p.Helmet = Build.Add<HitModifier>(helmet, h =>
                {
                    Part(h, s, s.HelmetHp);
                    h.IsHelmet = true;
                    h.VisualWhenActive = helmetSprite.gameObject;
                    h.HitDebrisKey = "Debris_Metal";
                    h.hitSound = Enemy.DeathSound.DamageMetal;
                    h.deathSound = Enemy.DeathSound.BreakMetal;
                });
                head.Parent = p.Helmet;
                p.OtherParts = Append(p.OtherParts, helmetSprite);
            }
        }
        if (s.ShieldHp > 0)
        {
            // A shield held in front (toward -x while walking left): it stops arrows, cancels
            // pierce, and breaks after its hp.
            GameObject shield = Build.Child(p.BodyGroup, "Shield", layer, new Vector3(-0.32f * k, -0.05f * k, 0f));
            SpriteRenderer shieldSprite = SpriteOn(Build.Child(shield, "ShieldSprite", layer), a, s.Art + "_shield", 4);
            Build.Add<CircleCollider2D>(shield, c => c.radius = 0.22f * k);
            p.Shield = Build.Add<HitModifier>(shield, h =>
            {
                Part(h, s, s.ShieldHp);
                h.CancelsPierce = true;
                h.VisualWhenActive = shieldSprite.gameObject;
                h.HitDebrisKey = "Debris_Wood";
                h.hitSound = Enemy.DeathSound.DamageWood;
                h.deathSound = Enemy.DeathSound.BreakWood;
            });
            p.OtherParts = Append(p.OtherParts, shieldSprite);
        }

        GameObject iceBg = Build.Child(p.BodyGroup, "FrozenBg", layer);
        p.FrozenBg = SpriteOn(iceBg, a, "ice_block_bg", 0);
        iceBg.SetActive(false);
        GameObject iceFg = Build.Child(p.BodyGroup, "FrozenFg", layer);
        p.FrozenFg = SpriteOn(iceFg, a, "ice_block_fg", 0);
        iceFg.SetActive(false);

        if (headSprite != null)
        {
            p.OtherParts = Append(p.OtherParts, headSprite);
            p.DamageParts = new[] { p.Body, headSprite };
        }
        else
        {
            p.DamageParts = new[] { p.Body };
        }
        return p;
    }

    /// <summary>The Enemy fields every kind shares, as the inspector would set them.</summary>
    static void Wire(Enemy e, GameObject root, Spec s, Parts p, GameAssets a)
    {
        e.PrefabKey = s.Key;
        e.StatHp = s.Hp;
        e.StatSpeed = s.Speed;
        e.StatSpeedVariance = new Vector2(0.9f, 1.1f);
        e.WalkSpeed = 1f;
        e.Width = s.Width;
        e.Forward = s.Forward;
        e.IsAlly = s.Ally;
        e.AllyHeal = s.Heal;
        e.StatHealAmount = s.HealAmount;
        e.KnockbackModifier = s.KnockbackModifier;
        e.Conductive = s.Conductive;
        e.Poisonable = s.Poisonable;
        e.GroundPoint = p.GroundPoint;
        e.BodyGroup = p.BodyGroup;
        e.Body = p.Body;
        e.BodyHitModifier = p.BodyHit;
        e.Head = p.Head;
        e.FrozenFg = p.FrozenFg;
        e.FrozenBg = p.FrozenBg;
        e.OtherParts = p.OtherParts;
        e.DamageParts = p.DamageParts;
        e.HideOnDeath = new GameObject[0];
        e.AoEDamageOverrides = new HitModifier[0];
        e.DissolveOnDeath = s.Dissolve;
        e.AlignWithGround = s.AlignWithGround;
        e.AlignToGroundRotRate = 5f;
        e.spewDebrisType = s.Debris;
        e.SplatVfxKey = s.Splat;
        e.SplatScale = 0.5f * s.Size;
        e.deathSound = s.DeathSound;
        e.HurtSpeedCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.6f);
        if (s.PoisonOnDeath)
        {
            e.SpecialEffectOnDeath = "PoisonExplosion";
        }
        if (s.Jumps)
        {
            // Hops along, and jumps when hit. Jumpers take no lethal fall damage.
            e.RandomJumpTimer = new Vector2(1.5f, 3f);
            e.RandomJumpAngleRange = new Vector2(10f, 30f);
            e.RandomJumpSpeed = new Vector2(3f, 4.5f);
            e.RandomJumpZone = new Vector2(-9f, 9f);
            e.JumpAfterHit = true;
        }

        // The cover icon under the feet (caves), the boss icon, the ally icon.
        e.CoverIndicator = Indicator(root, "CoverIndicator", a, "icon_half_cover", s.Layer);
        e.BossIndicator = Indicator(root, "BossIndicator", a, "icon_boss", s.Layer);
        if (s.Ally)
        {
            e.AllyIndicator = Indicator(root, "AllyIndicator", a, "icon_ally", s.Layer).gameObject;
        }

        if (!string.IsNullOrEmpty(s.BoulderOnDeath))
        {
            Build.Add<OnDeathBoulderMaker>(p.BodyGroup, m =>
            {
                m.Host = e;
                m.BoulderKey = s.BoulderOnDeath;
                m.Radius = 0.2f;
                m.OrConditions = s.BoulderOnDeathIf;
                m.AndConditions = new Enemy.DamagedBy[0];
            });
        }
    }

    /// <summary>
    /// Every kind gets a kinematic body (Enemy.Initialize puts it back to kinematic): blasts and
    /// jumps make a walker dynamic for a while, and with a body its parts are not solid walls for
    /// the boulders and blasted bodies that the physics moves.
    /// </summary>
    static void Kinematic(GameObject root)
    {
        Build.Add<Rigidbody2D>(root, rb =>
        {
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.gravityScale = 1f;
        });
    }

    /// <summary>The damage multipliers and sounds of a part that hurts its host.</summary>
    static void Mods(HitModifier h, Spec s)
    {
        h.BasicMult = 1f;
        h.PierceMult = s.PierceMult;
        h.FireMult = s.FireMult;
        h.IceMult = s.IceMult;
        h.PoisonMult = s.PoisonMult;
        h.CanBeFrozen = s.IceMult > 0f;
        h.Flammable = s.FireMult > 0f;
        h.deathSound = s.DeathSound;
        h.hitSound = s.HitSound;
        h.zeroDamageReaction = HitModifier.ZeroDamageReaction.Deflect;
    }

    /// <summary>A breakable part with its own hp that does not hurt its host (armour, wheels).</summary>
    static void Part(HitModifier h, Spec s, int hp)
    {
        Mods(h, s);
        h.hp = hp;
        h.DamagesHost = false;
        h.ProjectilesCanStickIn = true;
        h.deathSound = s.DeathSound;
        h.hitSound = s.HitSound;
    }

    static SpriteRenderer SpriteOn(GameObject go, GameAssets a, string name, int order)
    {
        return Build.Add<SpriteRenderer>(go, r =>
        {
            r.sprite = a.Sprite(name);
            r.sortingOrder = order;
            r.sortingLayerName = "Midground_04";
        });
    }

    static SpriteRenderer Indicator(GameObject root, string name, GameAssets a, string sprite, string layer)
    {
        GameObject go = Build.Child(root, name, layer, new Vector3(0f, -0.9f, 0f));
        SpriteRenderer r = SpriteOn(go, a, sprite, 0);
        go.SetActive(false);
        return r;
    }

    static SpriteRenderer[] Append(SpriteRenderer[] list, params SpriteRenderer[] more)
    {
        SpriteRenderer[] all = new SpriteRenderer[list.Length + more.Length];
        list.CopyTo(all, 0);
        more.CopyTo(all, list.Length);
        return all;
    }
}
