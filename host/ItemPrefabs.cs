using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;

/// <summary>
/// The prefabs that PrefabManager loads besides the enemies: the arrow, the effects (impacts,
/// blasts, debris, splats, the explosion and the lightning strike), the boulders and fuse bombs,
/// the fire and poison areas, and the upgrade icon of the HUD and the main menu. One builder per
/// script class; what differs between keys is data in the tables below. Each prefab gets just the
/// children and components its scripts look up, with placeholder art.
/// </summary>
public static partial class ItemPrefabs
{
    /// <summary>Script-less effects that VFXManager.Spawn places, scales and takes back by time.</summary>
    class EffectSpec
    {
        public string Key;
        public string[] Sprites;
        public bool Burst;
        public bool SpinSprites;
    }

    /// <summary>Debris that VFXManager.CreateDebrisExplosion throws: one sprite, a random face.</summary>
    class DebrisSpec
    {
        public string Key;
        public string[] Faces;
    }

    /// <summary>VFXSplat effects laid on the terrain's mask by LevelManager.PlaceSplat.</summary>
    class SplatSpec
    {
        public string Key;
        public string[] Sprites;
        public bool Randomize;
        public VFXSplat.RotationMode RotMode;
    }

    /// <summary>Aoe areas that EffectsManager.AddAoe drops on the ground or sticks in a host.</summary>
    class AoeSpec
    {
        public string Key;
        public string Sprite;
        public float TickRate;
        public float SpriteAlpha;
        public float MaturePerc;
        public string DeathEffectKey;
        public Aoe.AoeType Type;
        public bool AgeIndicator;
        public bool DieWithHost;
    }

    static readonly EffectSpec[] Effects =
    {
        new EffectSpec { Key = "CriticalHit", Sprites = new[] { "vfx_critical_hit" } },
        new EffectSpec { Key = "ImpactCrit", Sprites = new[] { "vfx_impact_crit" }, SpinSprites = true },
        new EffectSpec { Key = "ImpactFire", Sprites = new[] { "vfx_impact_fire" }, Burst = true, SpinSprites = true },
        new EffectSpec { Key = "ImpactIce", Sprites = new[] { "vfx_impact_ice" }, Burst = true, SpinSprites = true },
        new EffectSpec { Key = "ImpactHeal", Sprites = new[] { "vfx_impact_heal" }, SpinSprites = true },
        new EffectSpec { Key = "ImpactNoDamage", Sprites = new[] { "vfx_impact_no_damage" }, SpinSprites = true },
        new EffectSpec { Key = "ImpactPierce", Sprites = new[] { "vfx_impact_pierce" }, SpinSprites = true },
        new EffectSpec { Key = "ImpactBasic", Sprites = new[] { "vfx_impact_basic" }, SpinSprites = true },
        new EffectSpec { Key = "ImpactBlunt", Sprites = new[] { "vfx_impact_blunt" }, SpinSprites = true },
        new EffectSpec { Key = "ImpactDeflect", Sprites = new[] { "vfx_impact_deflect" }, SpinSprites = true },
        new EffectSpec { Key = "ImpactShock", Sprites = new[] { "vfx_impact_shock" }, Burst = true, SpinSprites = true },
        new EffectSpec { Key = "ImpactPoison", Sprites = new[] { "vfx_impact_poison" }, Burst = true, SpinSprites = true },
        new EffectSpec { Key = "ImpactXmas", Sprites = new[] { "vfx_impact_xmas", "vfx_impact_xmas_star" }, Burst = true, SpinSprites = true },
        new EffectSpec { Key = "BombBlast", Sprites = new[] { "vfx_bomb_blast", "vfx_bomb_blast_ring" }, Burst = true },
        new EffectSpec { Key = "FireBlast", Sprites = new[] { "vfx_fire_blast", "vfx_fire_blast_ring" }, Burst = true },
        new EffectSpec { Key = "IceBlast", Sprites = new[] { "vfx_ice_blast", "vfx_ice_blast_ring" }, Burst = true },
    };

