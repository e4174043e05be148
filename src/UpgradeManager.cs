/*
 * Singleton MonoBehaviour that owns every upgrade object and the live stat values the game reads.
 * An upgrade sits either in the pool, untaken, or in the owned list: ActivateUpgrade,
 * AddUpgradeFromPool and AddStartingUpgrades move upgrades to the owned list, and ResetUpgradePool
 * moves them all back. ApplyUpgrades rebuilds every stat from config through ResetUpgrades, then
 * lets each owned upgrade write in its rank, and sums the ranks into the upgrade level that gates
 * offers. Saving, loading, level overrides and test runs all go through these steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// Upgrades taken at rank 1 or more; their order is the order in which Apply runs.
    /// </summary>
    List<BMUpgrade> m_upgrades = new List<BMUpgrade>();
    /// <summary>
    /// Upgrades not yet taken; the move methods remove an upgrade from here when they add it to
    /// m_upgrades.
    /// </summary>
    List<BMUpgrade> m_upgradePool = new List<BMUpgrade>();
    public UpgradeConfig Config;
    public static UpgradeManager Instance { get; private set; }
    public List<BMUpgrade> Upgrades { get { return m_upgrades; } }
    /// <summary>
    /// These defaults hold only until ResetUpgrades copies config values over them.
    /// </summary>
    public float TowerHeight = 1.5f;
    public float BowPower = 1f;
    public float Knockback;
    public float ArrowRegen = 1f;
    public int ArrowMax = 3;
    public float BowShotCooldown = 1f;
    public float ReloadDelay;
    public float BowVariance;

    public int BasicDamage = 1;

    public bool BombArrowUnlocked = false;
    public float BombBlastForce = 3f;
    public float BombBlastRadius = 1f;
    public int BombBlastDamage = 1;
    public int BombArrowCardCount = 1;

    public int BasicPierce;
    public bool PierceArrowUnlocked = false;

    public int PierceArrowCardCount = 1;

    public bool MultiArrowUnlocked = false;
    public float MultiArrowSpread = 5f;
    public float MultiArrowSpreadPerRank = 0.25f;
    public int MultiArrowCount = 2;
    public int MultiArrowCountPerRank = 1;
    public int MultiArrowCardCount = 1;

    public bool BurstArrowUnlocked = false;
    public float BurstArrowSpread = 3f;
    public float BurstArrowSpreadPerRank = 0.25f;
    public int BurstArrowCount = 2;
    public int BurstArrowCountPerRank = 1;
    public int BurstArrowCardCount = 1;

    public bool IceArrowUnlocked = false;
    public float IceArrowFreezeDurationMin = 3f;
    public float IceArrowFreezeDurationPerDamage = 1f;
    public float IceArrowFreezeDurationMax = 10f;
    public int IceBlastRank = 0;
    public bool IceBlastUnlocked = false;
    public float IceBlastForce = 5f;
    public float IceBlastRadius = 5f;
    public int IceArrowCardCount = 1;

    public bool FireArrowUnlocked = false;
    public float FireBlastForce = 5f;
    public float FireBlastRadius = 1f;
    public int FireBlastRank = 0;
    public bool FireBlastUnlocked = false;
    public int FireImpactDamage = 1;
    public int FireAoeDamage = 1;
    public float FireAoeScale = 1f;
    public int FireArrowCardCount = 1;

    public bool ShockArrowUnlocked = false;
    public float ShockArrowArcRange = 1f;
    public int ShockArrowArcDamage = 1;
    public int ShockArrowArcCount = 2;
    public int ShockArrowCardCount = 1;

    public int BasicPoison = 0;
    public bool PoisonArrowUnlocked = false;
    public int PoisonArrowCardCount = 1;
    /// <summary>
    /// Sum of the ranks of owned upgrades; it is recomputed only by ApplyUpgrades, not by
    /// ActivateUpgrade.
    /// </summary>
    private int m_upgradeLevel;
    public const int MAX_OPTIONS = 3;

    /// <summary>
    /// Restores every stat from Config; any stat an upgrade adds to with += must be reset here, or
    /// it grows on each ApplyUpgrades call.
    /// </summary>
    public void ResetUpgrades()
    {
        TowerHeight = Config.SuperStart ? Config.TowerHeightMaxRank : Config.TowerHeightMin;
        // SuperStart starts three ranks up; e.g. base 1 with a step of 0.25 gives 1.75.
        BowPower = Config.SuperStart ? Config.BowPower + (Config.BowPowerPerRank*3) : Config.BowPower;
        Knockback = Config.Knockback;
        ArrowRegen = Config.ArrowRegen;
        ArrowMax = Config.ArrowMax;
        BowShotCooldown = Config.BowShotCooldown;
        // Reload delay and bow variance start at their config maximums.
        ReloadDelay = Config.ReloadQuiverDelayMax;
        BowVariance = Config.BowVarianceMax;
        BasicDamage = Config.BasicDamage;

        PierceArrowUnlocked = Config.PierceArrowUnlocked;
        BasicPierce = Config.BasicPierce;
        PierceArrowCardCount = Config.PierceArrowCardCount;

        BombArrowUnlocked = Config.BombArrowUnlocked;
        BombBlastForce = Config.BombBlastForce;
        BombBlastRadius = Config.BombBlastRadius;
        BombBlastDamage = Config.BombBlastDamage;
        BombArrowCardCount = Config.BombArrowCardCount;

        MultiArrowUnlocked = Config.MultiArrowUnlocked;
        MultiArrowSpread = Config.MultiArrowSpread;
        MultiArrowSpreadPerRank = Config.MultiArrowSpreadPerRank;
        MultiArrowCount = Config.MultiArrowCount;
        MultiArrowCountPerRank = Config.MultiArrowCountPerRank;
        MultiArrowCardCount = Config.MultiArrowCardCount;

        BurstArrowUnlocked = Config.BurstArrowUnlocked;
        BurstArrowSpread = Config.BurstArrowSpread;
        BurstArrowSpreadPerRank = Config.BurstArrowSpreadPerRank;
        BurstArrowCount = Config.BurstArrowCount;
        BurstArrowCountPerRank = Config.BurstArrowCountPerRank;
        BurstArrowCardCount = Config.BurstArrowCardCount;

        IceArrowUnlocked = Config.IceArrowUnlocked;
        IceArrowFreezeDurationMin = Config.IceArrowFreezeDurationMin;
        IceArrowFreezeDurationPerDamage = Config.IceArrowFreezeDurationPerDamage;
        IceArrowFreezeDurationMax = Config.IceArrowFreezeDurationMax;
        IceBlastRank = Config.IceBlastRank;
        IceBlastForce = Config.IceBlastForce;
        IceBlastRadius = Config.IceBlastRadius;
        IceBlastUnlocked = Config.IceBlastUnlocked;
        IceArrowCardCount = Config.IceArrowCardCount;

        FireArrowUnlocked = Config.FireArrowUnlocked;
        FireBlastForce = Config.FireBlastForce;
        FireBlastRadius = Config.FireBlastRadius;
        FireBlastRank = Config.FireBlastRank;
        FireBlastUnlocked = Config.FireBlastUnlocked;
        FireImpactDamage = Config.FireImpactDamage;
        FireAoeDamage = Config.FireAoeDamage;
        FireAoeScale = Config.FireAoeScale;
        FireArrowCardCount = Config.FireArrowCardCount;

        ShockArrowUnlocked = Config.ShockArrowUnlocked;
        ShockArrowArcRange = Config.ShockArrowArcRange;
        ShockArrowArcDamage = Config.ShockArrowArcDamage;
        ShockArrowArcCount = Config.ShockArrowArcCount;
        ShockArrowCardCount = Config.ShockArrowCardCount;

        BasicPoison = Config.BasicPoison;
        PoisonArrowUnlocked = Config.PoisonArrowUnlocked;
        PoisonArrowCardCount = Config.PoisonArrowCardCount;
    }

    void Awake()
    {
        // This is set in Awake so that it exists before Start builds the pool, whose upgrade
        // constructors read Instance.Config.
        Instance = this;
    }

    public int GetUpgradeLevel()
    {
        return m_upgradeLevel;
    }

    void Start()
    {
        CreateUpgradePool();
    }

    public UpgradeInfo GetInfo(string id)
    {
        // Returns null when no info has the id.
        return Config.infos.Find(o => o.id == id);
    }

    /// <summary>
    /// A single buffer shared by both option builders, so the next call clears any list returned
    /// earlier.
    /// </summary>
    List<BMUpgrade> m_options = new List<BMUpgrade>();

    public List<BMUpgrade> GetUpgradeOptions_old()
    {
        m_options.Clear();
        bool forceSelectFromCurrents = false;
        // On levels that are multiples of MAX_OPTIONS the first slot tries an owned upgrade.
        bool currentTurn = (UpgradeManager.Instance.GetUpgradeLevel() % MAX_OPTIONS) == 0;

        // For example, at level 3 slot 0 tries an owned upgrade and slots 1 and 2 come from the
        // pool, while at level 4 all three come from the pool; an empty pool makes every slot try
        // owned ones.
        for (int i = 0; i < MAX_OPTIONS; i++)
        {
            BMUpgrade newUpgrade = null;
            // if force select from currents, then no more root options
            if(m_upgradePool.Count == 0 || (!forceSelectFromCurrents && currentTurn))
            {
                forceSelectFromCurrents = true;
                newUpgrade = GetRandomCurrentUpgrade(m_options);
            }

            if(newUpgrade == null)
            {
                newUpgrade = GetRandomUpgradeFromPool(m_options);
            }

            // fall through if still got no options
            if (newUpgrade != null)
            {
                // The pickers exclude m_options, which keeps the picks distinct, so fewer than
                // MAX_OPTIONS may come back.
                m_options.Add(newUpgrade);
            }
        }

        return m_options;
    }

    /// <summary>
    /// Collects every owned and pooled upgrade whose CanUpgrade passes, then shuffles them; callers
    /// take the first MAX_OPTIONS themselves.
    /// </summary>
    public List<BMUpgrade> GetUpgradeOptions()
    {
        m_options.Clear();

        foreach(var o in m_upgrades)
        {
            if(o.CanUpgrade())
            {
                m_options.Add(o);
            }
        }

        // Level 0 forces in the three arrow unlocks without checking CanUpgrade, which would
        // reject PierceArrow and PoisonArrow there because they need level 1 or more.
        if(GetUpgradeLevel() == 0)
        {
            m_options.Add(m_upgradePool.Find(o=> o.id == "BombArrow"));
            m_options.Add(m_upgradePool.Find(o=> o.id == "PierceArrow"));
            m_options.Add(m_upgradePool.Find(o=> o.id == "PoisonArrow"));
        }
        else
        {
            foreach(var o in m_upgradePool)
            {
                if(o.CanUpgrade())
                {
                    m_options.Add(o);
                }
            }
        }

        m_options.Shuffle();
        return m_options;
    }

    public bool HasUpgradeOptions()
    {
        // Builds and shuffles the whole option list just to count it, which also clears the shared
        // buffer.
        return GetUpgradeOptions().Count > 0;
    }

    /// <summary>
    /// Only changes the rank and the list; stats and upgrade level change on the next ApplyUpgrades
    /// call.
    /// </summary>
    public void ActivateUpgrade(BMUpgrade upgrade)
    {
        // first time, add to upgrade list
        if (upgrade.rank == 0)
        {
            // Rank 0 means the upgrade is still in the pool, so it goes straight to rank 1 and
            // moves to the owned list.
            upgrade.rank = 1;
            m_upgradePool.Remove(upgrade);
            m_upgrades.Add(upgrade);
        }
        else
        {
            // NextRank has no MaxRank clamp, so the caller must have checked CanUpgrade.
            upgrade.NextRank();
        }

        // Activated runs after the rank changes; e.g. TowerHeight notifies LevelManager here.
        upgrade.Activated();
    }

    /// <summary>
    /// Starts at a random index and walks forward, wrapping to 0 and checking each entry once, then
    /// returns the first entry that is not excluded and can upgrade, or null. E.g. with count 5 and
    /// start 3 it checks 3, 4, 0, 1, 2.
    /// </summary>
    BMUpgrade GetRandomUpgradeFromList(List<BMUpgrade> list, List<BMUpgrade> exclude)
    {
        if (list.Count > 0)
        {
            // The integer Random.Range excludes max, so the index is 0 to Count-1.
            int index = RandomRange(0, list.Count);
            int checkCount = 0; // to make sure we get a random option if available

            BMUpgrade upgrade = null;
            while (checkCount < list.Count && upgrade == null)
            {
                BMUpgrade potential = list[index];
                upgrade = (!exclude.Contains(potential) && potential.CanUpgrade()) ? potential : null;
                checkCount++;
                index++;

                if(index >= list.Count)
                {
                    index = 0;
                }
            }

            return upgrade;
        }

        return null;
    }

    BMUpgrade GetRandomCurrentUpgrade(List<BMUpgrade> exclude)
    {
        return GetRandomUpgradeFromList(m_upgrades, exclude);
    }

    BMUpgrade GetRandomUpgradeFromPool(List<BMUpgrade> exclude)
    {
        return GetRandomUpgradeFromList(m_upgradePool, exclude);
    }

    int RandomRange(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// Builds one instance of each upgrade; every constructor reads Instance.Config, so this runs
    /// from Start, after Awake.
    /// </summary>
    void CreateUpgradePool()
    {
        m_upgradePool.Clear();

        m_upgradePool.Add(new BMUpgrade_TowerHeight());
        m_upgradePool.Add(new BMUpgrade_BowPower());
        m_upgradePool.Add(new BMUpgrade_BasicDamage());
        m_upgradePool.Add(new BMUpgrade_Knockback());
        m_upgradePool.Add(new BMUpgrade_ArrowMax());
        m_upgradePool.Add(new BMUpgrade_BowShotCooldown());
        m_upgradePool.Add(new BMUpgrade_QuiverReloadDelay());
        m_upgradePool.Add(new BMUpgrade_BowAccuracy());

        m_upgradePool.Add(new BMUpgrade_BasicPierce());
        m_upgradePool.Add(new BMUpgrade_PierceArrow());
        m_upgradePool.Add(new BMUpgrade_PierceArrowCardCount());

        m_upgradePool.Add(new BMUpgrade_BombArrow());
        m_upgradePool.Add(new BMUpgrade_BombArrowCardCount());
        m_upgradePool.Add(new BMUpgrade_BombBlastDamage());
        m_upgradePool.Add(new BMUpgrade_BombBlastRadius());
        m_upgradePool.Add(new BMUpgrade_BombBlastForce());

        m_upgradePool.Add(new BMUpgrade_MultiArrow());
        m_upgradePool.Add(new BMUpgrade_MultiArrowCardCount());
        m_upgradePool.Add(new BMUpgrade_MultiArrowCount());
        m_upgradePool.Add(new BMUpgrade_MultiArrowSpread());

        m_upgradePool.Add(new BMUpgrade_BurstArrow());
        m_upgradePool.Add(new BMUpgrade_BurstArrowCardCount());
        m_upgradePool.Add(new BMUpgrade_BurstArrowCount());
        m_upgradePool.Add(new BMUpgrade_BurstArrowSpread());

        m_upgradePool.Add(new BMUpgrade_IceArrow());
        m_upgradePool.Add(new BMUpgrade_IceArrowCardCount());

        m_upgradePool.Add(new BMUpgrade_FireArrow());
        m_upgradePool.Add(new BMUpgrade_FireArrowCardCount());

        m_upgradePool.Add(new BMUpgrade_IceBlastUnlock());
        m_upgradePool.Add(new BMUpgrade_IceBlastRank());

        m_upgradePool.Add(new BMUpgrade_FireBlastUnlock());
        m_upgradePool.Add(new BMUpgrade_FireBlastRank());
        m_upgradePool.Add(new BMUpgrade_FireImpactDamage());
        m_upgradePool.Add(new BMUpgrade_FireAoeDamage());
        m_upgradePool.Add(new BMUpgrade_FireAoeScale());

        m_upgradePool.Add(new BMUpgrade_ShockArrow());
        m_upgradePool.Add(new BMUpgrade_ShockArrowCardCount());
        m_upgradePool.Add(new BMUpgrade_ShockArrowArcRange());
        m_upgradePool.Add(new BMUpgrade_ShockArrowArcDamage());
        m_upgradePool.Add(new BMUpgrade_ShockArrowArcCount());

        m_upgradePool.Add(new BMUpgrade_PoisonArrow());
        m_upgradePool.Add(new BMUpgrade_PoisonArrowCardCount());

        Debug.Log("CreateUpgradePool: " + m_upgradePool.Count);
    }

    /// <summary>
    /// Returns every upgrade to the pool at rank 0 before loading, so ranks from the previous state
    /// do not stack.
    /// </summary>
    public void ReloadSavedUpgrades(PlayerData playerData)
    {
        ResetUpgradePool();
        LoadSavedUpgrades(playerData);
    }

    public void LoadSavedUpgrades(PlayerData playerData)
    {
        // Entries with rank 0 or an unknown id are skipped; ranks above MaxRank are clamped by
        // SetRank.
        foreach(var up in playerData.upgrades)
        {
            AddUpgradeFromPool(up.id, up.rank);
        }

        // Rebuilds stats and upgrade level from the loaded ranks without calling Activated.
        ApplyUpgrades();
    }

    /// <summary>
    /// Searches only the pool, so an id that is already owned logs the same warning as an unknown
    /// one.
    /// </summary>
    private void AddUpgradeFromPool(string upgradeId, int rank)
    {
        BMUpgrade bUpgrade = m_upgradePool.Find(o=>o.id == upgradeId);
        if(bUpgrade != null)
        {
            // A rank of 0 or less leaves the upgrade in the pool without any message.
            if (rank > 0)
            {
                bUpgrade.SetRank(rank);
                m_upgradePool.Remove(bUpgrade);

                m_upgrades.Add(bUpgrade);
            }
        }
        else
        {
            Debug.LogWarning("Warning: AddUpgradeFromPool given: " + upgradeId + ", but no such upgrade exists. Perhaps a migration step is needed for player saved data or you need to check your LevelInfos.");
        }
    }

    /// <summary>
    /// Replaces the saved list with one entry per owned upgrade, then calls GameManager.SavePlayer.
    /// </summary>
    public void SaveUpgrades(PlayerData playerData)
    {
        playerData.upgrades.Clear();
        foreach(var up in m_upgrades)
        {
            playerData.upgrades.Add(up.GetUpgradeSaveData());
        }

        GameManager.Instance.SavePlayer();
    }

    /// <summary>
    /// Afterwards every upgrade is in the pool at rank 0; stats stay as they are until
    /// ApplyUpgrades runs.
    /// </summary>
    public void ResetUpgradePool()
    {
        // move any upgrade to pool
        foreach(var up in m_upgrades)
        {
            m_upgradePool.Add(up);
        }
        // The list is cleared after the loop, because changing a List inside its own foreach
        // throws.
        m_upgrades.Clear();

        // reset any upgrade
        foreach(var up in m_upgradePool)
        {
            up.SetRank(0);
        }
    }

    public void ResetToBegining()
    {
        ResetUpgradePool();
        AddStartingUpgrades();

        ApplyUpgrades();
    }

    /// <summary>
    /// Adds something only when the debug flag is set: BowShotCooldown then starts owned at its
    /// maximum rank.
    /// </summary>
    void AddStartingUpgrades()
    {
        if(Config.Debug_BowShotCooldownAtMax)
        {
            BMUpgrade upgrade = m_upgradePool.Find(o => o.id == "BowShotCooldown");
            if (upgrade!=null)
            {
                upgrade.DebugSetToMax();
                m_upgradePool.Remove(upgrade);
                m_upgrades.Add(upgrade);
            }
        }
    }

    /// <summary>
    /// ResetUpgrades must come first, because many Apply methods add with += and would stack on
    /// every call otherwise.
    /// </summary>
    public void ApplyUpgrades(bool activate = false)
    {
        ResetUpgrades();

        // The level is rebuilt from scratch; e.g. ranks 2, 1 and 3 give level 6.
        m_upgradeLevel = 0;

        foreach (var up in m_upgrades)
        {
            up.Apply();

            // Only the level-override path passes true; loading and test steps skip Activated.
            if(activate)
            {
                up.Activated();
            }

            m_upgradeLevel += up.rank;
        }
    }

    public float GetFreezeDuration(int freezeDamage)
    {
        // For example, with minimum 3, 1 per damage and maximum 10, damage 4 gives 7 and damage 9
        // gives 10.
        return Mathf.Min((IceArrowFreezeDurationMin + (IceArrowFreezeDurationPerDamage * freezeDamage)), IceArrowFreezeDurationMax);
    }

    public void ApplyUpgradeBonusesAndOverrides(LevelEnemyInfo info)
    {
        if (info.OverrideUpgrades.Length > 0)
        {
            // Only when overrides exist: everything drops to rank 0 first, so afterwards only the
            // listed upgrades are owned.
            ResetUpgradePool();

            foreach (var upgradeInfo in info.OverrideUpgrades)
            {
                if (upgradeInfo.rank != 0)
                {
                    AddUpgradeFromPool(upgradeInfo.id, upgradeInfo.rank);
                }
            }
        }

        if (info.BonusUpgrades.Length > 0)
        {
            foreach (var upgradeInfo in info.BonusUpgrades)
            {
                if (upgradeInfo.rank != 0)
                {
                    BMUpgrade existingUpgrade = m_upgrades.Find(o => o.id == upgradeInfo.id);
                    if (existingUpgrade != null)
                    {
                        // With the override flag the bonus rank replaces the current one even when
                        // it is lower; otherwise the higher rank wins, e.g. owned 3 and bonus 2
                        // keep 3. SetRank still clamps to MaxRank.
                        existingUpgrade.SetRank(info.BonusUpgradesOverrideExistingRank ? upgradeInfo.rank : (upgradeInfo.rank > existingUpgrade.rank ? upgradeInfo.rank : existingUpgrade.rank));
                    }
                    else
                    {
                        AddUpgradeFromPool(upgradeInfo.id, upgradeInfo.rank);
                    }
                }
            }
        }

        // activate:true makes Activated run for every owned upgrade, e.g. the tower height
        // notification.
        ApplyUpgrades(activate:true);
    }

    public void ApplyTestUpgrades(LevelEnemyInfo info)
    {
        // The cast truncates; e.g. TestLevel 10 and rate 0.55 give 5 upgrades.
        ApplyTestUpgrades((int)(info.TestLevel * info.TestChallengeSuccessRate));
    }

    /// <summary>
    /// Simulates upgradeCount picks from the starting state, each chosen at random among the first
    /// MAX_OPTIONS shuffled options.
    /// </summary>
    public void ApplyTestUpgrades(int upgradeCount)
    {
        ResetToBegining();

        int upgradesAdded = 0;
        bool maxedOut = false;
        for(int i=0; i < upgradeCount; i++)
        {
            List<BMUpgrade> options = GetUpgradeOptions();
            int optionCount = Mathf.Min(MAX_OPTIONS, options.Count);

            // Stops early once no upgrade can be offered.
            if(optionCount == 0)
            {
                maxedOut = true;
                break;
            }

            upgradesAdded++;
            int selected = UnityEngine.Random.Range(0, optionCount);

            BMUpgrade upgrade = options[selected];
            ActivateUpgrade(upgrade);

            // Reapplies after each pick so that the level and unlock flags read by CanUpgrade are
            // current for the next round.
            ApplyUpgrades(activate:false);
        }
        if(maxedOut)
        {
            Debug.Log("Max Upgrades reached: " + upgradesAdded);
        }
        else
        {
            Debug.Log("Total Upgrades applied: " + upgradesAdded);
        }

        int ranks = 0;
        foreach(var r in Instance.Upgrades)
        {
            ranks+= r.rank;
        }
        Debug.Log("Total Ranks: " + ranks);

        // LevelManager is notified once, after all picks are done.
        LevelManager.Instance.UpgradeSelected();
    }
}
