using UnityEngine;

public class BMUpgrade_BowShotCooldown : BMUpgrade
{
    public BMUpgrade_BowShotCooldown()
    {
        id = "BowShotCooldown";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BowShotCooldown = GetValueFloat(rank);
    }

    /// <summary>
    /// The curve maps the rank fraction to a blend between the min and the base cooldown; with the
    /// default curve rank 0 gives the base cooldown and max rank gives the min.
    /// </summary>
    private float GetValueFloat(int r)
    {
        float curveValue = config.BowShotCooldownCurve.Evaluate(GetUpgradePercentAtRank(r));
        return Mathf.Lerp(config.BowShotCooldownMin, config.BowShotCooldown, curveValue);
    }

    public override string ReportValueAtRank(int r)
    {
        // Shown as hundredths, truncated.
        return ((int)(GetValueFloat(r) * 100f)).ToString();
    }
}
