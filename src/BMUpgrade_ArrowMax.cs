using UnityEngine;

public class BMUpgrade_ArrowMax : BMUpgrade
{
    /// <summary>
    /// Number of arrow queue slots ArrowQueue builds once at start; the quiver size this upgrade
    /// sets is capped to it, e.g. base 3 with 1 per rank reaches 6 at the default 3 ranks.
    /// </summary>
    public const int MAX_SLOTS = 10;

    public BMUpgrade_ArrowMax()
    {
        id = "ArrowMax";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.ArrowMax = GetValueInt(rank);
    }

    /// <summary>
    /// Linear in rank with the per-rank step from config, never above MAX_SLOTS.
    /// </summary>
    private int GetValueInt(int r)
    {
        return Mathf.Min(config.ArrowMax + (r * config.ArrowMaxPerRank), MAX_SLOTS);
    }

    public override string ReportValueAtRank(int r)
    {
        return GetValueInt(r).ToString();
    }
}
