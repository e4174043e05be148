/*
 * Base upgrade that holds a rank, clamps it against MaxRank, saves it as id and rank, and turns it
 * into a 0 to 1 fraction used for rarity lookup. Subclasses override Apply to write a stat into
 * UpgradeManager and CanUpgrade to decide when they are offered.
 */
using UnityEngine;

public class BMUpgrade
{
    public string id { get; protected set; } // can be any value, but probably best to be unique
    public int rank = 0;

    public UpgradeConfig config;

    public BMUpgrade()
    {
        rank = 0;
        // The config is read from UpgradeManager.Instance here, so the manager must exist before
        // any upgrade is constructed.
        config = UpgradeManager.Instance.Config;
    }

    public UpgradeSaveData GetUpgradeSaveData()
    {
        UpgradeSaveData data = new UpgradeSaveData();
        data.id = id;
        data.rank = rank;

        return data;
    }

    // called when new rank. meant to apply upgrade to good numbers
    public virtual void Apply()
    {
    }

    // called when rank++
    public void NextRank()
    {
        rank++;
    }

    public void SetRank(int rank)
    {
        // Values above MaxRank are clamped down; values below zero pass through unchanged.
        if(rank > MaxRank())
        {
            rank = MaxRank();
        }
        this.rank = rank;
    }

    public virtual bool AtMax()
    {
        return rank >= MaxRank();
    }

    public virtual bool CanUpgrade()
    {
        return !AtMax();
    }

    public virtual int MaxRank()
    {
        return config.MaxRanks;
    }

    public virtual void Activated()
    {

    }

    public void DebugSetToMax()
    {
        rank = MaxRank();
    }

    public virtual string ReportValueAtRank(int r)
    {
        return r.ToString();
    }

    public virtual bool IsUnlock()
    {
        return false;
    }

    public float GetUpgradePercent()
    {
        return GetUpgradePercentAtRank(rank);
    }

    public float GetUpgradePercentAtRank(int r)
    {
        // The float cast keeps the fraction, so rank 2 of 5 gives 0.4 rather than 0.
        return (float)r / MaxRank();
    }

    public virtual int GetRarityIndex()
    {
        return GameManager.Instance.Config.GetRarityIndexByPercent(GetUpgradePercent());
    }
}


/// <summary>
/// Same as the base class except that the cap comes from CardCountMaxRanks.
/// </summary>
public class BMUpgradeCardCount : BMUpgrade
{
    public override int MaxRank()
    {
        return config.CardCountMaxRanks;
    }
}
