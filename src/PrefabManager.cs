/*
 * Keeps one object pool per string key so prefabs are reused rather than created and destroyed.
 * Awake publishes the single Instance and builds every pool, each loading its prefab from a
 * Resources path and preloading a set number of inactive copies. Callers get an instance by key
 * and must release it with the same key, which puts it in that pool's deferred recycle queue. The
 * Arrow helpers do the same with a fixed key.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabManager : MonoBehaviour
{
    /// <summary>
    /// Set only in Awake, so any code that uses Instance must run after this component's Awake.
    /// </summary>
    public static PrefabManager Instance { get; private set; }
    /// <summary>
    /// Maps each key to its pool. It is filled once by MakePools, and nothing in this class removes
    /// entries.
    /// </summary>
    Dictionary<string, PrefabPool> m_pools = new Dictionary<string, PrefabPool>();
    PrefabPool m_arrowPool;

    void Awake()
    {
        Instance = this;
        MakePools();
    }

    void Start()
    {
    }

    void MakePools()
    {
        // Keys are the strings callers pass to GetInstance and ReleaseInstance. The number is how
        // many copies are made up front; a pool that runs dry instantiates more during play.
        MakePool("Arrow", "Prefabs/ArrowPrefab", 10);

        MakePool("Ogre", "Prefabs/enemy_ogre", 10);
        MakePool("Footman", "Prefabs/enemy_footman", 10);
        MakePool("DragonScout", "Prefabs/enemy_dragon_scout", 10);
        MakePool("DragonArcher", "Prefabs/enemy_dragon_archer", 10);

        // These pools preload four copies each, so a fifth one in use at the same time is created
        // on demand rather than failing.
        MakePool("Wyvern", "Prefabs/enemy_wyvern", 4);
        MakePool("WyvernGreen", "Prefabs/enemy_wyvern_green", 4);
        MakePool("WyvernBlue", "Prefabs/enemy_wyvern_blue", 4);
        MakePool("WyvernYellow", "Prefabs/enemy_wyvern_yellow", 4);
        MakePool("WyvernRider", "Prefabs/enemy_wyvern_rider", 4);


        // The large demons preload two copies, while their small forms preload ten.
        MakePool("FireDemon", "Prefabs/enemy_fire_demon", 2);
        MakePool("IceDemon", "Prefabs/enemy_ice_demon", 2);
        MakePool("FireDemonSmall", "Prefabs/enemy_fire_demon_small", 10);
        MakePool("IceDemonSmall", "Prefabs/enemy_ice_demon_small", 10);

        MakePool("GoblinArcher", "Prefabs/enemy_goblin_archer_01", 2);
        MakePool("GoblinBombCarrier", "Prefabs/enemy_goblin_bomb_carrier", 2);
        MakePool("GoblinSapper", "Prefabs/enemy_goblin_sapper", 5);
        MakePool("GoblinGreen", "Prefabs/enemy_goblin_01", 2);
        MakePool("GoblinBlue", "Prefabs/enemy_goblin_02", 2);
        MakePool("GoblinYellow", "Prefabs/enemy_goblin_03", 2);
        MakePool("GoblinRed", "Prefabs/enemy_goblin_04", 2);

        // Only one copy each is made at startup, so a second one in use at the same time is
        // instantiated during play.
        MakePool("SkeletonShield", "Prefabs/enemy_skeleton_shield", 1);
        MakePool("SkeletonShieldGiant", "Prefabs/enemy_skeleton_shield_giant", 1);
        MakePool("SkeletonGrunt", "Prefabs/enemy_skeleton_grunt", 1);
        MakePool("SkeletonGruntNoHelm", "Prefabs/enemy_skeleton_grunt_no_helm", 1);
        MakePool("SkeletonGruntNoShield", "Prefabs/enemy_skeleton_grunt_no_shield", 1);
        MakePool("SkeletonBasic", "Prefabs/enemy_skeleton_basic", 1);

        MakePool("Orc", "Prefabs/enemy_orc_01", 10);
        MakePool("OrcElite", "Prefabs/enemy_orc_02", 10);
        MakePool("OrcWeak", "Prefabs/enemy_orc_01_weak", 10);

        MakePool("Golem_01", "Prefabs/enemy_golem_01", 10);
        MakePool("Golem_02", "Prefabs/enemy_golem_02", 10);

        MakePool("Skull_01", "Prefabs/enemy_skull_01", 10);
        MakePool("Skull_02", "Prefabs/enemy_skull_02", 10);
        MakePool("Skull_03", "Prefabs/enemy_skull_03", 10);
        MakePool("Skull_04", "Prefabs/enemy_skull_04", 10);

        MakePool("Beast_01", "Prefabs/enemy_beast_01", 10);
        MakePool("Beast_02", "Prefabs/enemy_beast_02", 10);
        MakePool("Beast_03", "Prefabs/enemy_beast_03", 10);
        MakePool("Beast_04", "Prefabs/enemy_beast_04", 10);
        MakePool("Beast_05", "Prefabs/enemy_beast_05", 10);
        MakePool("Beast_06", "Prefabs/enemy_beast_06", 10);

        MakePool("VampireBat", "Prefabs/enemy_vampire_bat", 10);
        MakePool("GiantVampireBat", "Prefabs/enemy_giant_vampire_bat", 1);

        MakePool("Wizard_01", "Prefabs/enemy_wizard_01", 10);
        MakePool("Wizard_02", "Prefabs/enemy_wizard_02", 10);
        MakePool("Wizard_03", "Prefabs/enemy_wizard_03", 10);
        MakePool("Wizard_04", "Prefabs/enemy_wizard_04", 10);

        MakePool("Wolf", "Prefabs/enemy_wolf", 10);

        MakePool("Catapult", "Prefabs/enemy_catapult", 3);
        MakePool("Catapult2", "Prefabs/enemy_catapult_02", 3);

        MakePool("Spider_01", "Prefabs/enemy_spider_01", 1);
        MakePool("Spider_01_med", "Prefabs/enemy_spider_01_med", 5);
        MakePool("Spider_01_small", "Prefabs/enemy_spider_01_small", 10);
        MakePool("Spider_02", "Prefabs/enemy_spider_02", 10);
        MakePool("Spider_03", "Prefabs/enemy_spider_03", 10);
        MakePool("Spider_04", "Prefabs/enemy_spider_04", 10);

        MakePool("Slime_01", "Prefabs/enemy_slime_01", 10);
        MakePool("Slime_02", "Prefabs/enemy_slime_02", 10);
        MakePool("Slime_03", "Prefabs/enemy_slime_03", 10);

        // The key need not match the file name in the path; lookups use only the key.
        MakePool("Refugee", "Prefabs/ally_refugee", 5);
        MakePool("AllyBunny", "Prefabs/ally_bunny_01", 5);
        MakePool("AllyDove", "Prefabs/ally_dove_01", 5);
        MakePool("AllyWizard", "Prefabs/ally_wizard_01", 5);
        MakePool("AllyWolf", "Prefabs/ally_wolf", 5);
        MakePool("AllyWizard2", "Prefabs/ally_wizard_02", 5);
        MakePool("AllyGoblinArcher", "Prefabs/ally_goblin_archer_01", 5);

        MakePool("Explosion", "Prefabs/Explosion", 10);
        MakePool("CriticalHit", "Prefabs/CriticalHit", 5);
        MakePool("ImpactCrit", "Prefabs/ImpactCrit", 5);
        MakePool("ImpactFire", "Prefabs/ImpactFire", 5);
        MakePool("ImpactIce", "Prefabs/ImpactIce", 5);
        MakePool("ImpactHeal", "Prefabs/ImpactHeal", 5);
        MakePool("ImpactNoDamage", "Prefabs/ImpactNoDamage", 5);
        MakePool("ImpactPierce", "Prefabs/ImpactPierce", 5);
        MakePool("ImpactBasic", "Prefabs/ImpactBasic", 5);
        MakePool("ImpactBlunt", "Prefabs/ImpactBlunt", 5);
        MakePool("ImpactDeflect", "Prefabs/ImpactDeflect", 5);
        MakePool("ImpactShock", "Prefabs/ImpactShock", 5);
        MakePool("ImpactPoison", "Prefabs/ImpactPoison", 5);
        MakePool("ImpactXmas", "Prefabs/ImpactXmas", 5);
        MakePool("BombBlast", "Prefabs/BombBlast", 5);
        MakePool("FireBlast", "Prefabs/FireBlast", 5);
        MakePool("IceBlast", "Prefabs/IceBlast", 5);

        // Debris pools preload twenty copies each, the highest count used here.
        MakePool("Debris_IceCube", "Prefabs/Debris_IceCube", 20);
        MakePool("Debris_Blood", "Prefabs/Debris_Blood", 20);
        MakePool("Debris_Blood_Green", "Prefabs/Debris_Blood_Green", 20);
        MakePool("Debris_Blood_Orange", "Prefabs/Debris_Blood_Orange", 20);
        MakePool("Debris_Blood_Black", "Prefabs/Debris_Blood_Black", 20);
        MakePool("Debris_Fire", "Prefabs/Debris_Fire", 20);
        MakePool("Debris_Rock", "Prefabs/Debris_Rock", 20);
        MakePool("Debris_Bone", "Prefabs/Debris_Bone", 20);
        MakePool("Debris_Wood", "Prefabs/Debris_Wood", 20);
        MakePool("Debris_Metal", "Prefabs/Debris_Metal", 20);
        MakePool("Debris_Brimstone", "Prefabs/Debris_Brimstone", 20);

        MakePool("VFXCracks", "Prefabs/VFXCracks", 5);
        MakePool("VFXBloodSplat", "Prefabs/VFXBloodSplat", 5);
        MakePool("VFXGreenGooSplat", "Prefabs/VFXGreenGooSplat", 5);
        MakePool("VFXOrangeGooSplat", "Prefabs/VFXOrangeGooSplat", 5);
        MakePool("VFXIceSplat", "Prefabs/VFXIceSplat", 5);
        MakePool("VFXDarkGooSplat", "Prefabs/VFXDarkGooSplat", 5);
        MakePool("VFXRiftCracks", "Prefabs/VFXRiftCracks", 1);
        MakePool("VFXFireCracks", "Prefabs/VFXFireCracks", 1);
        MakePool("VFXBurnSpot", "Prefabs/VFXBurnSpot", 20);
        // Must stay under this key, since LightningStrike.PrefabKey defaults to it and strikes
        // both release themselves and spawn chained strikes with that key.
        MakePool("LightningStrike", "Prefabs/LightningStrike", 5);

        MakePool("Boulder", "Prefabs/Boulder", 10);
        MakePool("BoulderBrimstone", "Prefabs/BoulderBrimstone", 10);
        MakePool("FuseBomb", "Prefabs/FuseBomb", 10);
        MakePool("FuseBombXmas", "Prefabs/FuseBombXmas", 10);
        MakePool("BoulderFireball", "Prefabs/BoulderFireball", 5);
        MakePool("BoulderFireballGreen", "Prefabs/BoulderFireballGreen", 5);
        MakePool("BoulderFireballRed", "Prefabs/BoulderFireballRed", 5);
        MakePool("BoulderIceball", "Prefabs/BoulderIceball", 5);
        MakePool("BoulderIceBlock", "Prefabs/BoulderIceBlock", 10);
        MakePool("FireAoe", "Prefabs/FireAoe", 10);
        MakePool("PoisonAoe", "Prefabs/PoisonAoe", 10);

        // Resources.Load takes paths relative to a Resources folder and without an extension, so
        // this prefab sits in a UI subfolder there.
        MakePool("UpgradeIcon", "Prefabs/UI/UpgradeIcon", 10);
    }

    void MakePool(string key, string path, int count)
    {
        // Dictionary.Add throws on a key that is already present, so every key in MakePools must
        // be unique.
        m_pools.Add(key, PrefabPool.MakePool(transform, key, path, count));
    }
    public bool HasPrefab(string key)
    {
        // Lets callers check a key before GetInstance, which otherwise logs a warning and returns
        // null.
        return m_pools.ContainsKey(key);
    }
    public GameObject GetInstance(string key)
    {
        if (!m_pools.ContainsKey(key))
        {
            Debug.LogWarning("Prefab Key not recognized: " + key);
            return null;
        }
        // Returns an active object that may still carry state from its previous use. The caller
        // must reset it, as LightningStrike.Initialize does.
        return m_pools[key].GetInstance();
    }

    public void ReleaseInstance(string key, GameObject instance)
    {
        // Unlike GetInstance, an unknown key here throws KeyNotFoundException instead of warning.
        // Releasing under a different key would file the object in the wrong pool.
        m_pools[key].ReleaseInstance(instance);
    }

    public void ResetParent(string key, GameObject instance)
    {
        // Moves an instance back under its pool's object without returning it to the pool, so it
        // stays active and in use.
        instance.transform.SetParent(m_pools[key].transform);
    }

    public GameObject GetArrowInstance()
    {
        // Same as GetInstance with the Arrow key but without the key check, so it throws if that
        // pool is missing.
        return m_pools["Arrow"].GetInstance();
    }
    public void ReleaseArrowInstance(GameObject arrow)
    {
        m_pools["Arrow"].ReleaseInstance(arrow);
    }
}
