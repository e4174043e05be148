using UnityEngine;

public class BMUpgrade_QuiverReloadDelay : BMUpgrade
{
    public BMUpgrade_QuiverReloadDelay()
    {
        id = "QuiverReloadDelay";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.ReloadDelay = GetValueFloat(rank);
    }

    /// <summary>
    /// Interpolates from the max delay down to the min delay by rank fraction, e.g. rank 1 of 2
    /// gives halfway.
    /// </summary>
    private float GetValueFloat(int r)
    {
        return Mathf.Lerp(config.ReloadQuiverDelayMax, config.ReloadQuiverDelayMin, GetUpgradePercentAtRank(r));
    }

    public override string ReportValueAtRank(int r)
    {
        // Shown as hundredths, truncated.
        return ((int)(GetValueFloat(r) * 100f)).ToString();
    }
}
