/*
 * Adds FireAoeScalePerRank per rank onto UpgradeManager's FireAoeScale, offered only once the fire
 * arrow is unlocked.
 */
using UnityEngine;

public class BMUpgrade_FireAoeScale : BMUpgrade
{
    public BMUpgrade_FireAoeScale()
    {
        id = "FireAoeScale";
    }

    public override void Apply()
    {
        // Additive, e.g. rank 2 with a step of 0.5 adds 1.
        UpgradeManager.Instance.FireAoeScale += rank * config.FireAoeScalePerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.FireArrowUnlocked;
    }
}
