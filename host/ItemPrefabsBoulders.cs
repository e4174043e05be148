using UnityEngine;
using UnityEngine.VFX;

/// <summary>
/// The boulder prefabs: plain and brimstone rocks, fireballs, the iceball, the ice block and the
/// two fuse bombs (a Boulder with a FuseBomb). One builder; the table holds what differs.
/// </summary>
public static partial class ItemPrefabs
{
    /// <summary>The FuseBomb part of a boulder.</summary>
    class FuseSpec
    {
        public string[] BombSprites;
        public string[] ImpactKeys;
        public bool UseRandomColors;
        public Color[] RandomNormal;
        public Color[] RandomHot;
    }

    class BoulderSpec
    {
        public string Key;
        public string Skin;
        public DamageInfo Damage;
        public bool CanSpawnBabyBoulders = true;
        public bool ExplodeOnContact;
        public DamageInfo ExplodeDamage;
        public float ExplodeRadius = 1f;
        public float ExplodeForce = 10f;
        public float ExplodeDuration = 0.5f;
        public bool LethalWhenPrimed;
        public bool ResetGravityScaleOnHit;
        public float DestroyDelay;
        public bool Glow;
        public bool Flaming;
        public string HitDebrisKey = string.Empty;
        public bool Flammable = true;
        public float IceMult = 1f;
        public float FireMult = 1f;
        public FuseSpec Fuse;
    }

    static readonly BoulderSpec[] Boulders =
    {
        // Rocks burst on contact only once a catapult or a flyer has launched them; the burst does
        // what their contact does, so a rolling rock hurts the castle as before.
        new BoulderSpec
        {
            Key = "Boulder", Skin = "boulder_01", Damage = new DamageInfo { Blunt = 1 }, HitDebrisKey = "Debris_Rock",
            ExplodeOnContact = true, ExplodeDamage = new DamageInfo { Blunt = 1 },
        },
        new BoulderSpec
        {
            Key = "BoulderBrimstone", Skin = "boulder_brimstone", Damage = new DamageInfo { Blunt = 1, Fire = 1 }, Glow = true, HitDebrisKey = "Debris_Brimstone", FireMult = 0.5f,
            ExplodeOnContact = true, ExplodeDamage = new DamageInfo { Blunt = 1, Fire = 1 },
        },
        // Fire and ice balls burst on contact once primed and flung; they leave their trail
        // behind for a moment after they burst.
        new BoulderSpec
        {
            Key = "BoulderFireball", Skin = "fireball_orange", Damage = new DamageInfo { Fire = 1 }, CanSpawnBabyBoulders = false,
            ExplodeOnContact = true, ExplodeDamage = new DamageInfo { Fire = 2 }, ExplodeRadius = 1f, ExplodeForce = 3f,
            LethalWhenPrimed = true, ResetGravityScaleOnHit = true, DestroyDelay = 0.5f, Glow = true, Flaming = true, FireMult = 0f,
        },
        new BoulderSpec
        {
            Key = "BoulderFireballGreen", Skin = "fireball_green", Damage = new DamageInfo { Fire = 1 }, CanSpawnBabyBoulders = false,
            ExplodeOnContact = true, ExplodeDamage = new DamageInfo { Fire = 2, Poison = 1 }, ExplodeRadius = 1f, ExplodeForce = 3f,
            LethalWhenPrimed = true, ResetGravityScaleOnHit = true, DestroyDelay = 0.5f, Glow = true, Flaming = true, FireMult = 0f,
        },
        new BoulderSpec
        {
            Key = "BoulderFireballRed", Skin = "fireball_red", Damage = new DamageInfo { Fire = 2 }, CanSpawnBabyBoulders = false,
            ExplodeOnContact = true, ExplodeDamage = new DamageInfo { Fire = 3 }, ExplodeRadius = 1.25f, ExplodeForce = 4f,
            LethalWhenPrimed = true, ResetGravityScaleOnHit = true, DestroyDelay = 0.5f, Glow = true, Flaming = true, FireMult = 0f,
        },
        new BoulderSpec
        {
            Key = "BoulderIceball", Skin = "iceball", Damage = new DamageInfo { Ice = 1 }, CanSpawnBabyBoulders = false,
            ExplodeOnContact = true, ExplodeDamage = new DamageInfo { Ice = 2 }, ExplodeRadius = 1f, ExplodeForce = 3f,
            LethalWhenPrimed = true, ResetGravityScaleOnHit = true, DestroyDelay = 0.5f, Glow = true, Flaming = true,
            HitDebrisKey = "Debris_IceCube", IceMult = 0f, Flammable = false,
        },
        new BoulderSpec
        {
            Key = "BoulderIceBlock", Skin = "ice_block", Damage = new DamageInfo { Blunt = 1, Ice = 1 }, CanSpawnBabyBoulders = false,
            ResetGravityScaleOnHit = true, HitDebrisKey = "Debris_IceCube", IceMult = 0f, Flammable = false,
        },
        // A bomb whose fuse burns hurts what it rolls into, and the castle when it rolls off the
        // left edge, as much as its blast.
        new BoulderSpec
        {
            Key = "FuseBomb", Skin = "bomb_base", CanSpawnBabyBoulders = false, Damage = new DamageInfo { Blunt = 3 }, ExplodeDamage = new DamageInfo { Blunt = 3 },
            ExplodeForce = 5f, HitDebrisKey = "Debris_Metal",
            Fuse = new FuseSpec { BombSprites = new[] { "bomb_base", "bomb_base_hot" }, ImpactKeys = new[] { "BombBlast" } },
        },
        new BoulderSpec
        {
            Key = "FuseBombXmas", Skin = "bomb_xmas", CanSpawnBabyBoulders = false, Damage = new DamageInfo { Blunt = 3 }, ExplodeDamage = new DamageInfo { Blunt = 3 },
            ExplodeForce = 5f, HitDebrisKey = "Debris_Metal",
            Fuse = new FuseSpec
            {
                BombSprites = new[] { "bomb_xmas", "bomb_xmas_hot" },
                ImpactKeys = new[] { "BombBlast", "ImpactXmas" },
                UseRandomColors = true,
                RandomNormal = new[] { new Color(0.5f, 0f, 0f), new Color(0f, 0.4f, 0f), new Color(0.1f, 0.2f, 0.6f) },
                RandomHot = new[] { Color.red, Color.green, new Color(0.3f, 0.6f, 1f) },
            },
        },
    };