    static readonly DebrisSpec[] Debris =
    {
        new DebrisSpec { Key = "Debris_IceCube", Faces = new[] { "debris_ice_01", "debris_ice_02", "debris_ice_03" } },
        new DebrisSpec { Key = "Debris_Blood", Faces = new[] { "debris_blood_01", "debris_blood_02" } },
        new DebrisSpec { Key = "Debris_Blood_Green", Faces = new[] { "debris_blood_green_01", "debris_blood_green_02" } },
        new DebrisSpec { Key = "Debris_Blood_Orange", Faces = new[] { "debris_blood_orange_01", "debris_blood_orange_02" } },
        new DebrisSpec { Key = "Debris_Blood_Black", Faces = new[] { "debris_blood_black_01", "debris_blood_black_02" } },
        new DebrisSpec { Key = "Debris_Fire", Faces = new[] { "debris_fire_01", "debris_fire_02" } },
        new DebrisSpec { Key = "Debris_Rock", Faces = new[] { "debris_rock_01", "debris_rock_02", "debris_rock_03" } },
        new DebrisSpec { Key = "Debris_Bone", Faces = new[] { "debris_bone_01", "debris_bone_02", "debris_bone_03" } },
        new DebrisSpec { Key = "Debris_Wood", Faces = new[] { "debris_wood_01", "debris_wood_02" } },
        new DebrisSpec { Key = "Debris_Metal", Faces = new[] { "debris_metal_01", "debris_metal_02" } },
        new DebrisSpec { Key = "Debris_Brimstone", Faces = new[] { "debris_brimstone_01", "debris_brimstone_02" } },
    };

    static readonly SplatSpec[] Splats =
    {
        // PlaceSplat passes rotation 0 for cracks, so they turn at random; enemy splats are given
        // the angle of the killing blow.
        new SplatSpec { Key = "VFXCracks", Sprites = new[] { "cracks_01", "cracks_02", "cracks_03" }, Randomize = true, RotMode = VFXSplat.RotationMode.Random },
        new SplatSpec { Key = "VFXBloodSplat", Sprites = new[] { "splat_blood_01", "splat_blood_02", "splat_blood_03" }, Randomize = true, RotMode = VFXSplat.RotationMode.Given },
        new SplatSpec { Key = "VFXGreenGooSplat", Sprites = new[] { "splat_goo_green_01", "splat_goo_green_02" }, Randomize = true, RotMode = VFXSplat.RotationMode.Given },
        new SplatSpec { Key = "VFXOrangeGooSplat", Sprites = new[] { "splat_goo_orange_01", "splat_goo_orange_02" }, Randomize = true, RotMode = VFXSplat.RotationMode.Given },
        new SplatSpec { Key = "VFXIceSplat", Sprites = new[] { "splat_ice_01", "splat_ice_02" }, Randomize = true, RotMode = VFXSplat.RotationMode.Given },
        new SplatSpec { Key = "VFXDarkGooSplat", Sprites = new[] { "splat_goo_dark_01", "splat_goo_dark_02" }, Randomize = true, RotMode = VFXSplat.RotationMode.Given },
        new SplatSpec { Key = "VFXRiftCracks", Sprites = new[] { "cracks_rift", "cracks_rift_glow" }, Randomize = false, RotMode = VFXSplat.RotationMode.Fixed },
        new SplatSpec { Key = "VFXFireCracks", Sprites = new[] { "cracks_fire", "cracks_fire_glow" }, Randomize = false, RotMode = VFXSplat.RotationMode.Fixed },
        new SplatSpec { Key = "VFXBurnSpot", Sprites = new[] { "burn_spot_01", "burn_spot_02" }, Randomize = true, RotMode = VFXSplat.RotationMode.Random },
    };

    static readonly AoeSpec[] Areas =
    {
        new AoeSpec { Key = "FireAoe", Sprite = "aoe_fire", TickRate = 0.5f, SpriteAlpha = 1f, MaturePerc = 1f, DeathEffectKey = string.Empty, Type = Aoe.AoeType.None, DieWithHost = false },
        // Fire burns on where it was dropped, also after its host is gone (an area with
        // DieWithHost and no host fades at once). A poison cloud only lives in a host, and one
        // that has matured spreads to the enemies around when its host dies.
        new AoeSpec { Key = "PoisonAoe", Sprite = "aoe_poison", TickRate = 1f, SpriteAlpha = 0.75f, MaturePerc = 0.5f, DeathEffectKey = "SpreadDisease", Type = Aoe.AoeType.Sickness, AgeIndicator = true, DieWithHost = true },
    };

