/*
 * Sets the manager's basic damage to the config base plus rank times the per-rank step, capped at
 * five ranks; e.g. base 1, step 1, rank 3 gives 4.
 */
using UnityEngine;

public class BMUpgrade_BasicDamage : BMUpgrade
{
    public BMUpgrade_BasicDamage()
    {
        id = "BasicDamage";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BasicDamage = GetValueInt(rank);
    }

    private int GetValueInt(int r)
    {
        return config.BasicDamage + (r * config.BasicDamagePerRank);
    }

    public override string ReportValueAtRank(int r)
    {
        return GetValueInt(r).ToString();
    }

    public override int MaxRank()
    {
        return 5;
    }
}
