/*
 * Knockback upgrade capped at five ranks; sets knockback to base plus rank steps and reports it
 * times 100, truncated, so 0.5 shows as 50.
 */
using UnityEngine;

public class BMUpgrade_Knockback : BMUpgrade
{
    public BMUpgrade_Knockback()
    {
        id = "Knockback";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.Knockback = GetValueFloat(rank);
    }

    private float GetValueFloat(int r)
    {
        return config.Knockback + (r * config.KnockbackPerRank);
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
