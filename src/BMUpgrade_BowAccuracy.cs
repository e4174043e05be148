using UnityEngine;

public class BMUpgrade_BowAccuracy : BMUpgrade
{
    public BMUpgrade_BowAccuracy()
    {
        id = "BowAccuracy";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BowVariance = GetValueFloat(rank);
    }

    /// <summary>
    /// Interpolates the aim variance from max down to min by rank fraction, so max rank gives the
    /// tightest aim.
    /// </summary>
    private float GetValueFloat(int r)
    {
        return Mathf.Lerp(config.BowVarianceMax, config.BowVarianceMin, GetUpgradePercentAtRank(r));
    }

    public override string ReportValueAtRank(int r)
    {
        // Shown as hundredths, truncated.
        return ((int)(GetValueFloat(r) * 100f)).ToString();
    }
}
