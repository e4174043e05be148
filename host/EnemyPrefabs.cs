/*
 * Builds every enemy and ally prefab from one data table. Each Spec row names a Resources path and
 * the stats, hit multipliers, effects and sounds that set one creature apart, and its Script value
 * picks which builder fills the root object. Register walks Table in order, creates a root from
 * the row's Path and puts it on the Friend or Enemy layer according to the Ally flag. It then
 * hands the root, the row and the GameAssets to the matching builder. The field defaults of Spec
 * describe a one-hit biped footman, so each row lists only what differs. Crushed is one shared
 * list of damage kinds that rows can point at.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The enemy and ally prefabs that PrefabManager loads from Resources ("Prefabs/enemy_*" and
/// "Prefabs/ally_*"). One builder per script class (Enemy, EnemyArcher, EnemyWizard, EnemyFlying,
/// EnemyBombCarrier, EnemyCatapult, in EnemyPrefabsBuild.cs); what differs per key is the data in
/// the table below.
/// </summary>
public static partial class EnemyPrefabs
{
    /// <summary>Which script class, and so which builder, a key uses.</summary>
    public enum Script
    {
        /// <summary>
        /// Default for every row that leaves Script unset: the plain walkers, golems, beasts,
        /// spiders, slimes and demons, and every ally except the goblin archer.
        /// </summary>
        Walker,
        /// <summary>
        /// Used only by GoblinArcher and AllyGoblinArcher.
        /// </summary>
        Archer,
        /// <summary>
        /// The four Wizard_ rows; Wizard_04 is the only row in the table with a Burst above 1.
        /// </summary>
        Wizard,
        /// <summary>
        /// Wyverns, dragons, vampire bats and floating skulls; these rows also carry a Winged or
        /// Skull shape.
        /// </summary>
        Flyer,
        /// <summary>
        /// The six goblin rows whose behaviour is chosen by Ai; the four CatapultLoader ones also
        /// list CatapultAmmo.
        /// </summary>
        BombCarrier,
        /// <summary>
        /// Catapult and Catapult2; only Catapult2 changes ShotsBeforeMoving, raising it to 2.
        /// </summary>
        Catapult,
    }

    /// <summary>The body plan of a walker or flyer: which hit parts it has and where.</summary>
    public enum Shape
    {
        /// <summary>Upright, about Size units tall, head on top.</summary>
        Biped,
        /// <summary>On four legs: long body, head in front.</summary>
        Beast,
        /// <summary>A blob with no head (slimes).</summary>
        Blob,
        /// <summary>A winged body with a head in front (wyverns, dragons, bats).</summary>
        Winged,
        /// <summary>A floating skull: one part, no separate head.</summary>
        Skull,
    }

    /// <summary>One key's data. The defaults are a plain one-hit footman.</summary>
    public class Spec
    {
        /// <summary>
        /// Readable name of the row, which Register puts in the exception text when no builder
        /// matches; nothing here checks two rows for the same Key.
        /// </summary>
        public string Key;
        /// <summary>
        /// Resources path of the prefab, such as Prefabs/enemy_orc_01. It must be set, because Art
        /// reads it and Register passes it to Build.Prefab.
        /// </summary>
        public string Path;
        /// <summary>
        /// Picks the builder in Register's switch; rows that omit it get Walker.
        /// </summary>
        public Script Script = Script.Walker;
        /// <summary>
        /// Changed only for beasts, blobs, winged flyers and skulls; the archer, wizard, bomb
        /// carrier and catapult rows all keep Biped.
        /// </summary>
        public Shape Shape = Shape.Biped;
        /// <summary>Height in world units (the camera shows 10 units of height).</summary>
        public float Size = 1f;
        /// <summary>
        /// Hit points; table values run from 1 for the weakest rows to 12 for the Ogre.
        /// </summary>
        public int Hp = 1;
        /// <summary>
        /// Movement speed; 0.9 is the Footman's, heavy rows drop to 0.45 and the fastest beast,
        /// Beast_05, reaches 1.6.
        /// </summary>
        public float Speed = 0.9f;
        /// <summary>
        /// Width in world units, set beside Size; the catapults are the widest rows at 2 and 2.4.
        /// </summary>
        public float Width = 0.5f;
        /// <summary>
        /// Switches Layer to Friend; it is set on every row whose Path starts with ally_.
        /// </summary>
        public bool Ally;
        /// <summary>
        /// Only the two ally wizards set Heal.
        /// </summary>
        public bool Heal;
        /// <summary>
        /// Paired with Heal: AllyWizard writes 5, which equals this default, and AllyWizard2 writes
        /// 10.
        /// </summary>
        public int HealAmount = 5;
        /// <summary>
        /// Every row keeps -1 except AllyGoblinArcher, which sets 1.
        /// </summary>
        public float Forward = -1f;
        /// <summary>
        /// Hit points kept apart from Hp: 0 by default, 1 on the helmeted orc, skeletons and red
        /// goblin, and 2 on the giant shield skeleton.
        /// </summary>
        public int HelmetHp;
        /// <summary>
        /// Hit points kept apart from Hp and HelmetHp, set only on skeleton rows, with values of 2,
        /// 4 or 8.
        /// </summary>
        public int ShieldHp;
        /// <summary>
        /// No row in the table overrides this 2.
        /// </summary>
        public float HeadMult = 2f;
        /// <summary>
        /// Element multipliers are written only where a creature differs from 1, for example
        /// FireDemon pairs FireMult 0 with IceMult 2 and IceDemon the reverse; Spider_03 has
        /// FireMult 2.
        /// </summary>
        public float FireMult = 1f;
        public float IceMult = 1f;
        /// <summary>
        /// Only the two golems lower it, to 0.5.
        /// </summary>
        public float PierceMult = 1f;
        /// <summary>
        /// Set to 0 on the poison-dealing spiders and on Slime_03.
        /// </summary>
        public float PoisonMult = 1f;
        /// <summary>
        /// Lowered only on large rows, from 0.6 on Beast_04 down to 0.25 on the Ogre and Golem_02.
        /// </summary>
        public float KnockbackModifier = 1f;
        /// <summary>
        /// Debris kind and Splat key are set together in the rows, so bone, rock, ice, fire and
        /// coloured goo each come with their own VFX key.
        /// </summary>
        public Enemy.SpewDebrisType Debris = Enemy.SpewDebrisType.Blood;
        public string Splat = "VFXBloodSplat";
        /// <summary>
        /// DeathSound and HitSound default to the humanoid and flesh sounds; golems and catapults
        /// switch HitSound to the metal or wood variants.
        /// </summary>
        public Enemy.DeathSound DeathSound = Enemy.DeathSound.Humanoid;
        public Enemy.DeathSound HitSound = Enemy.DeathSound.HitFlesh;
        /// <summary>
        /// Set on the demons, the wizards of both sides and the skulls.
        /// </summary>
        public bool Dissolve;
        /// <summary>
        /// Conductive and Poisonable both default to true. Golems, Catapult and Slime_01 clear
        /// Conductive, while the skeleton, golem, skull and catapult rows clear Poisonable.
        /// </summary>
        public bool Conductive = true;
        public bool Poisonable = true;
        /// <summary>
        /// Set on Spider_02, the three slimes, the bunny and the dove.
        /// </summary>
        public bool Jumps;
        /// <summary>
        /// No row changes this default.
        /// </summary>
        public bool AlignWithGround = true;
        /// <summary>
        /// Only the slimes set it, to (0.9, 1.1); every other row keeps Vector2.zero.
        /// </summary>
        public Vector2 RandomScale = Vector2.zero;
        /// <summary>
        /// Only Refugee sets it, to 3.
        /// </summary>
        public int Faces;
        /// <summary>
        /// Golem_01 names Boulder here and Golem_02 names BoulderBrimstone; every other row leaves
        /// it null.
        /// </summary>
        public string BoulderOnDeath;
        /// <summary>
        /// Each Spec gets its own empty array from this initializer. Golem_01 replaces it with the
        /// shared Crushed array, while Golem_02 sets BoulderOnDeath but keeps the empty one.
        /// </summary>
        public Enemy.DamagedBy[] BoulderOnDeathIf = new Enemy.DamagedBy[0];
        /// <summary>
        /// Set only on Spider_04 and Slime_03, which both also have PoisonMult 0.
        /// </summary>
        public bool PoisonOnDeath;
        // Shooters
        public string Ammo;
        /// <summary>
        /// Only Wizard_04 raises it, to 3.
        /// </summary>
        public int Burst = 1;
        // Flyers
        public bool Rider;
        public bool EnergyBall;
        public string BombAmmo;
        // Bomb carriers
        public EnemyBombCarrier.BombCarrierAi Ai = EnemyBombCarrier.BombCarrierAi.SuicideBomber;
        /// <summary>
        /// Ammo keys for the loader goblins. Each Spec gets a fresh empty array by default; most
        /// loaders list one key and GoblinYellow lists two, Boulder and FuseBomb.
        /// </summary>
        public string[] CatapultAmmo = new string[0];
        // Catapults
        public int ShotsBeforeMoving = 1;

        /// <summary>
        /// Takes the last segment of Path. For Prefabs/enemy_orc_01, LastIndexOf('/') is 7, so
        /// Substring(8) gives enemy_orc_01. A Path with no slash gives -1 + 1 = 0 and returns the
        /// whole path.
        /// </summary>
        public string Art => Path.Substring(Path.LastIndexOf('/') + 1);
        /// <summary>
        /// Layer name read by Register; both names must exist in the project's layer list, because
        /// LayerMask.NameToLayer looks them up by name.
        /// </summary>
        public string Layer => Ally ? "Friend" : "Enemy";
    }

    /// <summary>
    /// Damage kinds used as Golem_01's BoulderOnDeathIf. It sits above Table because static field
    /// initializers in one file run in text order, and if it were declared below, Table would read
    /// null here. The array object is shared with every row that uses it, so changing its contents
    /// changes all of them.
    /// </summary>
    static readonly Enemy.DamagedBy[] Crushed = { Enemy.DamagedBy.Blunt, Enemy.DamagedBy.Explosion, Enemy.DamagedBy.Falling, Enemy.DamagedBy.Boulder };

    /// <summary>Every key PrefabManager pools under "Prefabs/enemy_*" and "Prefabs/ally_*".</summary>
    public static readonly Spec[] Table =
    {
        // Plain walkers. Day 1's Footman dies from one basic arrow (1 damage, body mult 1).
        new Spec { Key = "Footman", Path = "Prefabs/enemy_footman", Hp = 1, Speed = 0.9f },
        new Spec { Key = "Orc", Path = "Prefabs/enemy_orc_01", Hp = 2, Speed = 0.8f, Size = 1.1f },
        new Spec { Key = "OrcElite", Path = "Prefabs/enemy_orc_02", Hp = 3, Speed = 0.75f, Size = 1.15f, HelmetHp = 1 },
        new Spec { Key = "OrcWeak", Path = "Prefabs/enemy_orc_01_weak", Hp = 1, Speed = 0.85f, Size = 1.05f },
        new Spec { Key = "Ogre", Path = "Prefabs/enemy_ogre", Hp = 12, Speed = 0.45f, Size = 2f, Width = 1.2f, KnockbackModifier = 0.25f, DeathSound = Enemy.DeathSound.Beast },
        new Spec { Key = "SkeletonBasic", Path = "Prefabs/enemy_skeleton_basic", Hp = 1, Speed = 0.8f, Debris = Enemy.SpewDebrisType.Bone, Splat = "", DeathSound = Enemy.DeathSound.BreakWood, Poisonable = false },
        new Spec { Key = "SkeletonGrunt", Path = "Prefabs/enemy_skeleton_grunt", Hp = 2, Speed = 0.8f, HelmetHp = 1, ShieldHp = 2, Debris = Enemy.SpewDebrisType.Bone, Splat = "", DeathSound = Enemy.DeathSound.BreakWood, Poisonable = false },
        new Spec { Key = "SkeletonGruntNoHelm", Path = "Prefabs/enemy_skeleton_grunt_no_helm", Hp = 2, Speed = 0.8f, ShieldHp = 2, Debris = Enemy.SpewDebrisType.Bone, Splat = "", DeathSound = Enemy.DeathSound.BreakWood, Poisonable = false },
        new Spec { Key = "SkeletonGruntNoShield", Path = "Prefabs/enemy_skeleton_grunt_no_shield", Hp = 2, Speed = 0.8f, HelmetHp = 1, Debris = Enemy.SpewDebrisType.Bone, Splat = "", DeathSound = Enemy.DeathSound.BreakWood, Poisonable = false },
        new Spec { Key = "SkeletonShield", Path = "Prefabs/enemy_skeleton_shield", Hp = 2, Speed = 0.7f, ShieldHp = 4, Debris = Enemy.SpewDebrisType.Bone, Splat = "", DeathSound = Enemy.DeathSound.BreakWood, Poisonable = false },
        new Spec { Key = "SkeletonShieldGiant", Path = "Prefabs/enemy_skeleton_shield_giant", Hp = 6, Speed = 0.5f, Size = 1.8f, Width = 1f, ShieldHp = 8, HelmetHp = 2, KnockbackModifier = 0.4f, Debris = Enemy.SpewDebrisType.Bone, Splat = "", DeathSound = Enemy.DeathSound.BreakWood, Poisonable = false },
        new Spec { Key = "Golem_01", Path = "Prefabs/enemy_golem_01", Hp = 4, Speed = 0.5f, Size = 1.4f, Width = 0.9f, PierceMult = 0.5f, KnockbackModifier = 0.3f, Debris = Enemy.SpewDebrisType.Rock, Splat = "VFXCracks", DeathSound = Enemy.DeathSound.Metal, HitSound = Enemy.DeathSound.DamageMetal, Poisonable = false, Conductive = false, BoulderOnDeath = "Boulder", BoulderOnDeathIf = Crushed },
        new Spec { Key = "Golem_02", Path = "Prefabs/enemy_golem_02", Hp = 6, Speed = 0.45f, Size = 1.6f, Width = 1f, PierceMult = 0.5f, FireMult = 0f, KnockbackModifier = 0.25f, Debris = Enemy.SpewDebrisType.Brimstone, Splat = "VFXFireCracks", DeathSound = Enemy.DeathSound.Metal, HitSound = Enemy.DeathSound.DamageMetal, Poisonable = false, Conductive = false, BoulderOnDeath = "BoulderBrimstone" },
        new Spec { Key = "Beast_01", Path = "Prefabs/enemy_beast_01", Shape = Shape.Beast, Hp = 2, Speed = 1.3f, Size = 0.8f, Width = 0.8f, DeathSound = Enemy.DeathSound.BeastSmall },
        new Spec { Key = "Beast_02", Path = "Prefabs/enemy_beast_02", Shape = Shape.Beast, Hp = 3, Speed = 1.2f, Size = 0.9f, Width = 0.9f, DeathSound = Enemy.DeathSound.Beast },
        new Spec { Key = "Beast_03", Path = "Prefabs/enemy_beast_03", Shape = Shape.Beast, Hp = 4, Speed = 1.1f, Size = 1f, Width = 1f, DeathSound = Enemy.DeathSound.Beast, Debris = Enemy.SpewDebrisType.BloodBlack, Splat = "VFXDarkGooSplat" },
        new Spec { Key = "Beast_04", Path = "Prefabs/enemy_beast_04", Shape = Shape.Beast, Hp = 5, Speed = 1f, Size = 1.2f, Width = 1.1f, DeathSound = Enemy.DeathSound.Beast, KnockbackModifier = 0.6f },
        new Spec { Key = "Beast_05", Path = "Prefabs/enemy_beast_05", Shape = Shape.Beast, Hp = 3, Speed = 1.6f, Size = 0.8f, Width = 0.8f, DeathSound = Enemy.DeathSound.BeastSmall, Debris = Enemy.SpewDebrisType.BloodOrange, Splat = "VFXOrangeGooSplat" },
        new Spec { Key = "Beast_06", Path = "Prefabs/enemy_beast_06", Shape = Shape.Beast, Hp = 8, Speed = 0.8f, Size = 1.5f, Width = 1.4f, DeathSound = Enemy.DeathSound.Beast, KnockbackModifier = 0.3f, IceMult = 0f, Debris = Enemy.SpewDebrisType.Ice, Splat = "VFXIceSplat" },
        new Spec { Key = "Wolf", Path = "Prefabs/enemy_wolf", Shape = Shape.Beast, Hp = 2, Speed = 1.5f, Size = 0.7f, Width = 0.8f, DeathSound = Enemy.DeathSound.BeastSmall },
        new Spec { Key = "FireDemon", Path = "Prefabs/enemy_fire_demon", Hp = 8, Speed = 0.55f, Size = 1.7f, Width = 1f, FireMult = 0f, IceMult = 2f, KnockbackModifier = 0.4f, Debris = Enemy.SpewDebrisType.Fire, Splat = "VFXBurnSpot", Dissolve = true, DeathSound = Enemy.DeathSound.IceGhost },
        new Spec { Key = "IceDemon", Path = "Prefabs/enemy_ice_demon", Hp = 8, Speed = 0.55f, Size = 1.7f, Width = 1f, IceMult = 0f, FireMult = 2f, KnockbackModifier = 0.4f, Debris = Enemy.SpewDebrisType.Ice, Splat = "VFXIceSplat", Dissolve = true, DeathSound = Enemy.DeathSound.IceShatter },
        new Spec { Key = "FireDemonSmall", Path = "Prefabs/enemy_fire_demon_small", Hp = 2, Speed = 1f, Size = 0.8f, FireMult = 0f, IceMult = 2f, Debris = Enemy.SpewDebrisType.Fire, Splat = "VFXBurnSpot", Dissolve = true, DeathSound = Enemy.DeathSound.IceGhost },
        new Spec { Key = "IceDemonSmall", Path = "Prefabs/enemy_ice_demon_small", Hp = 2, Speed = 1f, Size = 0.8f, IceMult = 0f, FireMult = 2f, Debris = Enemy.SpewDebrisType.Ice, Splat = "VFXIceSplat", Dissolve = true, DeathSound = Enemy.DeathSound.IceShatter },
        new Spec { Key = "Spider_01", Path = "Prefabs/enemy_spider_01", Shape = Shape.Beast, Hp = 6, Speed = 0.7f, Size = 1.2f, Width = 1.3f, Debris = Enemy.SpewDebrisType.BloodGreen, Splat = "VFXGreenGooSplat", DeathSound = Enemy.DeathSound.SpiderBig, PoisonMult = 0f },
        new Spec { Key = "Spider_01_med", Path = "Prefabs/enemy_spider_01_med", Shape = Shape.Beast, Hp = 3, Speed = 0.9f, Size = 0.8f, Width = 0.9f, Debris = Enemy.SpewDebrisType.BloodGreen, Splat = "VFXGreenGooSplat", DeathSound = Enemy.DeathSound.SpiderSmall, PoisonMult = 0f },
        new Spec { Key = "Spider_01_small", Path = "Prefabs/enemy_spider_01_small", Shape = Shape.Beast, Hp = 1, Speed = 1.3f, Size = 0.5f, Width = 0.5f, Debris = Enemy.SpewDebrisType.BloodGreen, Splat = "VFXGreenGooSplat", DeathSound = Enemy.DeathSound.SpiderSmall, PoisonMult = 0f },
        new Spec { Key = "Spider_02", Path = "Prefabs/enemy_spider_02", Shape = Shape.Beast, Hp = 2, Speed = 1.1f, Size = 0.6f, Width = 0.6f, Debris = Enemy.SpewDebrisType.BloodGreen, Splat = "VFXGreenGooSplat", DeathSound = Enemy.DeathSound.SpiderSmall, Jumps = true },
        new Spec { Key = "Spider_03", Path = "Prefabs/enemy_spider_03", Shape = Shape.Beast, Hp = 3, Speed = 1f, Size = 0.7f, Width = 0.7f, Debris = Enemy.SpewDebrisType.BloodBlack, Splat = "VFXDarkGooSplat", DeathSound = Enemy.DeathSound.SpiderSmall, FireMult = 2f },
        new Spec { Key = "Spider_04", Path = "Prefabs/enemy_spider_04", Shape = Shape.Beast, Hp = 3, Speed = 0.9f, Size = 0.7f, Width = 0.7f, Debris = Enemy.SpewDebrisType.BloodGreen, Splat = "VFXGreenGooSplat", DeathSound = Enemy.DeathSound.SpiderSmall, PoisonMult = 0f, PoisonOnDeath = true },
        new Spec { Key = "Slime_01", Path = "Prefabs/enemy_slime_01", Shape = Shape.Blob, Hp = 2, Speed = 0.6f, Size = 0.6f, Debris = Enemy.SpewDebrisType.BloodGreen, Splat = "VFXGreenGooSplat", DeathSound = Enemy.DeathSound.Splat, Jumps = true, RandomScale = new Vector2(0.9f, 1.1f), Conductive = false },
        new Spec { Key = "Slime_02", Path = "Prefabs/enemy_slime_02", Shape = Shape.Blob, Hp = 3, Speed = 0.6f, Size = 0.8f, Debris = Enemy.SpewDebrisType.BloodOrange, Splat = "VFXOrangeGooSplat", DeathSound = Enemy.DeathSound.Splat, Jumps = true, RandomScale = new Vector2(0.9f, 1.1f), FireMult = 0f },
        new Spec { Key = "Slime_03", Path = "Prefabs/enemy_slime_03", Shape = Shape.Blob, Hp = 4, Speed = 0.5f, Size = 1f, Width = 0.7f, Debris = Enemy.SpewDebrisType.BloodBlack, Splat = "VFXDarkGooSplat", DeathSound = Enemy.DeathSound.Splat, Jumps = true, RandomScale = new Vector2(0.9f, 1.1f), PoisonOnDeath = true, PoisonMult = 0f },

        // Allies: walk to the castle like enemies, cost the player hp when shot.
        new Spec { Key = "Refugee", Path = "Prefabs/ally_refugee", Ally = true, Hp = 2, Speed = 0.8f, Faces = 3 },
        new Spec { Key = "AllyBunny", Path = "Prefabs/ally_bunny_01", Ally = true, Shape = Shape.Beast, Hp = 1, Speed = 1.2f, Size = 0.5f, Jumps = true, DeathSound = Enemy.DeathSound.BeastSmall },
        new Spec { Key = "AllyDove", Path = "Prefabs/ally_dove_01", Ally = true, Shape = Shape.Beast, Hp = 1, Speed = 1.4f, Size = 0.4f, Jumps = true, DeathSound = Enemy.DeathSound.BeastSmall },
        new Spec { Key = "AllyWolf", Path = "Prefabs/ally_wolf", Ally = true, Shape = Shape.Beast, Hp = 3, Speed = 1.4f, Size = 0.7f, Width = 0.8f, DeathSound = Enemy.DeathSound.BeastSmall },
        new Spec { Key = "AllyWizard", Path = "Prefabs/ally_wizard_01", Ally = true, Heal = true, HealAmount = 5, Hp = 2, Speed = 0.7f, Dissolve = true },
        new Spec { Key = "AllyWizard2", Path = "Prefabs/ally_wizard_02", Ally = true, Heal = true, HealAmount = 10, Hp = 3, Speed = 0.6f, Size = 1.1f, Dissolve = true },

        // Archers.
        new Spec { Key = "GoblinArcher", Path = "Prefabs/enemy_goblin_archer_01", Script = Script.Archer, Hp = 1, Speed = 0.9f, Size = 0.85f },
        new Spec { Key = "AllyGoblinArcher", Path = "Prefabs/ally_goblin_archer_01", Script = Script.Archer, Ally = true, Forward = 1f, Hp = 2, Speed = 1f, Size = 0.85f },

        // Wizards: the fireball each casts is its Ammo.
        new Spec { Key = "Wizard_01", Path = "Prefabs/enemy_wizard_01", Script = Script.Wizard, Hp = 2, Speed = 0.7f, Ammo = "BoulderFireball", Dissolve = true },
        new Spec { Key = "Wizard_02", Path = "Prefabs/enemy_wizard_02", Script = Script.Wizard, Hp = 2, Speed = 0.7f, Ammo = "BoulderIceball", Dissolve = true },
        new Spec { Key = "Wizard_03", Path = "Prefabs/enemy_wizard_03", Script = Script.Wizard, Hp = 3, Speed = 0.65f, Ammo = "BoulderFireballGreen", Dissolve = true },
        new Spec { Key = "Wizard_04", Path = "Prefabs/enemy_wizard_04", Script = Script.Wizard, Hp = 4, Speed = 0.6f, Size = 1.1f, Ammo = "BoulderFireballRed", Burst = 3, Dissolve = true },

        // Flyers: an EnergyBall shoots Ammo; a Rider falls when shot; BombAmmo is carried and dropped.
        new Spec { Key = "Wyvern", Path = "Prefabs/enemy_wyvern", Script = Script.Flyer, Shape = Shape.Winged, Hp = 3, Speed = 0.8f, Width = 1f, EnergyBall = true, Ammo = "BoulderFireball", DeathSound = Enemy.DeathSound.Beast },
        new Spec { Key = "WyvernRider", Path = "Prefabs/enemy_wyvern_rider", Script = Script.Flyer, Shape = Shape.Winged, Hp = 3, Speed = 0.8f, Width = 1f, EnergyBall = true, Rider = true, Ammo = "BoulderFireball", DeathSound = Enemy.DeathSound.Beast },
        new Spec { Key = "WyvernGreen", Path = "Prefabs/enemy_wyvern_green", Script = Script.Flyer, Shape = Shape.Winged, Hp = 3, Speed = 0.7f, Width = 1f, BombAmmo = "FuseBomb", DeathSound = Enemy.DeathSound.Beast, Debris = Enemy.SpewDebrisType.BloodGreen },
        new Spec { Key = "WyvernBlue", Path = "Prefabs/enemy_wyvern_blue", Script = Script.Flyer, Shape = Shape.Winged, Hp = 3, Speed = 0.8f, Width = 1f, EnergyBall = true, Ammo = "BoulderIceball", IceMult = 0f, DeathSound = Enemy.DeathSound.Beast },
        new Spec { Key = "WyvernYellow", Path = "Prefabs/enemy_wyvern_yellow", Script = Script.Flyer, Shape = Shape.Winged, Hp = 4, Speed = 0.7f, Width = 1f, Rider = true, BombAmmo = "Boulder", DeathSound = Enemy.DeathSound.Beast },
        new Spec { Key = "DragonScout", Path = "Prefabs/enemy_dragon_scout", Script = Script.Flyer, Shape = Shape.Winged, Hp = 2, Speed = 1.3f, Size = 0.8f, Width = 0.8f, DeathSound = Enemy.DeathSound.Beast },
        new Spec { Key = "DragonArcher", Path = "Prefabs/enemy_dragon_archer", Script = Script.Flyer, Shape = Shape.Winged, Hp = 4, Speed = 0.9f, Size = 1.1f, Width = 1.1f, Rider = true, EnergyBall = true, Ammo = "BoulderFireballRed", FireMult = 0f, DeathSound = Enemy.DeathSound.Beast },
        new Spec { Key = "VampireBat", Path = "Prefabs/enemy_vampire_bat", Script = Script.Flyer, Shape = Shape.Winged, Hp = 1, Speed = 1.5f, Size = 0.4f, Width = 0.5f, DeathSound = Enemy.DeathSound.VampireBat, Debris = Enemy.SpewDebrisType.BloodBlack },
        new Spec { Key = "GiantVampireBat", Path = "Prefabs/enemy_giant_vampire_bat", Script = Script.Flyer, Shape = Shape.Winged, Hp = 6, Speed = 0.8f, Size = 1.2f, Width = 1.2f, EnergyBall = true, Ammo = "BoulderFireballGreen", DeathSound = Enemy.DeathSound.VampireBatBig, Debris = Enemy.SpewDebrisType.BloodBlack },
        new Spec { Key = "Skull_01", Path = "Prefabs/enemy_skull_01", Script = Script.Flyer, Shape = Shape.Skull, Hp = 1, Speed = 1f, Size = 0.5f, Debris = Enemy.SpewDebrisType.Bone, Splat = "VFXCracks", DeathSound = Enemy.DeathSound.FloatingSkull, Dissolve = true, Poisonable = false },
        new Spec { Key = "Skull_02", Path = "Prefabs/enemy_skull_02", Script = Script.Flyer, Shape = Shape.Skull, Hp = 2, Speed = 0.9f, Size = 0.55f, EnergyBall = true, Ammo = "BoulderFireball", Debris = Enemy.SpewDebrisType.Bone, Splat = "VFXCracks", DeathSound = Enemy.DeathSound.FloatingSkull, Dissolve = true, Poisonable = false },
        new Spec { Key = "Skull_03", Path = "Prefabs/enemy_skull_03", Script = Script.Flyer, Shape = Shape.Skull, Hp = 2, Speed = 0.9f, Size = 0.55f, EnergyBall = true, Ammo = "BoulderIceball", IceMult = 0f, Debris = Enemy.SpewDebrisType.Ice, Splat = "VFXIceSplat", DeathSound = Enemy.DeathSound.IceGhost, Dissolve = true, Poisonable = false },
        new Spec { Key = "Skull_04", Path = "Prefabs/enemy_skull_04", Script = Script.Flyer, Shape = Shape.Skull, Hp = 3, Speed = 0.8f, Size = 0.65f, EnergyBall = true, Ammo = "BoulderFireballGreen", Debris = Enemy.SpewDebrisType.Bone, Splat = "VFXCracks", DeathSound = Enemy.DeathSound.FloatingSkull, Dissolve = true, Poisonable = false },

        // Bomb carriers: suicide bombers carry a fuse bomb to the castle, sappers light it on the
        // ground, goblins of the catapult crew fetch CatapultAmmo and work the catapult.
        new Spec { Key = "GoblinBombCarrier", Path = "Prefabs/enemy_goblin_bomb_carrier", Script = Script.BombCarrier, Ai = EnemyBombCarrier.BombCarrierAi.SuicideBomber, Hp = 1, Speed = 0.8f, Size = 0.85f },
        new Spec { Key = "GoblinSapper", Path = "Prefabs/enemy_goblin_sapper", Script = Script.BombCarrier, Ai = EnemyBombCarrier.BombCarrierAi.SmartBomber, Hp = 2, Speed = 0.8f, Size = 0.85f },
        new Spec { Key = "GoblinGreen", Path = "Prefabs/enemy_goblin_01", Script = Script.BombCarrier, Ai = EnemyBombCarrier.BombCarrierAi.CatapultLoader, CatapultAmmo = new[] { "Boulder" }, Hp = 1, Speed = 0.9f, Size = 0.8f },
        new Spec { Key = "GoblinBlue", Path = "Prefabs/enemy_goblin_02", Script = Script.BombCarrier, Ai = EnemyBombCarrier.BombCarrierAi.CatapultLoader, CatapultAmmo = new[] { "FuseBomb" }, Hp = 2, Speed = 0.9f, Size = 0.8f },
        new Spec { Key = "GoblinYellow", Path = "Prefabs/enemy_goblin_03", Script = Script.BombCarrier, Ai = EnemyBombCarrier.BombCarrierAi.CatapultLoader, CatapultAmmo = new[] { "Boulder", "FuseBomb" }, Hp = 2, Speed = 0.9f, Size = 0.8f },
        new Spec { Key = "GoblinRed", Path = "Prefabs/enemy_goblin_04", Script = Script.BombCarrier, Ai = EnemyBombCarrier.BombCarrierAi.CatapultLoader, CatapultAmmo = new[] { "BoulderBrimstone" }, Hp = 3, Speed = 0.9f, Size = 0.85f, HelmetHp = 1 },

        // Catapults: pushed, cranked, loaded, primed, aimed and fired by their crew.
        new Spec { Key = "Catapult", Path = "Prefabs/enemy_catapult", Script = Script.Catapult, Hp = 6, Width = 2f, Debris = Enemy.SpewDebrisType.Wood, Splat = "", DeathSound = Enemy.DeathSound.BreakWood, HitSound = Enemy.DeathSound.DamageWood, Poisonable = false, Conductive = false },
        new Spec { Key = "Catapult2", Path = "Prefabs/enemy_catapult_02", Script = Script.Catapult, Hp = 10, Size = 1.2f, Width = 2.4f, ShotsBeforeMoving = 2, Debris = Enemy.SpewDebrisType.Metal, Splat = "", DeathSound = Enemy.DeathSound.BreakMetal, HitSound = Enemy.DeathSound.DamageMetal, Poisonable = false },
    };

    /// <summary>
    /// Builds one prefab per Table row, in table order, and gives each builder the root, the row
    /// and the same assets.
    /// </summary>
    public static void Register(GameAssets assets)
    {
        foreach (Spec s in Table)
        {
            // The root comes from the row's Resources path; two rows with one Path would each call
            // Build.Prefab with it.
            GameObject root = Build.Prefab(s.Path);
            // The layer is set here for every script class, before its builder is called.
            root.layer = LayerMask.NameToLayer(s.Layer);
            // Every named Script member has a case, so a member added later without its own case
            // falls through to the default throw.
            switch (s.Script)
            {
                case Script.Walker:
                    BuildWalker(root, s, assets);
                    break;
                case Script.Archer:
                    BuildArcher(root, s, assets);
                    break;
                case Script.Wizard:
                    BuildWizard(root, s, assets);
                    break;
                case Script.Flyer:
                    BuildFlyer(root, s, assets);
                    break;
                case Script.BombCarrier:
                    BuildBombCarrier(root, s, assets);
                    break;
                case Script.Catapult:
                    BuildCatapult(root, s, assets);
                    break;
                // Reached only by a Script value outside the six named members, such as one cast
                // from an int. The exception stops Register partway, with the earlier rows already
                // built.
                default:
                    throw new ArgumentException("no builder for " + s.Key);
            }
        }
    }
}