    public static void Register(GameAssets assets)
    {
        BuildArrow(assets, "Prefabs/ArrowPrefab");
        BuildExplosion(assets, "Prefabs/Explosion");
        foreach (EffectSpec spec in Effects)
        {
            BuildEffect(assets, spec);
        }
        foreach (DebrisSpec spec in Debris)
        {
            BuildDebris(assets, spec);
        }
        foreach (SplatSpec spec in Splats)
        {
            BuildSplat(assets, spec);
        }
        BuildLightningStrike(assets, "Prefabs/LightningStrike", "LightningStrike");
        foreach (BoulderSpec spec in Boulders)
        {
            BuildBoulder(assets, spec);
        }
        foreach (AoeSpec spec in Areas)
        {
            BuildAoe(assets, spec);
        }
        BuildUpgradeIcon(assets, "Prefabs/UI/UpgradeIcon");
    }

    // ---- small parts -------------------------------------------------------------------------

    static SpriteRenderer Sprite(GameAssets assets, GameObject parent, string name, string sprite, Vector3 localPos = default, string layer = null)
    {
        GameObject go = Build.Child(parent, name, layer, localPos);
        return Build.Add<SpriteRenderer>(go, sr => sr.sprite = sprite != null ? assets.Sprite(sprite) : null);
    }

    static VisualEffect Vfx(GameObject parent, string name, Vector3 localPos = default)
    {
        return Build.Add<VisualEffect>(Build.Child(parent, name, null, localPos));
    }

    static AnimationCurve Curve(params float[] timeValue)
    {
        Keyframe[] keys = new Keyframe[timeValue.Length / 2];
        for (int i = 0; i < keys.Length; ++i)
        {
            keys[i] = new Keyframe(timeValue[2 * i], timeValue[2 * i + 1]);
        }
        return new AnimationCurve(keys);
    }

    // ---- Projectile --------------------------------------------------------------------------

    /// <summary>
    /// The arrow: Projectile with its SortingGroup, the flying and the stuck sprite (the transform
    /// is the tip, the 0.8 long shaft lies behind it), the fire and poison ball flames
    /// (VFXFireAnimator), and one trail group per arrow kind that ActivateVFX turns on.
    /// </summary>
    static void BuildArrow(GameAssets assets, string path)
    {
        GameObject root = Build.Prefab(path);
        SortingGroup group = Build.Add<SortingGroup>(root);
        SpriteRenderer proj = Sprite(assets, root, "ProjSprite", assets.Game.arrow_basic, new Vector3(-0.4f, 0f, 0f));
        SpriteRenderer stuck = Sprite(assets, root, "ProjStuckSprite", assets.Game.arrow_basic_stuck, new Vector3(-0.4f, 0f, 0f));
        stuck.gameObject.SetActive(false);

        GameObject fire = Build.Child(root, "Fire", null, new Vector3(-0.15f, 0f, 0f));
        VFXFireAnimator fireAnim = Build.Add<VFXFireAnimator>(fire);
        SpriteRenderer fireSprite = Build.Add<SpriteRenderer>(fire, sr => sr.sprite = assets.Sprite("vfx_arrow_fire"));
        Vfx(fire, "Flames");
        fire.SetActive(false);

        GameObject poison = Build.Child(root, "PoisonBall", null, new Vector3(-0.1f, 0f, 0f));
        VFXFireAnimator poisonAnim = Build.Add<VFXFireAnimator>(poison);
        SpriteRenderer poisonSprite = Build.Add<SpriteRenderer>(poison, sr => sr.sprite = assets.Sprite("vfx_arrow_poison_ball"));
        poison.SetActive(false);

        // One trail per kind: a sprite glow and a VisualEffect, all off until the kind is shot.
        string[] kinds = { "Fire", "Ice", "Pierce", "Bomb", "Shock", "Poison", "PoisonGlob" };
        GameObject[] groups = new GameObject[kinds.Length];
        SpriteRenderer[] glows = new SpriteRenderer[kinds.Length];
        VisualEffect[] trails = new VisualEffect[kinds.Length];
        for (int i = 0; i < kinds.Length; ++i)
        {
            groups[i] = Build.Child(root, "VFX" + kinds[i], null, new Vector3(-0.4f, 0f, 0f));
            glows[i] = Build.Add<SpriteRenderer>(groups[i], sr => sr.sprite = assets.Sprite("vfx_arrow_glow_" + kinds[i].ToLowerInvariant()));
            trails[i] = Vfx(groups[i], "Trail");
            groups[i].SetActive(false);
        }

        Build.Add<Projectile>(root, p =>
        {
            p.SortingGroup = group;
            p.ProjSprite = proj;
            p.ProjStuckSprite = stuck;
            p.Fire = fireAnim;
            p.PoisonBall = poisonAnim;
            p.VFXGroupFire = new[] { groups[0] };
            p.VFXGroupIce = new[] { groups[1] };
            p.VFXGroupPierce = new[] { groups[2] };
            p.VFXGroupBomb = new[] { groups[3] };
            p.VFXGroupShock = new[] { groups[4] };
            p.VFXGroupPoison = new[] { groups[5] };
            p.VFXGroupPoisonGlob = new[] { groups[6] };
            p.VFXGroupAll = groups;
            SpriteRenderer[] sprites = new SpriteRenderer[glows.Length + 2];
            glows.CopyTo(sprites, 0);
            sprites[glows.Length] = fireSprite;
            sprites[glows.Length + 1] = poisonSprite;
            p.Sprites = sprites;
        });
        // The trails are tracers: their width follows the arrow's scale.
        Build.Add<TracerScaleHelper>(root, t => t.vfxs = trails);
    }