    /// <summary>
    /// A boulder, as Boulder reads it: on the root (layer "Boulder") a dynamic Rigidbody2D, the
    /// round collider and the HitModifier that arrows, blasts and areas find on it; a square ice
    /// collider (a HitModifier part) used while frozen; the hit and ice triggers on their own
    /// children, since SetTriggerLayer moves them to "BoulderTrigger" or "AntiBuildingBoulder";
    /// and the sprites (skin, overlay, frozen front and back, glow, fuse). Boulder scales the root
    /// to the diameter, so the shapes are unit sized.
    /// </summary>
    static void BuildBoulder(GameAssets assets, BoulderSpec spec)
    {
        GameObject root = Build.Prefab("Prefabs/" + spec.Key);
        root.layer = LayerMask.NameToLayer("Boulder");
        Build.Add<Rigidbody2D>(root, rb =>
        {
            rb.bodyType = RigidbodyType2D.Dynamic;
            rb.gravityScale = 1f;
            rb.mass = 1f;
        });
        CircleCollider2D round = Build.Add<CircleCollider2D>(root, c => c.radius = 0.5f);
        Build.Add<HitModifier>(root, h => Part(h, spec));

        GameObject ice = Build.Child(root, "IceCollider", "Boulder");
        BoxCollider2D iceCollider = Build.Add<BoxCollider2D>(ice, c =>
        {
            c.size = new Vector2(1.1f, 1.1f);
            c.enabled = false;
        });
        Build.Add<HitModifier>(ice, h => Part(h, spec));

        GameObject hitTrigger = Build.Child(root, "HitTrigger", "BoulderTrigger");
        CircleCollider2D hit = Build.Add<CircleCollider2D>(hitTrigger, c =>
        {
            c.isTrigger = true;
            c.radius = 0.55f;
        });
        GameObject iceTrigger = Build.Child(root, "IceTrigger", "BoulderTrigger");
        BoxCollider2D iceHit = Build.Add<BoxCollider2D>(iceTrigger, c =>
        {
            c.isTrigger = true;
            c.size = new Vector2(1.2f, 1.2f);
            c.enabled = false;
        });

        // What hides while a delayed destroy plays out.
        GameObject body = Build.Child(root, "Body");
        SpriteRenderer skin = Sprite(assets, body, "Skin", spec.Skin);
        SpriteRenderer skinColor = spec.Fuse != null ? Sprite(assets, body, "SkinColor", spec.Skin + "_color") : null;
        SpriteRenderer overlay = Sprite(assets, body, "Overlay", spec.Skin + "_overlay");
        SpriteRenderer frozenBg = Sprite(assets, body, "FrozenBg", "boulder_frozen_bg");
        SpriteRenderer frozenFg = Sprite(assets, body, "FrozenFg", "boulder_frozen_fg");
        frozenBg.gameObject.SetActive(false);
        frozenFg.gameObject.SetActive(false);
        SpriteRenderer glow = spec.Glow ? Sprite(assets, body, "Glow", spec.Skin + "_glow") : null;

        GameObject primed = null;
        GameObject flung = null;
        VisualEffect[] scaled = new VisualEffect[0];
        if (spec.Flaming)
        {
            primed = Build.Child(root, "PrimedGroup");
            Vfx(primed, "Flames");
            primed.SetActive(false);
            flung = Build.Child(root, "FlungGroup");
            VisualEffect trail = Vfx(flung, "Trail");
            flung.SetActive(false);
            scaled = new[] { trail };
        }

        GameObject fuseGroup = null;
        SpriteRenderer fuse = null;
        SpriteRenderer fuseGlow = null;
        VisualEffect sparks = null;
        if (spec.Fuse != null)
        {
            fuseGroup = Build.Child(body, "BombFuseGroup", null, new Vector3(0f, 0.45f, 0f));
            fuse = Sprite(assets, fuseGroup, "Fuse", "bomb_fuse");
            sparks = Vfx(fuseGroup, "FuseSparks", new Vector3(0f, 0.3f, 0f));
            fuseGlow = Sprite(assets, fuseGroup, "Glow", "bomb_fuse_glow", new Vector3(0f, 0.3f, 0f));
            fuseGlow.gameObject.SetActive(false);
        }

        Build.Add<Boulder>(root, b =>
        {
            b.PrefabKey = spec.Key;
            b.damageInfo = spec.Damage;
            b.CanSpawnBabyBoulders = spec.CanSpawnBabyBoulders;
            b.ExplodeOnContact = spec.ExplodeOnContact;
            b.ExplodeOnContactDamage = spec.ExplodeDamage;
            b.ExplodeOnContactRadius = spec.ExplodeRadius;
            b.ExplodeOnContactForce = spec.ExplodeForce;
            b.ExplodeOnContactDuration = spec.ExplodeDuration;
            b.LethalWhenPrimed = spec.LethalWhenPrimed;
            b.ResetGravityScaleOnHit = spec.ResetGravityScaleOnHit;
            b.DestroyDelay = spec.DestroyDelay;
            b.Skin = skin;
            b.Overlay = overlay;
            b.SkinColor = skinColor;
            b.FrozenFg = frozenFg;
            b.FrozenBg = frozenBg;
            b.Glow = glow;
            b.Fuse = fuse;
            b.FuseGlow = fuseGlow;
            b.PrimedGroup = primed;
            b.FlungGroup = flung;
            b.InactiveWhenDead = new[] { body };
            b.VfxsToScale = scaled;
            b.RoundCollider = round;
            b.IceCollider = iceCollider;
            b.HitTrigger = hit;
            b.IceTrigger = iceHit;
        });

        if (spec.Fuse != null)
        {
            AddFuseBomb(assets, root, spec.Fuse, fuseGroup, sparks, fuseGlow, skin, skinColor);
        }
    }

