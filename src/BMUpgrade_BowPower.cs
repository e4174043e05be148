/*
 * Bow power upgrade capped at five ranks; sets power to base plus rank steps and reports it times
 * 100, truncated, so 1.25 shows as 125.
 */
using UnityEngine;

public class BMUpgrade_BowPower : BMUpgrade
{
    public BMUpgrade_BowPower()
    {
        id = "BowPower";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BowPower = GetValueFloat(rank);
    }

    private float GetValueFloat(int r)
    {
        return config.BowPower + (r * config.BowPowerPerRank);
    }

    public override string ReportValueAtRank(int r)
    {
        return ((int)(GetValueFloat(r) * 100f)).ToString();
    }

    public override int MaxRank()
    {
        return 5;
    }
}