    // ---- Explosion ---------------------------------------------------------------------------

    /// <summary>
    /// The blast: Explosion scales its sprite group to the current radius (a unit circle sprite
    /// inside) and finds its targets by an overlap circle, so it needs no collider.
    /// </summary>
    static void BuildExplosion(GameAssets assets, string path)
    {
        GameObject root = Build.Prefab(path);
        GameObject spriteGroup = Build.Child(root, "SpriteGroup");
        SpriteRenderer sprite = Sprite(assets, spriteGroup, "Sprite", "blast_circle");
        sprite.sortingLayerName = "Midground_04";
        Build.Add<Explosion>(root, e =>
        {
            e.spriteGroup = spriteGroup;
            e.sprite = sprite;
        });
    }

    // ---- script-less effects -----------------------------------------------------------------

    /// <summary>
    /// An impact, crit or blast: sprites under the root (VFXManager fades them through
    /// GetComponentsInChildren and scales and turns the root), an optional particle burst, and a
    /// random spin of the sprites (RandomRotation on a child, so the root keeps the given angle).
    /// </summary>
    static void BuildEffect(GameAssets assets, EffectSpec spec)
    {
        GameObject root = Build.Prefab("Prefabs/" + spec.Key);
        foreach (string s in spec.Sprites)
        {
            SpriteRenderer sr = Sprite(assets, root, "Sprite_" + s, s);
            sr.sortingLayerName = "Foreground";
            if (spec.SpinSprites)
            {
                Build.Add<RandomRotation>(sr.gameObject, r => r.AngleRange = new Vector2(0f, 360f));
            }
        }
        if (spec.Burst)
        {
            Vfx(root, "Burst");
        }
    }

    /// <summary>
    /// A piece of debris: VFXManager moves, turns and scales the root; the child shows one of the
    /// faces at random, at a random size, each time it is taken from the pool.
    /// </summary>
    static void BuildDebris(GameAssets assets, DebrisSpec spec)
    {
        GameObject root = Build.Prefab("Prefabs/" + spec.Key);
        SpriteRenderer face = Sprite(assets, root, "Face", spec.Faces[0]);
        face.sortingLayerName = "Foreground";
        Sprite[] faces = Array.ConvertAll(spec.Faces, assets.Sprite);
        Build.Add<RandomFace>(face.gameObject, f =>
        {
            f.faces = faces;
            f.Face = face;
        });
        Build.Add<RandomScale>(face.gameObject, r => r.ScaleRange = new Vector2(0.8f, 1.2f));
    }

    // ---- VFXSplat ----------------------------------------------------------------------------

    /// <summary>
    /// A splat: one child per variant, Splats[i] the renderer of SplatTransforms[i]; with
    /// Randomize only one of them shows. It fades out over its last fifth and grows in briefly.
    /// </summary>
    static void BuildSplat(GameAssets assets, SplatSpec spec)
    {
        GameObject root = Build.Prefab("Prefabs/" + spec.Key);
        SpriteRenderer[] splats = new SpriteRenderer[spec.Sprites.Length];
        Transform[] transforms = new Transform[spec.Sprites.Length];
        for (int i = 0; i < splats.Length; ++i)
        {
            splats[i] = Sprite(assets, root, "Splat" + i, spec.Sprites[i]);
            splats[i].sortingLayerName = "Midground_01";
            transforms[i] = splats[i].transform;
        }
        Build.Add<VFXSplat>(root, v =>
        {
            v.Splats = splats;
            v.SplatTransforms = transforms;
            v.ColorCurve = Curve(0f, 1f, 0.8f, 1f, 1f, 0f);
            v.ScaleCurve = Curve(0f, 0.8f, 0.05f, 1f, 1f, 1f);
            v.Randomize = spec.Randomize;
            v.RotMode = spec.RotMode;
        });
    }