    /// <summary>The defences of a boulder part, as the inspector sets them on a HitModifier.</summary>
    static void Part(HitModifier h, BoulderSpec spec)
    {
        h.HitDebrisKey = spec.HitDebrisKey;
        h.Flammable = spec.Flammable;
        h.IceMult = spec.IceMult;
        h.FireMult = spec.FireMult;
        h.ProjectilesCanStickIn = false;
        h.deathSound = Enemy.DeathSound.HitFlesh;
    }

    /// <summary>
    /// The FuseBomb on a boulder: its fuse group (turned as the fuse burns) with the sparks and
    /// the glow, the base sprite it flashes between two textures, and the colour sprite it tints.
    /// </summary>
    static void AddFuseBomb(GameAssets assets, GameObject root, FuseSpec f, GameObject fuseGroup, VisualEffect sparks, SpriteRenderer glow, SpriteRenderer skin, SpriteRenderer skinColor)
    {
        Sprite[] textures = System.Array.ConvertAll(f.BombSprites, assets.Sprite);
        Build.Add<FuseBomb>(root, b =>
        {
            b.FuseBombImpactPrefabs = f.ImpactKeys;
            b.BombFuseGroup = fuseGroup;
            b.BombBase = skin;
            b.BombColor = skinColor;
            b.BombSpriteTextures = textures;
            b.FuseSparks = sparks;
            b.Glow = glow.gameObject;
            b.UseRandomColors = f.UseRandomColors;
            b.RandomBombColorNormal = f.RandomNormal ?? new Color[0];
            b.RandomBombColorHot = f.RandomHot ?? new Color[0];
            b.m_boulder = root.GetComponent<Boulder>();
        });
    }
}