    // ---- LightningStrike ---------------------------------------------------------------------

    /// <summary>
    /// The bolt: five path points (Initialize lays them out in local space from the start to the
    /// root at the end point) and the lightning VisualEffect drawn through them.
    /// </summary>
    static void BuildLightningStrike(GameAssets assets, string path, string key)
    {
        GameObject root = Build.Prefab(path);
        GameObject[] points = new GameObject[5];
        for (int i = 0; i < points.Length; ++i)
        {
            points[i] = Build.Child(root, "PathPoint" + i);
        }
        VisualEffect bolt = Vfx(root, "LightningVFX");
        Build.Add<LightningStrike>(root, l =>
        {
            l.PrefabKey = key;
            l.PathPoints = points;
            l.LightingVFX = bolt;
            // Without Branch each hop hands all its remaining charge to one next target, so the
            // bolt chains from enemy to enemy.
            l.Branch = false;
        });
    }

    // ---- Aoe ---------------------------------------------------------------------------------

    /// <summary>
    /// An area: Aoe eases ScaleGroup from zero to its scale; the trigger that finds the parts of
    /// walking enemies (OnTriggerEnter/Exit2D) lies in that group, so it grows with it, and a
    /// kinematic body on the root routes the trigger messages to Aoe. The trigger rises from the
    /// ground point like the flames, up into the bodies of the enemies that walk through.
    /// </summary>
    static void BuildAoe(GameAssets assets, AoeSpec spec)
    {
        GameObject root = Build.Prefab("Prefabs/" + spec.Key);
        root.layer = LayerMask.NameToLayer("Ignore Raycast");
        Build.Add<Rigidbody2D>(root, rb =>
        {
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.gravityScale = 0f;
        });
        GameObject scaleGroup = Build.Child(root, "ScaleGroup", "Ignore Raycast");
        Build.Add<BoxCollider2D>(scaleGroup, c =>
        {
            c.isTrigger = true;
            c.size = new Vector2(1f, 1.2f);
            c.offset = new Vector2(0f, 0.6f);
        });
        SpriteRenderer sprite = Sprite(assets, scaleGroup, "Sprite", spec.Sprite);
        VisualEffect effect = Vfx(scaleGroup, "Particles");
        GameObject age = null;
        if (spec.AgeIndicator)
        {
            age = Sprite(assets, scaleGroup, "AgeIndicator", spec.Sprite + "_age").gameObject;
        }
        Build.Add<Aoe>(root, a =>
        {
            a.PrefabKey = spec.Key;
            a.ScaleGroup = scaleGroup.transform;
            a.Sprites = new[] { sprite };
            a.Effects = new[] { effect };
            a.AgeIndicator = age;
            a.TickRate = spec.TickRate;
            a.SpriteAlpha = spec.SpriteAlpha;
            a.MaturePerc = spec.MaturePerc;
            a.DeathEffectKey = spec.DeathEffectKey;
            a.aoeType = spec.Type;
            a.fallToGround = true;
            a.DieWithHost = spec.DieWithHost;
        });
    }

    // ---- UpgradeIcon -------------------------------------------------------------------------

    /// <summary>The HUD and main menu icon of an owned upgrade: its sprite and its rank.</summary>
    static void BuildUpgradeIcon(GameAssets assets, string path)
    {
        GameObject root = Build.Prefab(path);
        root.layer = LayerMask.NameToLayer("UI");
        Build.Add<RectTransform>(root, rt => rt.sizeDelta = new Vector2(64f, 64f));
        GameObject iconObj = Build.Child(root, "Icon", "UI");
        Build.Add<RectTransform>(iconObj, rt => rt.sizeDelta = new Vector2(64f, 64f));
        UnityEngine.UI.Image icon = Build.Add<UnityEngine.UI.Image>(iconObj);
        GameObject rankObj = Build.Child(root, "UpgradeRank", "UI", new Vector3(20f, -20f, 0f));
        Build.Add<RectTransform>(rankObj, rt => rt.sizeDelta = new Vector2(32f, 32f));
        TMPro.TextMeshProUGUI rank = Build.Add<TMPro.TextMeshProUGUI>(rankObj);
        Build.Add<UpgradeIcon>(root, u =>
        {
            u.Icon = icon;
            u.Rank = rank;
        });
    }
}
